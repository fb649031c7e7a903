<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Sesión caducada</title>
</head>
<body>
    <h1>Su sesión ha caducado</h1>
    <p><a href="Default.aspx">Volver a entrar</a></p>
</body>
</html>
