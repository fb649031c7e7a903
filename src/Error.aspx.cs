using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

public partial class Error : PageBase
{
    protected void Page_PreInit(object sender, EventArgs e)
    {
        this.Theme = System.Configuration.ConfigurationManager.AppSettings["theme"].ToString();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Exception exception = null;
        string detalleError = string.Empty;

        if (!IsPostBack)
        {
            // The session copy of the error takes priority. The application copy is stored per
            // user name, which keeps errors visible when the session has no copy. Anonymous users
            // all share the empty name, so only a signed-in user reads it.
            if (Session["__LAST_ERROR__"] != null)
            {
                exception = (Exception)Session["__LAST_ERROR__"];
            }
            else if (Context.User.Identity.IsAuthenticated && Application[Context.User.Identity.Name + "__LAST_ERROR__"] != null)
            {
                exception = (Exception)Application[Context.User.Identity.Name
                    + "__LAST_ERROR__"];
            }

            if (exception != null)
            {
                detalleError = exception.ToString();

                //Deshabilitar el mostrar mensajes de error de la excepción
                //Para ello hay que establecer MostrarDetalleError a false en el web.config
                if (System.Configuration.ConfigurationManager.AppSettings["MostrarDetalleError"].ToString() == "true")
                {
                    lblDescError.Text = HttpUtility.HtmlEncode(detalleError);
                }
                else
                {
                    lblDescError.Text = "ERROR ";
                }

                //Envia correo
                EnvioCorreo(exception);
            }

            // Almaceno el LOG del error
            if (exception != null)
            {
                string sEmail = string.Empty;
                if (System.Web.HttpContext.Current.Session["USUARIO_SESION"] != null)
                {
                    sEmail = ((RALVAVEX.GRSalas.BC.USUARIO)System.Web.HttpContext.Current.Session["USUARIO_SESION"]).EMAIL;
                }
                else
                {
                    sEmail = "Desconocido";
                }

                string sObjectSource = "";
                string sObjectTarget = "";

                if (exception.InnerException != null)
                {
                    // Source and target are taken from the inner exception. One that was never
                    // thrown has neither, so they are converted without calling their ToString.
                    sObjectSource = Convert.ToString(exception.InnerException.Source);
                    sObjectTarget = Convert.ToString(exception.InnerException.TargetSite);
                }
                else
                {
                    sObjectSource = "Desconocido";
                    sObjectTarget = "Desconocida";
                }

                // The entry is built but never stored or written anywhere in this page.
                Ralsara.LOG.LogEntry error = new Ralsara.LOG.LogEntry(Ralsara.LOG.LogType.Error, System.Configuration.ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), sObjectSource, sObjectTarget, sEmail, detalleError);
            }

            // Both copies are cleared so a later visit to the page does not show or mail the same
            // error again.
            Session.Remove("__LAST_ERROR__");
            Application.Remove(Context.User.Identity.Name + "__LAST_ERROR__");
        }
    }

    /// <summary>
    /// Método que realiza el envio de correo
    /// </summary>
    /// <param name="ex">Excepción que se ha lanzado</param>
    private void EnvioCorreo(Exception ex)
    {
        //Envio de correo electronico si hubo error
        try
        {
            string strSubject = "";

            // A missing or invalid "EnviaErrorMail" value makes Convert throw. The catch below
            // swallows that, and no mail is sent.
            if (Convert.ToBoolean(ConfigurationManager.AppSettings["EnviaErrorMail"]) && ex != null)
            {
                Ralsara.Email.smtpMail mailEnvio = new Ralsara.Email.smtpMail(ConfigurationManager.AppSettings["SmtpUsuario"], ConfigurationManager.AppSettings["SmtpPw"], ConfigurationManager.AppSettings["ServidorSmtp"]);

                System.Net.Mail.MailAddress MsgTO = new System.Net.Mail.MailAddress(ConfigurationManager.AppSettings["ErrorMailReceptor"].ToString());

                mailEnvio.To.Add(MsgTO);

                mailEnvio.From = new System.Net.Mail.MailAddress(ConfigurationManager.AppSettings["ErrorMailEmisor"].ToString());

                mailEnvio.Body = CreaStringException(ex);

                mailEnvio.Subject = strSubject + "Excepcion Lanzada en " + ConfigurationManager.AppSettings["ErrorMailApliacion"];

                mailEnvio.SendMail();
            }
        }
        catch
        {
            // Continuar sin enviar el mail
        }
    }

    /// <summary>
    /// Método que genera el texto que se enviará por correo
    /// </summary>
    /// <param name="ex">Excepción lanzada por la aplicación</param>
    /// <returns>Cuerpo del correo con la informamción de la Excepción</returns>
    public static String CreaStringException(Exception ex)
    {
        StringBuilder sNotificacion = new StringBuilder("");

        String sNombreUsuario = "";
        String sIdUsuario = "";

        try
        {
            // The cast throws if the session holds another type. When that happens the catch
            // returns an empty body instead of a partial one.
            RALVAVEX.GRSalas.BC.USUARIO usuarioConectado = (RALVAVEX.GRSalas.BC.USUARIO)HttpContext.Current.Session["USUARIO_SESION"];
            if (usuarioConectado != null)
            {
                sNombreUsuario = usuarioConectado.NOMBRE + " " + usuarioConectado.APELLIDO1 + " " + usuarioConectado.APELLIDO2;
                sIdUsuario = usuarioConectado.ID_USUARIO.ToString();
            }

            // Each field ends with br tags for HTML mail and with new lines for plain-text
            // readers.
            sNotificacion.AppendFormat("<b>FECHA / HORA --> </b> {0}{1}{1} ", DateTime.Now, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>URL --> </b> {0}{1}{1} ", HttpContext.Current.Request.Url, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>URL ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UrlReferrer, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>DIRECCION HOST ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UserHostAddress, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>NOMBRE HOST ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UserHostName, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>Identificador y Usuario --> </b> {0} - {1}{2}{2} ", sIdUsuario, sNombreUsuario, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>EXCEPCION --> </b> {0}{1}{1} ", ex.ToString(), Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>SOURCE --> </b> {0}{1}{1} ", ex.Source, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>STRACKTRACE --> </b> {0}{1}{1} ", ex.StackTrace, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>TARGETSITE --> </b> {0}{1}{1} ", ex.TargetSite, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>HELPLINK --> </b> {0}{1}{1} ", ex.HelpLink, Environment.NewLine);

            sNotificacion.AppendFormat("<br /><br /><b>INNEREXCEPTION --> </b> {0}{1}{1} ", ex.InnerException, Environment.NewLine);
        }
        catch
        {
            sNotificacion = new StringBuilder("");
        }

        return sNotificacion.ToString();
    }
}
