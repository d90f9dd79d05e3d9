<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8">
<title>PHP test</title>
</head>
<body>
{header}
{menu}
<p><?php echo "Hello from PHP " . PHP_VERSION; ?></p>
</body>
</html>
