using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Data.SqlClient;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;

/// <summary>
/// Derives from PageBase, whose GetSessionObject and SetSessionObject carry the RESERVA object
/// between requests. Methods fetch it from session when they need it instead of keeping it in a
/// field, so whatever was written to session last is what later requests see.
/// </summary>
public class Periodicidad : PageBase
{

    #region Controles

    /// <summary>
    /// Only its reservation link and button are used here, and InicializarCampos hides both on the
    /// first request.
    /// </summary>
    protected Includes_Toolbar ToolbarEdicion;
    /// <summary>
    /// Start and end hours. AgregarRepeticion copies them into each repetition and
    /// ActualizaObjDatos into the reservation, in both cases only when they hold a value.
    /// </summary>
    protected Includes_Controles_RalsaraHora txtHoraInicio;
    protected Includes_Controles_RalsaraHora txtHoraFin;
    protected DropDownList cboFrecuencia;
    /// <summary>
    /// Days between occurrences for the daily frequency, shown inside divDiario.
    /// </summary>
    protected Includes_Controles_RalsaraNumerico txtIntervaloDias;
    protected HtmlGenericControl divDiario;
    /// <summary>
    /// Weeks between weekly cycles: in CalculaDia, cycle n starts (n - 1) * 7 * this value days
    /// after the start date.
    /// </summary>
    protected Includes_Controles_RalsaraNumerico txtIntervaloSemanas;
    /// <summary>
    /// Weekdays for the weekly frequency. CalculaDatos passes them to CalculaDia rotated so that
    /// the start date's weekday comes first.
    /// </summary>
    protected CheckBox chkLunes;
    protected CheckBox chkMartes;
    protected CheckBox chkMiercoles;
    protected CheckBox chkJueves;
    protected CheckBox chkViernes;
    protected CheckBox chkSabado;
    protected CheckBox chkDomingo;
    protected HtmlGenericControl divSemanal;
    /// <summary>
    /// Monthly mode one: day txtDiaMes of every txtIntervaloMesesElDia-th month. BuscarDatos always
    /// checks one of the two radio buttons and clears the other.
    /// </summary>
    protected RadioButton rdbMensualOpcion1;
    protected Includes_Controles_RalsaraNumerico txtDiaMes;
    protected Includes_Controles_RalsaraNumerico txtIntervaloMesesElDia;
    /// <summary>
    /// Monthly mode two: the cboOrdenMes-th cboDiasSemana weekday of every txtInteravaloMeses-th
    /// month, computed by CalculaDiaMensual.
    /// </summary>
    protected RadioButton rdbMensualOpcion2;
    /// <summary>
    /// CalculaDiaMensual and ActualizaObjDatos parse its values with int.Parse, so they must be
    /// numeric. On save, any value above 4 is stored as -1.
    /// </summary>
    protected DropDownList cboOrdenMes;
    /// <summary>
    /// Weekday code, 1 for Monday up to 7 for Sunday, which CalculaDiaMensual parses to pick the
    /// DayOfWeek to match.
    /// </summary>
    protected DropDownList cboDiasSemana;
    protected Includes_Controles_RalsaraNumerico txtInteravaloMeses;
    protected HtmlGenericControl divMensual;
    /// <summary>
    /// Start date; the calculations may replace it with the first date that actually fits the
    /// pattern.
    /// </summary>
    protected Includes_DatePickerJQ dpFechaInicio;
    /// <summary>
    /// Total number of occurrences for every frequency. The calculations and ActualizaObjDatos read
    /// Numero.Value, so the box needs a number whenever they run.
    /// </summary>
    protected Includes_Controles_RalsaraNumerico txtNumeroRepeticiones;
    /// <summary>
    /// End date as text, written by the calculations with ToShortDateString and parsed back by
    /// ActualizaObjDatos with DateTime.Parse.
    /// </summary>
    protected Includes_Controles_RalsaraTexto txtFechaFin;

    #endregion

    #region  Atributos - Metodos - Funciones

    /// <summary>
    /// Picker date format. InicializarCampos replaces this default with a month-first or day-first
    /// pattern chosen from the session culture.
    /// </summary>
    private string formatoFechaDTPicker = "dd/MM/yyyy";

    /// <summary>
    /// The theme comes from the "theme" app setting. ASP.NET accepts a Theme assignment only up to
    /// PreInit, which is why it is set in this handler.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // Without a "theme" key in the app settings, ToString throws here before the page loads.
        this.Theme = ConfigurationManager.AppSettings["theme"].ToString();
    }

    /// <summary>
    /// On every request this handler sets the resource culture and lets ExecuteEvent handle a
    /// posted function target. The field setup and client handlers run only on the first,
    /// non-postback request.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Session["IDIOMA"] must hold a culture name. Localized resource strings, such as the
        // weekend warning in GrabaDatos, are read in this culture.
        Resources.Resource.Culture = new System.Globalization.CultureInfo(Session["IDIOMA"].ToString());

        //Chequea funciones execute y protect
        ExecuteEvent(Request["__EVENTTARGET_FNC"], Request["__EVENTARGUMENT_FNC"]);

        //Si es la primera vez que entro a la pagina.
        if (!Page.IsPostBack)
        {
            // InicializarCampos runs first because it sets the thread culture that BuscarDatos's
            // ToShortDateString uses when it fills the end date.
            InicializarCampos();
            BuscarDatos();
            // Each input that changes the result gets a client handler that runs ValorDefecto on
            // the changed element and then CalcularDatos; the date picker only recalculates. These
            // handlers are added on the first request only.
            dpFechaInicio.TextBoxResultado.Attributes.Add("onchange", "CalcularDatos();");
            txtIntervaloDias.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtIntervaloSemanas.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtInteravaloMeses.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtNumeroRepeticiones.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtDiaMes.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            txtIntervaloMesesElDia.txtNumero.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            cboOrdenMes.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            cboDiasSemana.Attributes.Add("onchange", "ValorDefecto(this);CalcularDatos();");
            // Checkboxes use onclick, which fires when they are toggled.
            chkDomingo.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkLunes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkMartes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkMiercoles.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkJueves.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkViernes.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
            chkSabado.Attributes.Add("onclick", "ValorDefecto(this);CalcularDatos();");
        }
    }

    /// <summary>
    /// Sets the thread culture and UI culture from Session["IDIOMA"], derives the picker format
    /// from the short date pattern, and hides the toolbar's reservation controls.
    /// </summary>
    private void InicializarCampos()
    {
        try
        {
            // CreateSpecificCulture turns a neutral name into a specific culture, so formatting
            // has full date rules; the UI culture keeps the name exactly as given.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Session["IDIOMA"].ToString());
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Session["IDIOMA"].ToString());
            // formatoFecha is inherited rather than declared here; it receives the culture's short
            // date pattern.
            this.formatoFecha = Thread.CurrentThread.CurrentUICulture.DateTimeFormat.ShortDatePattern;
            // Month-first patterns map to a month-first picker format. For example, en-US has
            // "M/d/yyyy" as its short date pattern and therefore gets "mm/dd/yyyy".
            switch (this.formatoFecha)
            {
                case "M/d/yyyy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/d/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/dd/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "MM/d/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                case "M/dd/yy":
                    this.formatoFechaDTPicker = "mm/dd/yyyy";
                    break;
                // Any other pattern, whether day-first or year-first, gets the day-first format.
                default:
                    this.formatoFechaDTPicker = "dd/mm/yyyy";
                    break;
            }

            //Oculta el botón de reservar
            this.ToolbarEdicion.LinkReservar.Visible = false;
            this.ToolbarEdicion.BotonReservar.Visible = false;
        }
        catch (Exception exc)
        {
            // Rewrapping keeps only the message, so the original exception type and stack trace
            // are not passed on. The other catch blocks of this form in the class behave the same
            // way.
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Handles a function call posted through the __EVENTTARGET_FNC and __EVENTARGUMENT_FNC fields.
    /// Page_Load calls it on every request, before the first-request setup.
    /// </summary>
    public void ExecuteEvent(string eventTarget, string eventArg)
    {
        try
        {
            // When the request has no such field the target is null. Null passes this test but
            // matches no case, so ordinary requests do nothing here.
            if (eventTarget != String.Empty)
            {
                RESERVA obj = null;
                switch (eventTarget)
                {
                    // Preview only: the end and start dates are recalculated, but no repetitions
                    // are stored.
                    case "calcularDatos":
                        CalculaDatos(false);
                        break;
                    case "GuardarSalir":
                        // Copies the form into the session reservation, which also rebuilds its
                        // repetitions, and closes with a parent refresh when Validar returns true.
                        // Unlike GrabaDatos, no weekend check is made here.
                        obj = (RESERVA)GetSessionObject("RESERVA");
                        this.ActualizaObjDatos(obj);
                        if (obj.Validar(false, null))
                        {
                            this.Salir(true);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        catch (BusinessException ex)
        {
            // Only a BusinessException thrown directly by a call in this block lands here.
            // ActualizaObjDatos and CalculaDatos rewrap whatever they catch as a plain Exception,
            // which goes to the second catch.
            MostrarMensajeError(ex.Message, "605", "405");
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Fills the controls from the session reservation and selects the visible panel through
    /// CargarCamposFrecuencia. With no reservation in session, the controls keep their markup
    /// defaults.
    /// </summary>
    private void BuscarDatos()
    {
        RESERVA objeto = (RESERVA)GetSessionObject("RESERVA");

        if (objeto != null)
        {
            // MinValue marks an unset hour; any real value, midnight included, is copied.
            if (objeto.HORA_INI > TimeSpan.MinValue)
            {
                this.txtHoraInicio.Hora = objeto.HORA_INI;
            }

            if (objeto.HORA_FIN > TimeSpan.MinValue)
            {
                this.txtHoraFin.Hora = objeto.HORA_FIN;
            }

            if (objeto.FECHA_FIN > DateTime.MinValue)
            {
                // Written in the thread culture that InicializarCampos set just before.
                this.txtFechaFin.Text = objeto.FECHA_FIN.ToShortDateString();
            }

            if (objeto.FECHA_INI > DateTime.MinValue)
            {
                this.dpFechaInicio.Fecha = objeto.FECHA_INI.Date;
            }

            // An absent count defaults to 1 occurrence.
            if (objeto.REPETICIONES != null)
            {
                this.txtNumeroRepeticiones.Numero = objeto.REPETICIONES.Value;
            }
            else
            {
                this.txtNumeroRepeticiones.Numero = 1;
            }

            if (objeto.TIPO_FRECUENCIA != null)
            {
                this.cboFrecuencia.SelectedValue = objeto.TIPO_FRECUENCIA.Value.ToString();
                // The panel is switched before the values are filled, so the panel that matches
                // the stored frequency is the one shown.
                this.CargarCamposFrecuencia();

                // The codes are D (days), S (weeks) and M (months). ToUpper lets lower-case stored
                // codes match as well.
                switch (this.cboFrecuencia.SelectedValue.ToUpper())
                {
                    case "D":
                        if (objeto.INTERVALO != null)
                        {
                            this.txtIntervaloDias.Numero = objeto.INTERVALO.Value;
                        }
                        else
                        {
                            this.txtIntervaloDias.Numero = 1;
                        }
                        // For the daily and monthly frequencies the weekly checkboxes are cleared
                        // and the other frequencies' fields get their defaults, so switching
                        // frequency later starts from those defaults.
                        this.chkDomingo.Checked = false;
                        this.chkJueves.Checked = false;
                        this.chkLunes.Checked = false;
                        this.chkMartes.Checked = false;
                        this.chkMiercoles.Checked = false;
                        this.chkSabado.Checked = false;
                        this.chkViernes.Checked = false;
                        this.txtDiaMes.Numero = 1;
                        break;
                    case "S":
                        if (objeto.INTERVALO != null)
                        {
                            this.txtIntervaloSemanas.Numero = objeto.INTERVALO.Value;
                        }
                        else
                        {
                            this.txtIntervaloSemanas.Numero = 1;
                        }

                        // Only flags that are set overwrite a box; a null flag leaves the box in
                        // its markup state.
                        if (objeto.DIAS_SEMANA_SU != null)
                        {
                            this.chkDomingo.Checked = objeto.DIAS_SEMANA_SU.Value;
                        }
                        if (objeto.DIAS_SEMANA_TH != null)
                        {
                            this.chkJueves.Checked = objeto.DIAS_SEMANA_TH.Value;
                        }
                        if (objeto.DIAS_SEMANA_MO != null)
                        {
                            this.chkLunes.Checked = objeto.DIAS_SEMANA_MO.Value;
                        }
                        if (objeto.DIAS_SEMANA_TU != null)
                        {
                            this.chkMartes.Checked = objeto.DIAS_SEMANA_TU.Value;
                        }
                        if (objeto.DIAS_SEMANA_WE != null)
                        {
                            this.chkMiercoles.Checked = objeto.DIAS_SEMANA_WE.Value;
                        }
                        if (objeto.DIAS_SEMANA_SA != null)
                        {
                            this.chkSabado.Checked = objeto.DIAS_SEMANA_SA.Value;
                        }
                        if (objeto.DIAS_SEMANA_FR != null)
                        {
                            this.chkViernes.Checked = objeto.DIAS_SEMANA_FR.Value;
                        }
                        this.txtDiaMes.Numero = 1;
                        break;
                    case "M":
                        // A stored order selects monthly mode two; without one, the reservation is
                        // read as mode one.
                        if (objeto.ORDEN_MES != null)
                        {
                            this.rdbMensualOpcion2.Checked = true;
                            this.rdbMensualOpcion1.Checked = false;

                            if (objeto.INTERVALO != null)
                            {
                                this.txtInteravaloMeses.Numero = objeto.INTERVALO.Value;
                            }
                            else
                            {
                                this.txtInteravaloMeses.Numero = 1;
                            }

                            // Mode one's interval resets to 1, so switching radio buttons later
                            // shows a default value.
                            this.txtIntervaloMesesElDia.Numero = 1;
                            if (objeto.ORDEN_MES != null)
                            {
                                // -1 is how "last", the dropdown's 5, is stored. The weekday is
                                // the flag that CalculaDiaMensual set, Monday (1) to Sunday (7).
                                this.cboOrdenMes.SelectedValue = objeto.ORDEN_MES.Value == -1 ? "5" : objeto.ORDEN_MES.Value.ToString();
                                this.cboDiasSemana.SelectedValue = (Array.IndexOf(new bool?[] { objeto.DIAS_SEMANA_MO, objeto.DIAS_SEMANA_TU, objeto.DIAS_SEMANA_WE, objeto.DIAS_SEMANA_TH, objeto.DIAS_SEMANA_FR, objeto.DIAS_SEMANA_SA, objeto.DIAS_SEMANA_SU }, true) + 1).ToString();
                            }
                        }
                        else
                        {
                            // Mode one: the day of month and the interval come from the
                            // reservation, and mode two's interval resets to 1.
                            this.rdbMensualOpcion2.Checked = false;
                            this.rdbMensualOpcion1.Checked = true;
                            if (objeto.DIA_MES != null)
                            {
                                this.txtDiaMes.Numero = objeto.DIA_MES.Value;
                            }
                            if (objeto.INTERVALO != null)
                            {
                                this.txtIntervaloMesesElDia.Numero = objeto.INTERVALO.Value;
                            }
                            else
                            {
                                this.txtIntervaloMesesElDia.Numero = 1;
                            }
                            this.txtInteravaloMeses.Numero = 1;
                        }
                        // Monthly mode keeps its weekday in the reservation's flags rather than in
                        // these boxes, so the boxes are cleared.
                        this.chkDomingo.Checked = false;
                        this.chkJueves.Checked = false;
                        this.chkLunes.Checked = false;
                        this.chkMartes.Checked = false;
                        this.chkMiercoles.Checked = false;
                        this.chkSabado.Checked = false;
                        this.chkViernes.Checked = false;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the series from the current controls. With guardarRepeticiones false it is a
    /// preview that writes only txtFechaFin and possibly dpFechaInicio; with true, every date is
    /// also appended to the reservation through AgregarRepeticion.
    /// </summary>
    private void CalculaDatos(bool guardarRepeticiones)
    {
        try
        {
            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
            // Repetitions from an earlier calculation are dropped before this calculation appends
            // its own.
            obj.RESERVA_REPETICION = null;

            DateTime? fechaInicio = this.dpFechaInicio.Fecha;
            int intervalo = 1;
            int repeticiones = 1;
            // With no start date nothing is computed, but the reservation is still written back
            // below.
            if (fechaInicio != null)
            {
                DateTime fechaInicioAux = fechaInicio.Value;
                switch (this.cboFrecuencia.SelectedValue.ToLower())
                {
                    case "d":
                        // Daily: occurrence k, counting from 0, falls intervalo * k days after the
                        // start.
                        intervalo = this.txtIntervaloDias.Numero.Value;
                        repeticiones = this.txtNumeroRepeticiones.Numero.Value;
                        DateTime fh = fechaInicio.Value;
                        for (int i = 0; i < repeticiones; i++)
                        {
                            if (i == 0)
                            {
                                fechaInicio = fh;
                            }
                            if (guardarRepeticiones)
                            {
                                this.AgregarRepeticion(fh);
                            }
                            fh = fh.AddDays(intervalo);
                        }
                        // Example: interval 2 with 3 occurrences gives dates at +0, +2 and +4
                        // days, so the end date is start + 2 * (3 - 1) = start + 4.
                        if (repeticiones == 1 && intervalo == 1)
                        {
                            this.txtFechaFin.Text = fechaInicio.Value.ToShortDateString();
                        }
                        else
                        {
                            this.txtFechaFin.Text = fechaInicio.Value.AddDays((intervalo * (repeticiones - 1))).ToShortDateString();
                        }
                        // Rewrites both the picker's text and its value with the date part only.
                        this.dpFechaInicio.TextBoxResultado.Text = fechaInicio.Value.ToShortDateString();
                        this.dpFechaInicio.Fecha = new DateTime(fechaInicio.Value.Year, fechaInicio.Value.Month, fechaInicio.Value.Day);
                        break;
                    case "s":
                        if (repeticiones <= 0)
                        {
                            this.txtFechaFin.Text = fechaInicio.Value.ToShortDateString();
                        }
                        else
                        {
                            // The checkboxes are passed starting from the start date's weekday, so
                            // in CalculaDia the k-th box is k days after the start. For a
                            // Wednesday start, the sixth box is Monday, five days later.
                            switch (fechaInicio.Value.DayOfWeek)
                            {
                                case DayOfWeek.Monday:
                                    this.CalculaDia(this.chkLunes, this.chkMartes, this.chkMiercoles, this.chkJueves, this.chkViernes, this.chkSabado, this.chkDomingo, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Tuesday:
                                    this.CalculaDia(this.chkMartes, this.chkMiercoles, this.chkJueves, this.chkViernes, this.chkSabado, this.chkDomingo, this.chkLunes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Wednesday:
                                    this.CalculaDia(this.chkMiercoles, this.chkJueves, this.chkViernes, this.chkSabado, this.chkDomingo, this.chkLunes, this.chkMartes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Thursday:
                                    this.CalculaDia(this.chkJueves, this.chkViernes, this.chkSabado, this.chkDomingo, this.chkLunes, this.chkMartes, this.chkMiercoles, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Friday:
                                    this.CalculaDia(this.chkViernes, this.chkSabado, this.chkDomingo, this.chkLunes, this.chkMartes, this.chkMiercoles, this.chkJueves, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Saturday:
                                    this.CalculaDia(this.chkSabado, this.chkDomingo, this.chkLunes, this.chkMartes, this.chkMiercoles, this.chkJueves, this.chkViernes, guardarRepeticiones);
                                    break;
                                case DayOfWeek.Sunday:
                                    this.CalculaDia(this.chkDomingo, this.chkLunes, this.chkMartes, this.chkMiercoles, this.chkJueves, this.chkViernes, this.chkSabado, guardarRepeticiones);
                                    break;
                            }
                        }
                        break;
                    case "m":
                        // Mode one, a fixed day of the month. Nothing is computed unless both the
                        // day and the interval hold numbers.
                        if (this.rdbMensualOpcion1.Checked)
                        {
                            if (this.txtDiaMes.Numero != null && this.txtIntervaloMesesElDia.Numero != null)
                            {
                                int diaMes = this.txtDiaMes.Numero.Value;
                                int intervaloMeses = this.txtIntervaloMesesElDia.Numero.Value;
                                repeticiones = this.txtNumeroRepeticiones.Numero.Value;
                                // Used only to decide whether the chosen day is still ahead in the
                                // start month.
                                int diaFechaInicio = fechaInicio.Value.Day;
                                // A day that the start month does not have, for example 31 in
                                // April, falls on the month's last day.
                                DateTime fechaInicioRec = new DateTime(fechaInicioAux.Year, fechaInicioAux.Month, Math.Min(diaMes, DateTime.DaysInMonth(fechaInicioAux.Year, fechaInicioAux.Month)));
                                for (int i = 0; i < repeticiones; i++)
                                {
                                    // The start month counts only when the chosen day is on or
                                    // after the start's day. Example: a start on day 20 with day
                                    // 15, interval 2 and 3 occurrences gives 15 < 20, so the dates
                                    // are day 15 two, four and six months on. A start on day 30 of
                                    // a 30-day month with day 31 gives 31 >= 30, so day 30 of that
                                    // month comes first.
                                    if (diaMes >= diaFechaInicio && i == 0)
                                    {
                                        fechaInicioAux = fechaInicioRec;
                                    }
                                    else
                                    {
                                        // Each date is built from the previous one, and AddMonths
                                        // clamps to the month's last day. The chosen day is set
                                        // again, so after a clamp (31/01 becomes 28/02) the next
                                        // occurrence is 31/03 and not 28/03.
                                        fechaInicioRec = fechaInicioRec.AddMonths(intervaloMeses);
                                        fechaInicioRec = new DateTime(fechaInicioRec.Year, fechaInicioRec.Month, Math.Min(diaMes, DateTime.DaysInMonth(fechaInicioRec.Year, fechaInicioRec.Month)));
                                        fechaInicioAux = fechaInicioRec;
                                    }
                                    if (guardarRepeticiones)
                                    {
                                        this.AgregarRepeticion(fechaInicioAux);
                                    }
                                    // The first computed date, which may be months after the
                                    // chosen start, becomes the new start in the picker.
                                    if (i == 0)
                                    {
                                        this.dpFechaInicio.TextBoxResultado.Text = fechaInicioRec.ToShortDateString();
                                        this.dpFechaInicio.Fecha = new DateTime(fechaInicioRec.Year, fechaInicioRec.Month, fechaInicioRec.Day);
                                    }
                                }
                                // The last date of the loop becomes the end date. With zero
                                // occurrences the loop never runs, and the end date stays the
                                // original start.
                                this.txtFechaFin.Text = fechaInicioAux.ToShortDateString();
                            }
                        }
                        else if (this.rdbMensualOpcion2.Checked)
                        {
                            // Mode two works from the picker's value, which the null check above
                            // has already confirmed.
                            this.CalculaDiaMensual(this.dpFechaInicio.Fecha.Value, guardarRepeticiones);
                        }
                        break;
                }
            }
            // The object fetched at the top is written back even when no branch ran.
            this.SetSessionObject("RESERVA", obj);
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Appends one repetition for fecha to the session reservation, using the form's hours, the
    /// reservation's ids and state 'P', and then writes the reservation back.
    /// </summary>
    private void AgregarRepeticion(DateTime fecha)
    {
        try
        {
            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
            // Repetitions are numbered in the order they are added: an empty or null list gives 1,
            // and a list of three gives 4.
            int numeroRepeticion = 1;
            if (obj.RESERVA_REPETICION != null && obj.RESERVA_REPETICION.Count > 0)
            {
                numeroRepeticion = obj.RESERVA_REPETICION.Count + 1;
            }

            RESERVA_REPETICION itemRepeticion = new RESERVA_REPETICION();
            itemRepeticion.FECHA = fecha;
            // Hours that are not set leave the repetition's own default in place.
            if (this.txtHoraInicio.Hora.HasValue)
            {
                itemRepeticion.HORA_INI = this.txtHoraInicio.Hora.Value;
            }
            if (this.txtHoraFin.Hora.HasValue)
            {
                itemRepeticion.HORA_FIN = this.txtHoraFin.Hora.Value;
            }
            itemRepeticion.ID_RESERVA = obj.ID_RESERVA;
            itemRepeticion.ID_REPETICION = numeroRepeticion;
            itemRepeticion.ID_SALA = obj.ID_SALA;
            itemRepeticion.ESTADO = 'P';
            obj.RESERVA_REPETICION.Add(itemRepeticion);
            this.SetSessionObject("RESERVA", obj);
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Computes the monthly series for the ordenMes-th weekday every intervalo months. Each month
    /// is scanned from day 1, counting matches of the chosen weekday until the ordenMes-th one. If
    /// the first month's occurrence falls before fechaInicio, nothing is saved and the method calls
    /// itself from a later month.
    /// </summary>
    private void CalculaDiaMensual(DateTime fechaInicio, bool guardarRepeticiones)
    {
        try
        {
            DateTime fechaAux = fechaInicio;
            int intervalo = 1;
            int repeticiones = 1;

            //Orden y dia-semana son 1,2,3,4 es decir la semana del mes y siempre empezando por 1  L-D 1,2,3,4,5,6,7
            int ordenMes = int.Parse(this.cboOrdenMes.SelectedValue);
            string diaSemana = this.cboDiasSemana.SelectedValue;
            intervalo = this.txtInteravaloMeses.Numero.Value;
            repeticiones = this.txtNumeroRepeticiones.Numero.Value;
            bool cambiaPeriodo = false;
            // Candidates come from a scan starting at day 1, so only the month and year of
            // fechaInicio matter for finding them; fechaInicio itself serves only for the
            // comparison and the restart.
            fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, 1);
            DateTime? primerRegistro = null;
            for (int i = 0; i < repeticiones; i++)
            {
                // The count restarts every month, so ordenMes is the weekday's order within that
                // month.
                int orden = 1;
                if (i > 0)
                {
                    // fechaAux still holds last month's chosen day. AddMonths moves it intervalo
                    // months on, and the scan below reads only its month and year.
                    fechaAux = fechaAux.AddMonths(intervalo);
                }
                bool cambiaPeriodoRep = false;
                // Example: Tuesday (2) with ordenMes 2, in a month whose Tuesdays are days 6, 13,
                // 20 and 27. Day 6 raises orden to 2 and day 13 matches, so the occurrence is day
                // 13 and the scan stops there.
                for (int j = 1; j <= DateTime.DaysInMonth(fechaAux.Year, fechaAux.Month); j++)
                {
                    DateTime fechaDia = new DateTime(fechaAux.Year, fechaAux.Month, j);

                    // With ordenMes 5, a month with four matches raises orden to 5 only after its
                    // fourth match and never meets the test, so fechaAux ends on that fourth, last
                    // match. A month with five matches meets orden == 5 on the fifth, so either
                    // way 5 gives the month's last such weekday.
                    switch (int.Parse(diaSemana))
                    {
                        case 1:
                            if (fechaDia.DayOfWeek == DayOfWeek.Monday)
                            {
                                // For Monday the first-month check comes before the order count.
                                // The other weekdays count first, but either way the ordenMes-th
                                // match in the month is what gets compared with fechaInicio.
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && orden == ordenMes)
                                {
                                    primerRegistro = fechaAux;
                                    // The first month's occurrence is earlier than the chosen
                                    // start, so this month cannot begin the series.
                                    // cambiaPeriodo stays true for the rest of this call,
                                    // no repetition is saved here, and the whole calculation is
                                    // redone from the first day of the month intervalo months
                                    // after fechaInicio.
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                // Each counted match marks its weekday flag on the session
                                // reservation, and BuscarDatos later reads that flag to select the
                                // weekday. ActualizaObjDatos clears all seven flags before it
                                // starts the calculation.
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_MO = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                        case 2:
                            if (fechaDia.DayOfWeek == DayOfWeek.Tuesday)
                            {
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && cambiaPeriodoRep)
                                {
                                    primerRegistro = fechaAux;
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_TU = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                        case 3:
                            if (fechaDia.DayOfWeek == DayOfWeek.Wednesday)
                            {
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && cambiaPeriodoRep)
                                {
                                    primerRegistro = fechaAux;
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_WE = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                        case 4:
                            if (fechaDia.DayOfWeek == DayOfWeek.Thursday)
                            {
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && cambiaPeriodoRep)
                                {
                                    primerRegistro = fechaAux;
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_TH = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                        case 5:
                            if (fechaDia.DayOfWeek == DayOfWeek.Friday)
                            {
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && cambiaPeriodoRep)
                                {
                                    primerRegistro = fechaAux;
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_FR = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                        case 6:
                            if (fechaDia.DayOfWeek == DayOfWeek.Saturday)
                            {
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && cambiaPeriodoRep)
                                {
                                    primerRegistro = fechaAux;
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_SA = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                        case 7:
                            if (fechaDia.DayOfWeek == DayOfWeek.Sunday)
                            {
                                if (orden == ordenMes)
                                {
                                    cambiaPeriodoRep = true;
                                }
                                else
                                {
                                    orden++;
                                }
                                fechaAux = new DateTime(fechaAux.Year, fechaAux.Month, j);
                                if (i == 0 && !primerRegistro.HasValue && cambiaPeriodoRep)
                                {
                                    primerRegistro = fechaAux;
                                    if (primerRegistro < fechaInicio)
                                    {
                                        cambiaPeriodo = true;
                                        cambiaPeriodoRep = true;
                                        break;
                                    }
                                }
                                RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
                                obj.DIAS_SEMANA_SU = true;
                                this.SetSessionObject("RESERVA", obj);
                            }
                            break;
                    }
                    // Once the ordenMes-th match is reached the day scan stops, leaving fechaAux
                    // on that match.
                    if (cambiaPeriodoRep)
                    {
                        break;
                    }
                }
                // A first month with fewer matches than ordenMes has its last match as occurrence.
                if (i == 0 && !primerRegistro.HasValue)
                {
                    primerRegistro = fechaAux;
                    cambiaPeriodo = primerRegistro < fechaInicio;
                }
                // Once the first month has been found too early, cambiaPeriodo stays set and no
                // later month of this call is saved either; the nested call does the saving.
                if (!cambiaPeriodo)
                {
                    if (guardarRepeticiones)
                    {
                        this.AgregarRepeticion(fechaAux);
                    }
                }
            }
            // When cambiaPeriodo is set, these values are overwritten by the nested call that
            // follows.
            this.txtFechaFin.Text = fechaAux.ToShortDateString();
            if (primerRegistro.HasValue)
            {
                this.dpFechaInicio.TextBoxResultado.Text = primerRegistro.Value.ToShortDateString();
                this.dpFechaInicio.Fecha = new DateTime(primerRegistro.Value.Year, primerRegistro.Value.Month, primerRegistro.Value.Day);
            }
            // The weekday code is kept in session under "DiaSemana" on every call, nested ones
            // included.
            this.SetSessionObject("DiaSemana", diaSemana);
            if (cambiaPeriodo)
            {
                // For example, a start of 20/01 with intervalo 2 restarts at 01/03. The recursion
                // goes one level deeper each time the occurrence lands before that new start
                // date.
                DateTime fechaReinicio = fechaInicio.AddMonths(intervalo).Date;
                fechaReinicio = new DateTime(fechaReinicio.Year, fechaReinicio.Month, 1);
                // In the nested call the start is midnight of day 1, and every candidate it builds
                // is a midnight on or after day 1 of that month. Its first occurrence therefore
                // cannot fall before its start, and the nesting stops there.
                this.CalculaDiaMensual(fechaReinicio, guardarRepeticiones);
            }
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Computes the weekly series. The seven boxes arrive rotated so that primerDia is the start
    /// date's weekday and the k-th box, counting from 0, is k days after the start. Each pass of
    /// the outer loop is one cycle, starting (semana - 1) * 7 * intervalo days after the start, and
    /// inside it the checked boxes are taken in order until repeticiones dates have been produced.
    /// </summary>
    private void CalculaDia(CheckBox primerDia, CheckBox segundoDia, CheckBox tercerDia, CheckBox cuartoDia, CheckBox quintoDia, CheckBox sextoDia, CheckBox septimoDia, bool guardarRepeticiones)
    {
        try
        {
            DateTime? fechaInicio = this.dpFechaInicio.Fecha;
            DateTime fechaAux = fechaInicio.Value;
            int intervalo = this.txtIntervaloSemanas.Numero.Value;
            int repeticiones = this.txtNumeroRepeticiones.Numero.Value;
            // semana numbers the cycles from 1; repetido counts the dates produced so far across
            // all cycles.
            int semana = 1;
            int repetido = 0;
            bool salirReg = false;
            DateTime? primerRegistro = null;
            // With at least one box checked, every pass adds a date, so at most repeticiones
            // passes are needed. With none checked it runs repeticiones + 1 empty passes and the
            // end date stays the start.
            for (int i = 0; i <= repeticiones; i++)
            {
                if (primerDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        // In the first cycle both formulas give the plain day offset, since
                        // (semana - 1) is 0.
                        if (semana > 1)
                        {
                            // Example: a Wednesday start with Wednesday and Monday checked,
                            // interval 2 and 3 occurrences. Cycle 1 gives +0 and +5 and cycle 2
                            // gives +14; repetido then reaches 3, the loops stop, and the end date
                            // is start + 14.
                            fechaAux = fechaInicio.Value.AddDays((semana - 1) * 7 * intervalo);
                            // primerRegistro is set only in the first pass, where the first
                            // checked box gives the first occurrence.
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays((semana - 1) * 7);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        // Reached when a date is due but the count is already complete, for
                        // instance with zero occurrences.
                        salirReg = true;
                        break;
                    }

                    repetido++;
                    // Stops as soon as the last date has been produced, without looking at the
                    // remaining boxes; salirReg then also ends the outer loop.
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                if (segundoDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        if (semana > 1)
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7 * intervalo) + 1);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7) + 1);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        salirReg = true;
                        break;
                    }
                    repetido++;
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                if (tercerDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        if (semana > 1)
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7 * intervalo) + 2);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7) + 2);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        salirReg = true;
                        break;
                    }
                    repetido++;
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                if (cuartoDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        if (semana > 1)
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7 * intervalo) + 3);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7) + 3);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        salirReg = true;
                        break;
                    }
                    repetido++;
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                if (quintoDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        if (semana > 1)
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7 * intervalo) + 4);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7) + 4);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        salirReg = true;
                        break;
                    }
                    repetido++;
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                if (sextoDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        if (semana > 1)
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7 * intervalo) + 5);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7) + 5);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        salirReg = true;
                        break;
                    }
                    repetido++;
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                if (septimoDia.Checked)
                {
                    if (repetido < repeticiones)
                    {
                        if (semana > 1)
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7 * intervalo) + 6);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        else
                        {
                            fechaAux = fechaInicio.Value.AddDays(((semana - 1) * 7) + 6);
                            if (i == 0 && !primerRegistro.HasValue)
                            {
                                primerRegistro = fechaAux;
                            }
                        }
                        if (guardarRepeticiones)
                        {
                            this.AgregarRepeticion(fechaAux);
                        }
                    }
                    else
                    {
                        salirReg = true;
                        break;
                    }
                    repetido++;
                    if ((repetido + 1) > repeticiones)
                    {
                        salirReg = true;
                        break;
                    }
                }
                // The cycle number grows even on the pass that is about to exit.
                semana++;
                if (salirReg)
                {
                    break;
                }
            }
            // fechaAux is the last date produced, or the start date when none was produced.
            this.txtFechaFin.Text = fechaAux.ToShortDateString();
            // The picker moves to the first occurrence. For example, a Wednesday start with only
            // Monday checked moves it five days on.
            if (primerRegistro.HasValue)
            {
                this.dpFechaInicio.TextBoxResultado.Text = primerRegistro.Value.ToShortDateString();
                this.dpFechaInicio.Fecha = new DateTime(primerRegistro.Value.Year, primerRegistro.Value.Month, primerRegistro.Value.Day);
            }
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Switches the visible panel and previews the new frequency without storing repetitions.
    /// </summary>
    protected void cboFrecuencia_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            this.CargarCamposFrecuencia();
            this.CalculaDatos(false);
        }
        catch (Exception ex)
        {
            throw new Exception(ex.Message);
        }
    }

    /// <summary>
    /// Shows the panel of the selected frequency and hides the other two. Any code other than d, s
    /// or m, in either case, leaves visibility unchanged.
    /// </summary>
    private void CargarCamposFrecuencia()
    {
        try
        {
            switch (this.cboFrecuencia.SelectedValue.ToLower())
            {
                case "d":
                    this.divDiario.Visible = true;
                    this.divSemanal.Visible = false;
                    this.divMensual.Visible = false;
                    break;
                case "s":
                    this.divDiario.Visible = false;
                    this.divSemanal.Visible = true;
                    this.divMensual.Visible = false;
                    break;
                case "m":
                    this.divDiario.Visible = false;
                    this.divSemanal.Visible = false;
                    this.divMensual.Visible = true;
                    break;
            }
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    #endregion

    #region Botones - Click

    /// <summary>
    /// Salir a la pantalla anterior.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Salir_Click(object sender, System.EventArgs e)
    {
        // Closes the dialog without saving and without asking the parent to refresh.
        this.Salir(false);
    }

    /// <summary>
    /// Emits a startup script that runs setMensaje one millisecond later in the browser. It calls
    /// window.parent.ActualizarDatos when actualizarDatos is true, then closes the modal through
    /// the parent's $.modal.close.
    /// </summary>
    private void Salir(bool actualizarDatos)
    {
        try
        {
            StringBuilder script = new StringBuilder();
            // The string carries its own script tags, which is why the last argument of
            // RegisterStartupScript is false.
            script.Append("\n<script language='javascript'>\n");
            script.Append("function setMensaje() {");
            if (actualizarDatos)
            {
                //Actualizamos los datos de la página padre.
                script.Append("  window.parent.ActualizarDatos();");
            }
            script.Append("  window.parent.$.modal.close();");
            script.Append("}");
            // The timeout runs setMensaje after this script block has finished rather than while
            // it is still running.
            script.Append("window.setTimeout('setMensaje()', 1);\n");
            script.Append("</script>\n");
            // ScriptManager registration emits the script on full and partial postbacks alike.
            // GrabaDatos's confirm script is registered under the same key.
            ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", script.ToString(), false);
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    /// <summary>
    /// Saves through GrabaDatos, which may first ask the user to confirm about weekends.
    /// </summary>
    protected void Guardar_Click(object sender, EventArgs e)
    {
        this.GrabaDatos();
    }

    /// <summary>
    /// Copies the form into the session reservation, which also rebuilds its repetitions, and then
    /// checks weekends. If ValidarFinesSemanaNoReservables returns a non-empty message the user is
    /// asked to confirm; otherwise Validar decides whether the dialog closes with a parent refresh.
    /// </summary>
    private void GrabaDatos()
    {
        try
        {
            RESERVA obj = (RESERVA)GetSessionObject("RESERVA");
            // Runs first, so the reservation holds the form's values and the new repetitions when
            // the weekend check and Validar read it.
            this.ActualizaObjDatos(obj);

            //Valida que no haga periodicidad en fin de semana.
            bool quiereFinSemana = false;
            System.Text.StringBuilder mensajeFinSemanaNoReservable = obj.ValidarFinesSemanaNoReservables(ref quiereFinSemana);

            // A null or empty builder means the weekend check produced no message.
            if (mensajeFinSemanaNoReservable != null && mensajeFinSemanaNoReservable.Length > 0)
            {
                //Enviar un mensaje de parte de la sala que no es posible ya que no están habilitados los fines de semana.
                StringBuilder scriptAux = new StringBuilder();
                scriptAux.Append("\n<script language='javascript'>\n");
                scriptAux.Append("function setMensaje() {");
                // The localized warning appears in a confirm box. Accepting calls the client
                // function GuardarSalir; declining leaves the dialog open, and Validar is not run
                // on this request.
                scriptAux.Append("  if(confirm('" + Resources.Resource.Val_PeriodicidadFinDeSemana + "')) {");
                scriptAux.Append("GuardarSalir();}");
                scriptAux.Append("}");
                scriptAux.Append("window.setTimeout('setMensaje()', 1);\n");
                scriptAux.Append("</script>\n");
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), ClientID + "_Cerrar", scriptAux.ToString(), false);
            }
            else
            {
                if (obj.Validar(false, null))
                {
                    this.Salir(true);
                }
            }
        }
        catch (BusinessException exBus)
        {
            // Only business errors are shown as a message; any other exception propagates from
            // this method.
            MostrarMensajeError(exBus.Message, "605", "405");
        }
    }

    /// <summary>
    /// Copies every control into obj, sets the frequency-specific fields and clears those of the
    /// other frequencies, then calls CalculaDatos(true) to rebuild the repetitions and stores obj
    /// in session. The interval, day and count boxes are read with .Value, so each one the chosen
    /// frequency uses must hold a number.
    /// </summary>
    private void ActualizaObjDatos(RESERVA obj)
    {
        try
        {
            // Empty hours leave the reservation's previous values in place.
            if (this.txtHoraInicio.Hora != null)
            {
                obj.HORA_INI = this.txtHoraInicio.Hora.Value;
            }

            if (this.txtHoraFin.Hora != null)
            {
                obj.HORA_FIN = this.txtHoraFin.Hora.Value;
            }

            if (this.dpFechaInicio.Fecha != null)
            {
                obj.FECHA_INI = this.dpFechaInicio.Fecha.Value;
            }

            // DateTime.Parse reads the text with the thread's current culture. An empty box leaves
            // FECHA_FIN unchanged.
            if (txtFechaFin.Text != String.Empty)
            {
                obj.FECHA_FIN = DateTime.Parse(txtFechaFin.Text);
            }

            // char.Parse accepts only a single character, so the combo's values must be one
            // character long.
            obj.TIPO_FRECUENCIA = char.Parse(cboFrecuencia.SelectedValue);
            switch (this.cboFrecuencia.SelectedValue.ToUpper())
            {
                case "D":
                    // Daily keeps only the interval. The weekday flags, order and day of month are
                    // cleared so that values from another frequency do not remain.
                    obj.INTERVALO = this.txtIntervaloDias.Numero.Value;
                    obj.DIAS_SEMANA_FR = null;
                    obj.DIAS_SEMANA_MO = null;
                    obj.DIAS_SEMANA_SA = null;
                    obj.DIAS_SEMANA_SU = null;
                    obj.DIAS_SEMANA_TH = null;
                    obj.DIAS_SEMANA_TU = null;
                    obj.DIAS_SEMANA_WE = null;
                    obj.ORDEN_MES = null;
                    obj.DIA_MES = null;
                    break;
                case "S":
                    // Weekly stores all seven boxes as true or false and clears the monthly
                    // fields.
                    obj.INTERVALO = this.txtIntervaloSemanas.Numero.Value;
                    obj.DIAS_SEMANA_SU = this.chkDomingo.Checked;
                    obj.DIAS_SEMANA_MO = this.chkLunes.Checked;
                    obj.DIAS_SEMANA_TU = this.chkMartes.Checked;
                    obj.DIAS_SEMANA_WE = this.chkMiercoles.Checked;
                    obj.DIAS_SEMANA_TH = this.chkJueves.Checked;
                    obj.DIAS_SEMANA_FR = this.chkViernes.Checked;
                    obj.DIAS_SEMANA_SA = this.chkSabado.Checked;
                    obj.ORDEN_MES = null;
                    obj.DIA_MES = null;
                    break;
                case "M":
                    // The weekday flags are cleared here; in mode two, CalculaDiaMensual sets the
                    // chosen weekday's flag again during the calculation below.
                    obj.DIAS_SEMANA_FR = null;
                    obj.DIAS_SEMANA_MO = null;
                    obj.DIAS_SEMANA_SA = null;
                    obj.DIAS_SEMANA_SU = null;
                    obj.DIAS_SEMANA_TH = null;
                    obj.DIAS_SEMANA_TU = null;
                    obj.DIAS_SEMANA_WE = null;
                    if (this.rdbMensualOpcion1.Checked)
                    {
                        obj.DIA_MES = this.txtDiaMes.Numero.Value;
                        obj.INTERVALO = this.txtIntervaloMesesElDia.Numero.Value;
                        obj.ORDEN_MES = null;
                    }
                    else
                    {
                        int ordenMes = int.Parse(this.cboOrdenMes.SelectedValue);
                        if (ordenMes > 4)
                        {
                            obj.ORDEN_MES = -1;
                        }
                        else
                        {
                            obj.ORDEN_MES = ordenMes;
                        }
                        obj.DIA_MES = null;
                        obj.INTERVALO = this.txtInteravaloMeses.Numero.Value;
                    }
                    break;
            }

            // CalculaDatos reads the boxes rather than the object, and its result is stored
            // together with obj.
            obj.REPETICIONES = this.txtNumeroRepeticiones.Numero.Value;
            // Must come after the flags are cleared above; otherwise a weekday flag set by the
            // calculation would be wiped.
            this.CalculaDatos(true);
            this.SetSessionObject("RESERVA", obj);
        }
        catch (Exception exc)
        {
            throw new Exception(exc.Message);
        }
    }

    #endregion

    #region Profile
    /// <summary>
    /// Typed access to the request's profile; new hides the base member, and the cast throws if the
    /// profile is of another type.
    /// </summary>
    protected new global::System.Web.Profile.DefaultProfile Profile
    {
        get
        {
            return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    #endregion

    #region Application
    /// <summary>
    /// Same pattern for the application instance, typed as ASP.global_asax.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    #endregion
}
