<%@ Page Language="C#" CodeFile="Error.aspx.cs" Inherits="Error" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Error</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="cabecera">Se ha producido un error</div>
        <div class="contenido">
            <pre><asp:Label ID="lblDescError" runat="server" /></pre>
            <p><a href="Default.aspx">Volver al inicio</a></p>
        </div>
    </form>
</body>
</html>
