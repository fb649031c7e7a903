/*
 * Drives ExportarLogOperacionesSalas.aspx end to end against the shared test site. It exports
 * through the Excel button, follows the window the page opens, parses the downloaded table and
 * checks which log rows a date range keeps and how each column is formatted. It also covers the
 * Salir button in page and modal mode, the session check, and a row whose room no longer exists.
 * Every test except the session one opens Default.aspx first, since that page puts the user in the
 * session.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace GRSalas.Tests
{
    [Collection("Sitio")]
    public class ExportarLogOperacionesSalasTests
    {
        /// <summary>
        /// Posted field names carry the master page's content placeholder prefix.
        /// </summary>
        private const string Inicio = "ctl00$ContentPlaceHolder1$dpFechaInicio$TextBoxResultado";
        private const string Fin = "ctl00$ContentPlaceHolder1$dpFechaFin$TextBoxResultado";
        private readonly Sitio sitio;

        public ExportarLogOperacionesSalasTests(Sitio sitio)
        {
            this.sitio = sitio;
        }

        /// <summary>Exporta desde la página con el botón Excel y descarga lo que abre; filas y celdas.</summary>
        private string[][] Exportar(string inicio, string fin)
        {
            Navegador navegador = new Navegador(sitio).Abrir("Default.aspx");
            navegador.Abrir(Regex.Match(navegador.Html, "href=\"(ExportarLogOperacionesSalas.aspx)\"").Groups[1].Value);
            Assert.Contains("<title>\n\tExportar log de aprobaciones y denegaciones de salas", navegador.Html.Replace("\r", ""));
            navegador.Enviar(Inicio + "=" + inicio, Fin + "=" + fin, "ctl00$ContentPlaceHolder1$btnExcel=Exportar a Excel");
            // The postback answers with a script that opens the download in a new window; its URL
            // is followed the way a browser would follow it.
            string ventana = Regex.Match(navegador.Html, "window.open\\('([^']*)'").Groups[1].Value;
            navegador.Abrir(ventana);
            Assert.Equal("application/vnd.ms-excel", navegador.Respuesta.Content.Headers.ContentType.MediaType);
            Assert.Equal("attachment; filename=LogOperacionesSalas.xls", navegador.Respuesta.Content.Headers.GetValues("Content-Disposition").Single());
            // Each tr becomes a row of its th or td cells, decoded back from HTML so the
            // assertions compare plain text.
            return Regex.Matches(navegador.Html, "<tr>(.*?)</tr>").Select(fila => Regex.Matches(fila.Groups[1].Value, "<t[hd]>(.*?)</t[hd]>")
                .Select(celda => WebUtility.HtmlDecode(celda.Groups[1].Value)).ToArray()).ToArray();
        }

        [Fact]
        public void ExportaLasOperacionesDelRangoConSusAmbosExtremos()
        {
            string[][] filas = Exportar("10/03/2027", "31/03/2027");

            // A header plus two rows: the operations on the first and on the last day of the range
            // are both kept, so the filter includes both ends.
            Assert.Equal(3, filas.Length);
            Assert.Equal(32, filas[0].Length);
            Assert.Equal(new[] { "UsuarioOperacion", "FechaOperacion", "Operacion", "Fecha", "HoraInicio", "HoraFin" }, filas[0].Take(6));
            // Empty strings mark missing data, yes/no columns read Sí or No, and the cyclic column
            // reads Si for this row with 3 repetitions.
            Assert.Equal(new[] { "aprobador", "01/03/2027 9:15:00", "Sala aprobada", "10/03/2027", "09:00:00", "10:30:00", "Comité", "Línea 1 Línea 2",
                "NO INDICADO", "Sede Madrid", "Calle Mayor 1", "(UTC+01:00) Madrid", "Sala Goya", "Planta 2", "R", "goya@localhost", "Sí", "No", "12",
                "Proyector", "", "", "", "", "", "", "20/02/2027", "", "", "", "Si", "3" }, filas[1]);
            Assert.Equal(new[] { "Sala denegada", "31/03/2027" }, filas[2].Skip(2).Take(2));
            Assert.Equal(new[] { "Sede Bogotá", "Carrera 7 # 71", "(UTC-05:00) Bogotá", "Sala Botero" }, filas[2].Skip(9).Take(4));
            // The second row has one repetition, and its cyclic column reads No.
            Assert.Equal(new[] { "No", "1" }, filas[2].Skip(30));
        }

        [Fact]
        public void ElRangoExcluyeLoQueQuedaFueraYSinFechasLoExportaTodo()
        {
            // Moving each end of the range in by one day drops both rows, leaving only the header.
            Assert.Single(Exportar("11/03/2027", "30/03/2027"));
            string[][] todas = Exportar("", "");
            // Empty dates apply no filter: all three rows come out, ordered by operation date.
            Assert.Equal(new[] { "10/03/2027", "31/03/2027", "15/04/2027" }, todas.Skip(1).Select(f => f[3]));
            // Index 31 is NumeroRepeticiones and index 30 is ReservaCiclica: a row without
            // repetitions exports an empty count and No.
            Assert.Equal(new[] { "Sala denegada", "", "No" }, new[] { todas[3][2], todas[3][31], todas[3][30] });
        }

        [Fact]
        public void SalirVuelveAlInicioOCierraLaVentanaModal()
        {
            // Opened normally, the page shows its header and Salir goes back to Default.aspx.
            Navegador solo = new Navegador(sitio).Abrir("Default.aspx").Abrir("ExportarLogOperacionesSalas.aspx");
            Assert.Contains("class=\"cabecera\"", solo.Html);
            solo.Enviar("ctl00$ContentPlaceHolder1$btnSalir=Salir");
            Assert.EndsWith("/Default.aspx", solo.Url);

            // With TipoBusqueda=lista the page runs inside a modal: there is no header, and Salir
            // stays on the page and emits a script that closes the parent's modal.
            Navegador modal = new Navegador(sitio).Abrir("Default.aspx").Abrir("ExportarLogOperacionesSalas.aspx?TipoBusqueda=lista");
            Assert.DoesNotContain("class=\"cabecera\"", modal.Html);
            modal.Enviar("ctl00$ContentPlaceHolder1$btnSalir=Salir");
            Assert.EndsWith("TipoBusqueda=lista", modal.Url);
            Assert.Contains("<script>\nwindow.parent.$.modal.close();\n</script>", modal.Html.Replace("\r", ""));
        }

        [Fact]
        public void LaPrimeraVisitaDeUnaSesionNuevaVaASesionCaducada()
        {
            // A fresh session that goes straight to the page, without Default.aspx, has no user
            // and is sent to SessionTimeOut.aspx.
            Navegador navegador = new Navegador(sitio).Abrir("ExportarLogOperacionesSalas.aspx");
            Assert.EndsWith("/SessionTimeOut.aspx", navegador.Url);
            Assert.Contains("Su sesión ha caducado", navegador.Html);
        }

        [Fact]
        public void UnaFilaDeUnaSalaBorradaLlevaALaPaginaDeError()
        {
            // Adds a log row for room 7, which the test treats as deleted, dated in a range that
            // no seeded row reaches. The export must then fail with InvalidOperationException on
            // the error page.
            sitio.Sql("INSERT INTO LOG_OPERACIONES_SALAS (ID_LOG, ID_SALA, FECHA_OPERACION, FECHA, HORA_INI, HORA_FIN) VALUES (99, 7, '2031-01-01', '2031-01-02', '09:00:00', '10:00:00');");
            try
            {
                Navegador navegador = new Navegador(sitio).Abrir("Default.aspx").Abrir("ExportarLogOperacionesSalas.aspx");
                navegador.Enviar(Inicio + "=01/01/2031", Fin + "=31/12/2031", "ctl00$ContentPlaceHolder1$btnExcel=Exportar a Excel");
                Assert.EndsWith("/Error.aspx", navegador.Url);
                Assert.Contains("System.InvalidOperationException", navegador.Html);
            }
            finally
            {
                // Removed in finally so the shared database is unchanged for the other tests, even
                // when an assertion fails.
                sitio.Sql("DELETE FROM LOG_OPERACIONES_SALAS WHERE ID_LOG = 99;");
            }
        }
    }
}
