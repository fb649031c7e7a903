using System;
using System.Configuration;
using RALVAVEX.GRSalas.BC;

// Contiene el sustituto del inicio de sesión corporativo (que no se reconstruye): entra el usuario
// que indica el web.config.

/// <summary>
/// Página de inicio: abre la sesión del usuario y guarda en ella la reserva que edita la
/// periodicidad, cuyas repeticiones lista.
/// </summary>
public partial class _Default : PageBase
{
    protected void Page_PreInit(object sender, EventArgs e)
    {
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["USUARIO_SESION"] == null)
        {
            // Sustituto del inicio de sesión corporativo.
            Session["IDIOMA"] = ConfigurationManager.AppSettings["Idioma"];
            Session["USUARIO_SESION"] = new USUARIO
            {
                ID_USUARIO = int.Parse(ConfigurationManager.AppSettings["UsuarioId"]),
                NOMBRE = ConfigurationManager.AppSettings["UsuarioNombre"],
                APELLIDO1 = ConfigurationManager.AppSettings["UsuarioApellido1"],
                APELLIDO2 = ConfigurationManager.AppSettings["UsuarioApellido2"],
                EMAIL = ConfigurationManager.AppSettings["UsuarioEmail"]
            };
        }
        if (GetSessionObject("RESERVA") == null)
        {
            SetSessionObject("RESERVA", new RESERVA());
        }

        USUARIO usuario = (USUARIO)Session["USUARIO_SESION"];
        lblUsuario.Text = usuario.NOMBRE + " " + usuario.APELLIDO1 + " " + usuario.APELLIDO2;
        rptRepeticiones.DataSource = ((RESERVA)GetSessionObject("RESERVA")).RESERVA_REPETICION;
        rptRepeticiones.DataBind();
    }
}
