segment 0 of 720p
