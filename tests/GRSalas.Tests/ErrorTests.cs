/*
 * Checks how the site handles unhandled exceptions. The user lands on Error.aspx with an
 * HTML-encoded description and support receives a mail. The stored error is shown once, and only
 * to the session that caused it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace GRSalas.Tests
{
    [Collection("Sitio")]
    public class ErrorTests
    {
        private readonly Sitio sitio;

        public ErrorTests(Sitio sitio)
        {
            this.sitio = sitio;
        }

        [Fact]
        public async Task UnErrorSeMuestraSeEnviaPorCorreoYSeBorra()
        {
            // Started before the failing post, so the receiver is already waiting when the error
            // mail goes out.
            Task<string> correo = ServidorCorreo.RecibirAsync();
            Navegador navegador = new Navegador(sitio).Abrir("Default.aspx").Abrir("Periodicidad.aspx");
            // El 31 de abril no existe: el cálculo falla y lleva a la página de error.
            navegador.Enviar("__EVENTTARGET_FNC=calcularDatos", "dpFechaInicio$TextBoxResultado=31/04/2027");

            // Day 31 in a 30-day month makes date parsing throw during calcularDatos, and the
            // unhandled exception redirects here.
            Assert.EndsWith("/Error.aspx", navegador.Url);
            string detalle = Regex.Match(navegador.Html, "<span id=\"lblDescError\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;
            Assert.StartsWith("System.Web.HttpUnhandledException", detalle);
            Assert.Contains("System.Exception: String was not recognized as a valid DateTime.", detalle);
            // The stack trace contains angle brackets, which must appear as entities; together
            // with the next check this proves the description is encoded.
            Assert.Contains(" in &lt;", detalle);
            Assert.DoesNotContain("<", detalle);

            string mensaje = await correo.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Contains("Subject: Excepcion Lanzada en GRSalas", mensaje);
            Assert.Contains("To: soporte@localhost", mensaje);
            // The body is base64: everything after the first blank line is joined with each line
            // trimmed, then decoded as UTF-8.
            string cuerpo = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(mensaje.Split("\n\n", 2)[1].Split('\n').Select(l => l.Trim()))));
            Assert.Contains("<b>Identificador y Usuario --> </b> 1 - Ana García López", cuerpo);
            Assert.Contains("<b>EXCEPCION --> </b> System.Web.HttpUnhandledException", cuerpo);

            // Opening Error.aspx again shows an empty description, so the error is cleared once it
            // has been displayed.
            navegador.Abrir("Error.aspx");
            Assert.Contains("<span id=\"lblDescError\"></span>", navegador.Html);
        }

        [Fact]
        public async Task OtroVisitanteNoVeElErrorDeUnaPeticionSinSesion()
        {
            // Redirects are not followed, so the 302 from the failing editor is observed but this
            // client never visits the error page.
            HttpClient sinRedireccion = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            sinRedireccion.DefaultRequestHeaders.UserAgent.ParseAdd("Pruebas");
            // Sin sesión el editor falla; quien la hizo aún no ha ido a la página de error.
            Assert.Equal(HttpStatusCode.Found, (await sinRedireccion.GetAsync(sitio.Url("Periodicidad.aspx"))).StatusCode);

            // A different session opening Error.aspx must not see that pending error.
            Assert.Contains("<span id=\"lblDescError\"></span>", new Navegador(sitio).Abrir("Error.aspx").Html);
        }
    }
}
