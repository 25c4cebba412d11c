city segment one
