segment 0 of 360p
