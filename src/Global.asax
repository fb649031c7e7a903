<%@ Application Language="C#" %>

<script runat="server">

    /// <summary>
    /// Guarda el error en la sesión (si la petición la tiene) y en la aplicación por usuario, y
    /// lleva al usuario a la página de error, que lo muestra, lo envía por correo y lo borra.
    /// </summary>
    void Application_Error(object sender, EventArgs e)
    {
        Exception ex = Server.GetLastError();
        if (ex == null)
        {
            return;
        }
        if (Context.Session != null)
        {
            Session["__LAST_ERROR__"] = ex;
        }
        Application[Context.User.Identity.Name + "__LAST_ERROR__"] = ex;
        Server.ClearError();
        Response.Redirect("~/Error.aspx", false);
    }

</script>
