using System;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// Barra de herramientas de las pantallas: título y acceso a Reservar (Includes/Toolbar.ascx).
/// </summary>
public class Includes_Toolbar : UserControl
{
    protected Label lblTitulo;
    public HyperLink LinkReservar;
    public Button BotonReservar;

    public string Titulo
    {
        get { return lblTitulo.Text; }
        set { lblTitulo.Text = value; }
    }
}

/// <summary>
/// Caja de fecha con el calendario de jQuery UI (Includes/DatePickerJQ.ascx). La fecha se lee y
/// se escribe en la cultura de la petición; vacía es null.
/// </summary>
public class Includes_DatePickerJQ : UserControl
{
    public TextBox TextBoxResultado;

    public DateTime? Fecha
    {
        get { return TextBoxResultado.Text.Trim() == String.Empty ? (DateTime?)null : DateTime.Parse(TextBoxResultado.Text); }
        set { TextBoxResultado.Text = value.HasValue ? value.Value.ToShortDateString() : String.Empty; }
    }

    /// <summary>
    /// Formato del calendario (dd/mm/yy) a partir del formato de fecha corta de la cultura.
    /// </summary>
    protected string FormatoCalendario
    {
        get { return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.ToLower().Replace("yyyy", "yy"); }
    }
}

/// <summary>
/// Caja de hora HH:mm (Includes/Controles/RalsaraHora.ascx); vacía es null.
/// </summary>
public class Includes_Controles_RalsaraHora : UserControl
{
    public TextBox txtHora;

    public TimeSpan? Hora
    {
        get { return txtHora.Text.Trim() == String.Empty ? (TimeSpan?)null : TimeSpan.Parse(txtHora.Text); }
        set { txtHora.Text = value.HasValue ? value.Value.ToString(@"hh\:mm") : String.Empty; }
    }
}

/// <summary>
/// Caja numérica (Includes/Controles/RalsaraNumerico.ascx); vacía es null.
/// </summary>
public class Includes_Controles_RalsaraNumerico : UserControl
{
    public TextBox txtNumero;

    public int? Numero
    {
        get { return txtNumero.Text.Trim() == String.Empty ? (int?)null : int.Parse(txtNumero.Text); }
        set { txtNumero.Text = value.HasValue ? value.Value.ToString() : String.Empty; }
    }
}

/// <summary>
/// Caja de texto (Includes/Controles/RalsaraTexto.ascx).
/// </summary>
public class Includes_Controles_RalsaraTexto : UserControl
{
    public TextBox txtTexto;

    public string Text
    {
        get { return txtTexto.Text; }
        set { txtTexto.Text = value; }
    }
}
