city segment two
