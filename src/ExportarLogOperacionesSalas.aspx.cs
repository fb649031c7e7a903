using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX_GRSalas.UI;

/// <summary>
/// Clase que controla la exportación a Excel del Log de operaciones sobre las reservas de las salas
/// </summary>
public partial class ExportarLogOperacionesSalas : PageBase
{
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // The theme is set in PreInit because ASP.NET accepts theme and master page changes only
        // before controls are built. A missing "theme" key throws here.
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
        //Compruebo el navegador, para evitar que en navegadores diferentes a IE no aparezcan los checkBoxx
        if (Request.UserAgent.IndexOf("AppleWebKit") > 0
                || Request.UserAgent.IndexOf("Unknown") > 0
                || Request.UserAgent.IndexOf("Chrome") > 0)
        {
            // Clearing the control adapters makes these browsers render the controls the same way
            // IE does.
            Request.Browser.Adapters.Clear();
        }

        // A request with TipoBusqueda=lista is shown inside a modal popup, so it gets the empty
        // master page. A missing or different value gets the full master page.
        if (Request.Params["TipoBusqueda"] != null)
        {
            if (Request.Params["TipoBusqueda"].ToString() == "lista")
            {
                this.Page.MasterPageFile = "~/MasterPageEmpty.master";
            }
            else
            {
                this.Page.MasterPageFile = "~/MasterPage.master";
            }
        }
        else
        {
            this.Page.MasterPageFile = "~/MasterPage.master";
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // A new session means the session objects this page relies on are gone, so the user is
        // sent to the timeout page. Response.Redirect ends the request, so CompruebaUsuario never
        // runs for it.
        if (Session.IsNewSession)
        {
            Response.Redirect("SessionTimeOut.aspx");
        }
        this.CompruebaUsuario();
        EstablecerApariencia();
    }

    /// <summary>
    /// Método que establece la apariencia de la pantalla
    /// </summary>
    private void EstablecerApariencia()
    {
        Page.Title = this.rmGlobal("ExportarLogAprobaciones");
        ToolbarBusqueda.Titulo = this.rmGlobal("ExportarLogAprobaciones");
    }

    /// <summary>
    /// Método que realiza la salida del Log
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, EventArgs e)
    {
        // The TipoBusqueda parameter means the page is open in the parent's modal. Closing the
        // modal from script replaces the redirect used when the page stands alone.
        if (Request.Params["TipoBusqueda"] != null)
        {
            StringBuilder strScriptsMostrar = new StringBuilder();
            StringWriter strWriter = new StringWriter(strScriptsMostrar);

            strWriter.WriteLine("<script>");
            strWriter.WriteLine("window.parent.$.modal.close();");
            strWriter.WriteLine("</script>");

            // This checks the plain key "ScriptActualizaTareas", but the script is registered
            // under ClientID plus that name through ScriptManager. The check and the registration
            // therefore use different keys.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered("ScriptActualizaTareas"))
            {
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), this.ClientID + "ScriptActualizaTareas", strWriter.ToString(), false);
            }
        }
        else
        {
            // Leaving the standalone page drops the cached user list from the session before going
            // back to Default.aspx.
            Session.Remove("ListadoUsuario");
            Response.Redirect("Default.aspx");
        }
    }

    /// <summary>
    /// Método que realiza la exportación a Excel
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Excel_Click(object sender, EventArgs e)
    {
        // An empty start or end date picker leaves the range open on that side. The start falls
        // back to 1900-01-01 and the end to 9999-12-31, which keeps both inside the SQL datetime
        // range (DateTime.MaxValue rounds past it).
        DateTime fechaInicio = new DateTime(1900, 01, 01), fechaFin = new DateTime(9999, 12, 31);

        if (dpFechaInicio.Fecha != null)
            fechaInicio = (DateTime)dpFechaInicio.Fecha;
        if (dpFechaFin.Fecha != null)
            fechaFin = (DateTime)dpFechaFin.Fecha;

         // Generar el paquete Excel
        GenerarExcelLogOperacionesSalas(fechaInicio, fechaFin);

        // Abrir la ventana que descargará el informe
        RALVAVEX_GRSalas.UI.EnumReport.Report report = RALVAVEX_GRSalas.UI.EnumReport.Report.LogOperacionesSalas;
        // ExcelTable.aspx reads "Report" and "__dataToExportToExcel__" from the session. Both must
        // be set before the window opens, so this call must follow
        // GenerarExcelLogOperacionesSalas.
        Session.Add("Report", report);
        // The popup is opened small at 1000,1000, away from the visible area, because its only job
        // is to start the file download.
        String nuevaVentana = "window.open('Includes/ExcelTable.aspx', 'ExcelTable', 'titlebar=yes,status=yes, resizable=yes,scrollbars=yes,top=1000,left=1000, menubar=yes, height=50px,width=50px,target=_blank')";
        ScriptManager.RegisterClientScriptBlock(this.Page, this.Page.GetType(), "key1", nuevaVentana, true);
    }

    /// <summary>
    /// Método que genera el documento Excel con el log de operaciones sobre las reservas de las salas
    /// </summary>
    /// <param name="fechaInicio">Fecha de inicio del intervalo para extraer las operaciones</param>
    /// <param name="fechaFin">Fecha fin del intervalo para extraer las operaciones</param>
    private void GenerarExcelLogOperacionesSalas(DateTime fechaInicio, DateTime fechaFin)
    {
        // Obtener el Log de operaciones sobre salas para añadirlo en el Excel
        List<RALVAVEX_GRSalas.UI.LogOperacionesSalaExcel> logsExcel = this.GetLogOperacionesSalaExcel(fechaInicio, fechaFin);
        // The list is handed to the download page through the session under a fixed key. Each
        // export replaces the previous list.
        Session.Add("__dataToExportToExcel__", logsExcel);
    }

    /// <summary>
    /// Método que obtiene la información de la base de datos a mostrar en el Excel con el Log de operaciones sobre las reservas
    /// </summary>
    /// <param name="fechaInicio">Fecha de inicio del intervalo para extraer las operaciones</param>
    /// <param name="fechaFin">Fecha fin del intervalo para extraer las operaciones</param>
    /// <returns></returns>
    private List<LogOperacionesSalaExcel> GetLogOperacionesSalaExcel(DateTime fechaInicio, DateTime fechaFin)
    {
        List<LogOperacionesSalaExcel> resultadoLog = new List<LogOperacionesSalaExcel>();
        LogOperacionesSalaExcel reg = null;

        // Conecto a la base de datos
        RALVAVEX.GRSalas.BC.DataLinqDataContext dataLinqSQL = new RALVAVEX.GRSalas.BC.DataLinqDataContext(ConfigurationManager.ConnectionStrings["conex"].ToString());

        // The filter applies to FECHA, the reservation date, not FECHA_OPERACION. Both ends are
        // inclusive. ToList materializes the rows so later lookups can reuse the same context.
        List<RALVAVEX.GRSalas.BC.LOG_OPERACIONES_SALAS> logOperacionesSalasExcel = dataLinqSQL.LOG_OPERACIONES_SALAS.Where(x => (x.FECHA >= fechaInicio && x.FECHA <= fechaFin)).ToList();

        RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[] paisesObtenidosBuscadorPorIdsEdificios = null;

        // The countries are only present if the calendar loaded them earlier. Without them every
        // row reports "NO INDICADO" for the country.
        if (GetSessionObject("PAISES_SESION") != null)
        {
            // Compruebo si en algún momento ha aparecido el calendario y por tanto ya tengo en memoria los objetos
            //  relativos a los liks extraidos del buscador de cara a no tener que volver a invocar al WebService
            //  del buscador
            paisesObtenidosBuscadorPorIdsEdificios = (RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[])GetSessionObject("PAISES_SESION");
        }

        // Relleno los objetos del listado
        foreach (RALVAVEX.GRSalas.BC.LOG_OPERACIONES_SALAS registroLogOperacionesSalas in logOperacionesSalasExcel)
        {
            string usuarioOperacion = registroLogOperacionesSalas.USUARIO_OPERACION;
            string fechaOperacion = registroLogOperacionesSalas.FECHA_OPERACION.ToString();
            string operacion = "";
            // A null OPERACION value is reported as "Sala denegada".
            if (registroLogOperacionesSalas.OPERACION == true)
                operacion = "Sala aprobada";
            else
                operacion = "Sala denegada";

            // Each log row runs three more queries, one each for room, building and time zone.
            // First throws if any referenced row no longer exists, which fails the whole export.
            RALVAVEX.GRSalas.BC.SALA registroSala = dataLinqSQL.SALA.First(x => x.ID_SALA == registroLogOperacionesSalas.ID_SALA);
            RALVAVEX.GRSalas.BC.EDIFICIO registroEdificio = dataLinqSQL.EDIFICIO.First(x => x.ID_EDIFICIO == registroSala.ID_EDIFICIO);
            RALVAVEX.GRSalas.BC.TIME_ZONE registroZonaHoraria = dataLinqSQL.TIME_ZONE.First(x => x.ID_TIME_ZONE == registroEdificio.ID_TIME_ZONE);

            // Sacar la fecha en el formato short del Look and Feel establecido
            string fechaReserva = registroLogOperacionesSalas.FECHA.ToShortDateString();
            string horaInicioReserva = registroLogOperacionesSalas.HORA_INI.ToString();
            string horaFinalReserva = registroLogOperacionesSalas.HORA_FIN.ToString();
            string descripcionReserva = registroLogOperacionesSalas.DESCRIPCION;
            // A null observation becomes empty text before the Replace calls, which would
            // otherwise throw.
            string observacionesReserva = registroLogOperacionesSalas.OBSERVACIONES != null ? registroLogOperacionesSalas.OBSERVACIONES : String.Empty;

            // Sustituyo los posibles retorno de sigie por un espacio en blanco
            observacionesReserva = observacionesReserva.Replace("\n", " ").Replace("\r", " ");

            string descripcionPais = SacoPais(paisesObtenidosBuscadorPorIdsEdificios, registroEdificio.ID_PAIS);
            string descripcionEdificio = registroEdificio.DESC_EDIFICIO;
            string direccionEdificio = registroEdificio.DIRECCION;
            string descripcionZonaHoraria = registroZonaHoraria.DESC_TIME_ZONE;
            string descripcionSala = registroSala.DESC_SALA;
            string ubicacionSala = registroSala.UBICACION;
            string tipoSala = registroSala.TIPO_SALA.ToString();
            string emailResponsableSala = registroSala.EMAIL_RESPONSABLE;
            string videoconferenciaSala = registroSala.VIDEOCONFERENCIA == true ? "Sí" : "No";
            string audiovisualSala = registroSala.AUDIOVISUAL == true ? "Sí" : "No";

            string capacidadSala = registroSala.CAPACIDAD.ToString();
            string observacionesSala = registroSala.OBSERVACIONES;
            string convocadosReserva = registroLogOperacionesSalas.CONVOCADOS;
            string recursosReserva = registroLogOperacionesSalas.RECURSOS;
            string nombreSolicitante = registroLogOperacionesSalas.NOMBRE_SOLICITANTE;
            string emailSolicitante = registroLogOperacionesSalas.EMAIL_SOLICITANTE;
            string nombrePeticionario = registroLogOperacionesSalas.NOMBRE_PETICIONARIO;
            string emailPeticionario = registroLogOperacionesSalas.EMAIL_PETICIONARIO;
            string fechaCreacionReserva = registroLogOperacionesSalas.FECHA_CREACION != null ? registroLogOperacionesSalas.FECHA_CREACION.Value.ToShortDateString() : "";
            string fechaModificacionReserva = registroLogOperacionesSalas.FECHA_MODIFICACION != null ? registroLogOperacionesSalas.FECHA_MODIFICACION.Value.ToShortDateString() : "";
            string usuarioCreadorReserva = registroLogOperacionesSalas.USUARIO_CREADOR;
            string usuarioModificadorReserva = registroLogOperacionesSalas.USUARIO_MODIFICACION;
            // A reservation counts as cyclic only when it has more than one repetition. A null
            // count gives "No", and NumeroRepeticiones becomes an empty string.
            string esReservaCiclica = registroLogOperacionesSalas.REPETICIONES != null && registroLogOperacionesSalas.REPETICIONES > 1 ? "Si" : "No";
            string numeroRepeticiones = registroLogOperacionesSalas.REPETICIONES.ToString();

            // Every text field is changed from null to empty except the creator and modifier
            // users, which are copied as they are.
            reg = new LogOperacionesSalaExcel
            {
                UsuarioOperacion = usuarioOperacion != null ? usuarioOperacion : String.Empty,
                FechaOperacion = fechaOperacion != null ? fechaOperacion : String.Empty,
                Operacion = operacion,
                Fecha = fechaReserva != null ? fechaReserva : String.Empty,
                HoraInicio = horaInicioReserva != null ? horaInicioReserva : String.Empty,
                HoraFin = horaFinalReserva != null ? horaFinalReserva : String.Empty,
                Descripcion = descripcionReserva != null ? descripcionReserva : String.Empty,
                Observaciones = observacionesReserva != null ? observacionesReserva : String.Empty,
                Pais = descripcionPais != null ? descripcionPais : String.Empty,
                Edificio = descripcionEdificio != null ? descripcionEdificio : String.Empty,
                Direccion = direccionEdificio != null ? direccionEdificio : String.Empty,
                ZonaHoraria = descripcionZonaHoraria != null ? descripcionZonaHoraria : String.Empty,
                Sala = descripcionSala != null ? descripcionSala : String.Empty,
                Ubicacion = ubicacionSala != null ? ubicacionSala : String.Empty,
                Tipo = tipoSala != null ? tipoSala : String.Empty,
                EmailResponsable = emailResponsableSala != null ? emailResponsableSala : String.Empty,
                Videoconferencia = videoconferenciaSala,
                Audiovisual = audiovisualSala,
                Capacidad = capacidadSala,
                ObservacionesSala = observacionesSala != null ? observacionesSala : String.Empty,
                Convocados = convocadosReserva != null ? convocadosReserva : String.Empty,
                Recursos = recursosReserva != null ? recursosReserva : String.Empty,
                NombreSolicitante = nombreSolicitante != null ? nombreSolicitante : String.Empty,
                EmailSolicitante = emailSolicitante != null ? emailSolicitante : String.Empty,
                NombrePeticionario = nombrePeticionario != null ? nombrePeticionario : String.Empty,
                EmailPeticionario = emailPeticionario != null ? emailPeticionario : String.Empty,
                FechaCreacionReserva = fechaCreacionReserva,
                FechaModificacionReserva = fechaModificacionReserva,
                UsuarioCreadorReserva = usuarioCreadorReserva,
                UsuarioModificadorReserva = usuarioModificadorReserva,
                ReservaCiclica = esReservaCiclica,
                NumeroRepeticiones = numeroRepeticiones
            };
            resultadoLog.Add(reg);
        }
        return resultadoLog;
    }

    /// <summary>
    /// Método que saca el literal del país a partir de los paises obtenidos del buscador
    /// </summary>
    /// <param name="paises">Paises obtenidos del buscador</param>
    /// <param name="idPais">Id del país a buscar en el webservice</param>
    /// <returns>Literal del país o "NO INDICADO" en caso de no encontrir el literal</returns>
    private string SacoPais(RALVAVEX.GRSalas.BC.WSRalvavexBuscador.WsPais[] paises, int idPais)
    {
        string descripcion;

        // A null array means the countries were never loaded, so nothing can be found for the id.
        if (paises == null)
        {
            return "NO INDICADO";
        }
        else
        {
            // A missing id and an empty description both produce the placeholder "NO INDICADO".
            var pais = paises.Where(r => r.ID_PAIS == idPais).FirstOrDefault();
            descripcion = pais != null ? pais.DESC_PAIS : null;

            // Si ha obtenido la descripción se devuelve
            if (!string.IsNullOrEmpty(descripcion))
            {
                return descripcion;
            }
            else
            {
                return "NO INDICADO";
            }
        }
    }
}
