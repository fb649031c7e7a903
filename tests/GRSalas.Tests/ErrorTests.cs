using System;
using System.Linq;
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
            Task<string> correo = ServidorCorreo.RecibirAsync();
            Navegador navegador = new Navegador(sitio).Abrir("Default.aspx").Abrir("Periodicidad.aspx");
            navegador.Enviar("__EVENTTARGET=cboFrecuencia", "cboFrecuencia=M");
            // El día 31 no existe en abril: el cálculo falla y lleva a la página de error.
            navegador.Enviar("__EVENTTARGET_FNC=calcularDatos", "txtDiaMes$txtNumero=31", "dpFechaInicio$TextBoxResultado=01/04/2027");

            Assert.EndsWith("/Error.aspx", navegador.Url);
            string detalle = Regex.Match(navegador.Html, "<span id=\"lblDescError\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;
            Assert.StartsWith("System.Web.HttpUnhandledException", detalle);
            Assert.Contains("System.Exception: Year, Month, and Day parameters describe an un-representable DateTime.", detalle);

            string mensaje = await correo.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Contains("Subject: Excepcion Lanzada en GRSalas", mensaje);
            Assert.Contains("To: soporte@localhost", mensaje);
            string cuerpo = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(mensaje.Split("\n\n", 2)[1].Split('\n').Select(l => l.Trim()))));
            Assert.Contains("<b>Identificador y Usuario --> </b> 1 - Ana García López", cuerpo);
            Assert.Contains("<b>EXCEPCION --> </b> System.Web.HttpUnhandledException", cuerpo);

            navegador.Abrir("Error.aspx");
            Assert.Contains("<span id=\"lblDescError\"></span>", navegador.Html);
        }
    }
}
