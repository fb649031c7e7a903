using System;
using System.Web;
using System.Web.UI;

/// <summary>
/// Clase base de las páginas: recursos, sesión, usuario conectado y mensajes de error.
/// </summary>
public class PageBase : Page
{
    /// <summary>
    /// Formato de fecha corta de la cultura del usuario.
    /// </summary>
    protected string formatoFecha = "dd/MM/yyyy";

    /// <summary>
    /// Literal de App_GlobalResources/Resource.resx en la cultura actual.
    /// </summary>
    public string rmGlobal(string clave)
    {
        return (string)HttpContext.GetGlobalResourceObject("Resource", clave);
    }

    public object GetSessionObject(string clave)
    {
        return Session[clave];
    }

    public void SetSessionObject(string clave, object objeto)
    {
        Session[clave] = objeto;
    }

    /// <summary>
    /// Sin usuario en la sesión, la petición va a la página de sesión caducada.
    /// </summary>
    public void CompruebaUsuario()
    {
        if (Session["USUARIO_SESION"] == null)
        {
            Response.Redirect("~/SessionTimeOut.aspx");
        }
    }

    /// <summary>
    /// Muestra el mensaje al usuario en un cuadro de ancho x alto píxeles desde un script de inicio.
    /// </summary>
    public void MostrarMensajeError(string mensaje, string ancho, string alto)
    {
        string script = "var d = document.createElement('div'); d.id = 'mensajeError'; d.className = 'mensajeError';"
            + " d.style.width = '" + ancho + "px'; d.style.height = '" + alto + "px';"
            + " d.appendChild(document.createTextNode('" + HttpUtility.JavaScriptStringEncode(mensaje) + "'));"
            + " d.onclick = function () { d.parentNode.removeChild(d); }; document.body.appendChild(d);";
        ScriptManager.RegisterStartupScript(this, GetType(), "MostrarMensajeError", script, true);
    }
}
