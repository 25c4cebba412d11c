segment 1 of 360p
