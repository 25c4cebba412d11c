segment 1 of 720p
