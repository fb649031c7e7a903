/*
 * Exercises the Periodicidad.aspx editor for a booking's recurrence. Each test opens it after
 * Default.aspx, switches the frequency, fills in fields and fires the calcularDatos postback. It
 * then checks the computed end date, the start date the page moved, or what saving puts into the
 * session booking that Default.aspx lists. Validation, the weekend confirmation and the
 * modal-closing script that saving runs are all checked here.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GRSalas.Tests
{
    [Collection("Sitio")]
    public class PeriodicidadTests
    {
        /// <summary>
        /// Saving or leaving ends with these scripts, which update the parent page and close the
        /// modal that hosts the editor.
        /// </summary>
        private const string Cerrar = "window.parent.$.modal.close();";
        private const string Actualizar = "window.parent.ActualizarDatos();";
        private readonly Sitio sitio;

        public PeriodicidadTests(Sitio sitio)
        {
            this.sitio = sitio;
        }

        /// <summary>
        /// Indexed by the frequency's position in DSM: D gives divDiario, S gives divSemanal and M
        /// gives divMensual.
        /// </summary>
        private static readonly string[] Paneles = { "divDiario", "divSemanal", "divMensual" };

        /// <summary>Abre el editor desde el inicio, elige la frecuencia (solo se ve su panel) y rellena los campos.</summary>
        private Navegador Editar(string frecuencia, params string[] campos)
        {
            Navegador navegador = new Navegador(sitio).Abrir("Default.aspx").Abrir("Periodicidad.aspx");
            // The frequency is changed in its own postback first, and only the chosen panel must
            // be rendered afterwards.
            navegador.Enviar("__EVENTTARGET=cboFrecuencia", "cboFrecuencia=" + frecuencia);
            Assert.Equal(new[] { Paneles["DSM".IndexOf(frecuencia)] }, Paneles.Where(p => navegador.Html.Contains("id=\"" + p + "\"")));
            // The fields are posted together with the calcularDatos call, which recomputes the
            // dates from them.
            return navegador.Enviar(campos.Concat(new[] { "__EVENTTARGET_FNC=calcularDatos" }).ToArray());
        }

        /// <summary>Repeticiones que lista la página padre: fecha, hora de inicio y de fin.</summary>
        private static string[] Repeticiones(Navegador navegador)
        {
            navegador.Abrir("Default.aspx");
            // Each repeater row of Default.aspx has date, start and end cells, joined here as date
            // start-end.
            return Regex.Matches(navegador.Html, "<tr><td>(.*?)</td><td>(.*?)</td><td>(.*?)</td></tr>")
                .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value + "-" + m.Groups[3].Value).ToArray();
        }

        /// <summary>
        /// Each case gives the start date typed, the start the page should move it to, and the end
        /// date it should compute. Daily every 2 days, 4 repetitions from day 10, ends on day 16.
        /// Weekly on Wednesday and Friday every 2 weeks, 3 repetitions, ends two weeks after the
        /// start. Monthly on day 15, starting on day 20, moves to the next month's 15th. Day 31 in
        /// a 30-day month lands on day 30, and order 5 picks the month's last such weekday.
        /// </summary>
        [Theory]
        [InlineData("D", "10/03/2027", "10/03/2027", "16/03/2027", "txtIntervaloDias$txtNumero=2", "txtNumeroRepeticiones$txtNumero=4")]
        [InlineData("S", "10/03/2027", "10/03/2027", "24/03/2027", "chkMiercoles=on", "chkViernes=on", "txtIntervaloSemanas$txtNumero=2", "txtNumeroRepeticiones$txtNumero=3")]
        [InlineData("S", "10/03/2027", "10/03/2027", "10/03/2027", "txtNumeroRepeticiones$txtNumero=3")]
        [InlineData("M", "20/03/2027", "15/04/2027", "15/06/2027", "txtDiaMes$txtNumero=15", "txtNumeroRepeticiones$txtNumero=3")]
        [InlineData("M", "01/01/2027", "31/01/2027", "31/03/2027", "txtDiaMes$txtNumero=31", "txtNumeroRepeticiones$txtNumero=3")]
        [InlineData("M", "01/04/2027", "30/04/2027", "31/05/2027", "txtDiaMes$txtNumero=31", "txtNumeroRepeticiones$txtNumero=2")]
        [InlineData("M", "05/03/2027", "09/03/2027", "13/04/2027", "Mensual=rdbMensualOpcion2", "cboOrdenMes=2", "cboDiasSemana=2", "txtNumeroRepeticiones$txtNumero=2")]
        [InlineData("M", "01/03/2027", "26/03/2027", "26/03/2027", "Mensual=rdbMensualOpcion2", "cboOrdenMes=5", "cboDiasSemana=5")]
        [InlineData("M", "20/01/2027", "01/03/2027", "03/05/2027", "Mensual=rdbMensualOpcion2", "cboOrdenMes=1", "cboDiasSemana=1", "txtInteravaloMeses$txtNumero=2", "txtNumeroRepeticiones$txtNumero=2")]
        public void CadaCambioRecalculaLaFechaFinYMueveElInicio(string frecuencia, string inicio, string inicioEsperado, string finEsperado, params string[] campos)
        {
            Navegador navegador = Editar(frecuencia, campos.Concat(new[] { "dpFechaInicio$TextBoxResultado=" + inicio }).ToArray());

            Assert.Equal(finEsperado, navegador.Valor("txtFechaFin_txtTexto"));
            if (inicioEsperado != null)
                Assert.Equal(inicioEsperado, navegador.Valor("dpFechaInicio_TextBoxResultado"));
        }

        [Fact]
        public void GuardarCierraLaVentanaYElEditorVuelveAMostrarLaReserva()
        {
            Navegador navegador = Editar("S", "dpFechaInicio$TextBoxResultado=10/03/2027", "chkMiercoles=on", "chkViernes=on",
                "txtIntervaloSemanas$txtNumero=2", "txtNumeroRepeticiones$txtNumero=3", "txtHoraInicio$txtHora=09:00", "txtHoraFin$txtHora=10:30");
            // A valid save returns the update and close scripts, and Default.aspx then lists
            // exactly the three repetitions.
            navegador.Enviar("btnGuardar=Guardar");
            Assert.Contains(Actualizar + "  " + Cerrar, navegador.Html);
            Assert.Equal(new[] { "10/03/2027 09:00-10:30", "12/03/2027 09:00-10:30", "24/03/2027 09:00-10:30" }, Repeticiones(navegador));

            // Reopening the editor restores every field, the frequency, the panel and the checked
            // days from the saved booking.
            navegador.Abrir("Periodicidad.aspx");
            Assert.Equal(new[] { "09:00", "10:30", "10/03/2027", "24/03/2027", "2", "3" }, new[] { "txtHoraInicio_txtHora", "txtHoraFin_txtHora",
                "dpFechaInicio_TextBoxResultado", "txtFechaFin_txtTexto", "txtIntervaloSemanas_txtNumero", "txtNumeroRepeticiones_txtNumero" }.Select(navegador.Valor));
            Assert.Contains("<option selected=\"selected\" value=\"S\">", navegador.Html);
            Assert.Equal(new[] { "divSemanal" }, Paneles.Where(p => navegador.Html.Contains("id=\"" + p + "\"")));
            Assert.Equal(new[] { "chkMiercoles", "chkViernes" }, Regex.Matches(navegador.Html, "name=\"(chk\\w+)\" checked=").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ElEditorVuelveAMostrarElUltimoDiaDeLaSemanaDelMes()
        {
            Navegador navegador = Editar("M", "dpFechaInicio$TextBoxResultado=01/03/2027", "Mensual=rdbMensualOpcion2", "cboOrdenMes=5", "cboDiasSemana=5",
                "txtNumeroRepeticiones$txtNumero=2", "txtHoraInicio$txtHora=09:00", "txtHoraFin$txtHora=10:00");
            navegador.Enviar("btnGuardar=Guardar");
            navegador.Abrir("Periodicidad.aspx");
            // Both selects, order and weekday, come back as 5, so the last-weekday choice survives
            // a save.
            Assert.Equal(new[] { "5", "5" }, Regex.Matches(navegador.Html, "<option selected=\"selected\" value=\"(\\d)\"").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void LasRepeticionesEnFinDeSemanaPidenConfirmacionYAceptarGuarda()
        {
            Navegador navegador = Editar("D", "dpFechaInicio$TextBoxResultado=10/03/2027", "txtIntervaloDias$txtNumero=2",
                "txtNumeroRepeticiones$txtNumero=4", "txtHoraInicio$txtHora=09:00", "txtHoraFin$txtHora=10:00");
            navegador.Enviar("btnGuardar=Guardar");
            // Every 2 days from a Wednesday reaches a Sunday, so saving asks for confirmation
            // instead of closing.
            Assert.Contains("if(confirm('Algunas repeticiones caen en fin de semana y la sala no se puede reservar esos dias. ¿Desea guardar la periodicidad igualmente?')) {GuardarSalir();}", navegador.Html);
            Assert.DoesNotContain(Cerrar, navegador.Html);

            // Accepting posts GuardarSalir, which saves all four dates, the weekend one included.
            navegador.Enviar("__EVENTTARGET_FNC=GuardarSalir");
            Assert.Contains(Actualizar + "  " + Cerrar, navegador.Html);
            Assert.Equal(new[] { "10/03/2027 09:00-10:00", "12/03/2027 09:00-10:00", "14/03/2027 09:00-10:00", "16/03/2027 09:00-10:00" }, Repeticiones(navegador));
        }

        [Fact]
        public void UnaReservaNoValidaMuestraElMensajeYLaVentanaSigueAbierta()
        {
            Navegador navegador = Editar("D", "dpFechaInicio$TextBoxResultado=08/03/2027", "txtNumeroRepeticiones$txtNumero=3",
                "txtHoraInicio$txtHora=10:00", "txtHoraFin$txtHora=09:00");
            navegador.Enviar("btnGuardar=Guardar");
            // A start hour after the end hour fails validation: the message box is shown and the
            // modal stays open.
            Assert.Contains("d.appendChild(document.createTextNode('La hora de inicio debe ser anterior a la hora de fin.'));", navegador.Html);
            Assert.DoesNotContain(Cerrar, navegador.Html);

            // With the start date cleared no repetition is generated, which trips the second check
            // that validation makes.
            navegador.Enviar("dpFechaInicio$TextBoxResultado=", "txtHoraInicio$txtHora=09:00", "txtHoraFin$txtHora=10:00", "btnGuardar=Guardar");
            Assert.Contains("document.createTextNode('La periodicidad no genera ninguna repetición de la reserva.')", navegador.Html);
            Assert.DoesNotContain(Cerrar, navegador.Html);
        }

        [Fact]
        public void SalirCierraLaVentanaSinGuardar()
        {
            Navegador navegador = Editar("D", "dpFechaInicio$TextBoxResultado=08/03/2027", "txtHoraInicio$txtHora=09:00", "txtHoraFin$txtHora=10:00");
            navegador.Enviar("btnSalir=Salir");
            Assert.Contains("function setMensaje() {  " + Cerrar + "}", navegador.Html);
            // Nothing was saved, so Default.aspx lists no repetitions in this new session.
            Assert.Empty(Repeticiones(navegador));
        }
    }
}
