/*
 * Integration-test scaffolding for the site. Sitio builds the project, copies src without its .db
 * files into a temporary folder, starts start.sh on a free loopback port, polls until a page
 * answers, then seeds the database through sqlite3. Through ColeccionSitio, xUnit shares one Sitio
 * across the tests of the "Sitio" collection and disposes it at the end. Navegador drives pages
 * with one cookie session, rebuilding each form post from the last HTML it received.
 * ServidorCorreo takes one SMTP conversation on port 2525 and must already be listening when the
 * site sends mail.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace GRSalas.Tests
{
    /// <summary>
    /// Arranca el sitio como start.sh, en sus propios puertos y sobre una copia de src/ con una base
    /// de datos nueva (con dos salas, dos edificios y tres filas del log), y lo para al final.
    /// </summary>
    public class Sitio : IDisposable
    {
        public string Raiz { get; }
        public string Copia { get; }
        public int Puerto { get; }
        private readonly Process servidor;

        public Sitio()
        {
            Raiz = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(Raiz, "start.sh"))) Raiz = Path.GetDirectoryName(Raiz);
            Ejecutar("bash", "build.sh");
            Copia = Path.Combine(Path.GetTempPath(), "grsalas-" + Guid.NewGuid().ToString("N"));
            // Database files are skipped so the copy does not carry the data stored under src.
            foreach (string fichero in Directory.GetFiles(Path.Combine(Raiz, "src"), "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".db")))
            {
                string destino = Path.Combine(Copia, Path.GetRelativePath(Path.Combine(Raiz, "src"), fichero));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.Copy(fichero, destino);
            }
            // Binding to port 0 lets the OS choose a free port, and the listener is stopped so the
            // server can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            servidor = Iniciar("bash", "start.sh " + Puerto + " " + Copia);
            using (HttpClient cliente = new HttpClient())
            {
                // Polls once a second, with the delay in the loop's increment so it runs only
                // after a failed try, for up to five minutes.
                for (DateTime limite = DateTime.Now.AddMinutes(5); ; Task.Delay(1000).Wait())
                {
                    try
                    {
                        if (cliente.GetAsync(Url("SessionTimeOut.aspx")).Result.IsSuccessStatusCode) break;
                    }
                    catch (AggregateException) { }
                    Assert.True(DateTime.Now < limite, "El sitio no ha arrancado");
                }
            }
            // Seed data is loaded only after the site answers, into the copy's
            // App_Data/GRSalas.db.
            Sql(File.ReadAllText(Path.Combine(Raiz, "tests", "datos.sql")));
        }

        public string Url(string ruta) => "http://127.0.0.1:" + Puerto + "/" + ruta;

        /// <summary>
        /// The SQL goes to sqlite3 on standard input, with the database path as its only argument.
        /// </summary>
        public void Sql(string sql) => Ejecutar("sqlite3", Path.Combine(Copia, "App_Data", "GRSalas.db"), sql);

        /// <summary>
        /// Any nonzero exit, such as a failing build.sh or bad SQL, fails the test through the
        /// assertion.
        /// </summary>
        private void Ejecutar(string programa, string argumentos, string entrada = null)
        {
            Process p = Iniciar(programa, argumentos, entrada);
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>
        /// Both output streams are drained so a chatty child cannot block on a full pipe; stdout is
        /// discarded and stderr is echoed. Standard input is closed after the optional text, so a
        /// program that reads stdin sees end of input.
        /// </summary>
        private Process Iniciar(string programa, string argumentos, string entrada = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(programa, argumentos)
            {
                WorkingDirectory = Raiz, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            Process p = Process.Start(info);
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (entrada != null) p.StandardInput.Write(entrada);
            p.StandardInput.Close();
            return p;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, which covers anything that start.sh
            // launched, before the temporary copy is deleted.
            servidor.Kill(true);
            servidor.WaitForExit();
            Directory.Delete(Copia, true);
        }
    }

    /// <summary>
    /// Test classes marked [Collection("Sitio")] receive the same Sitio instance in their
    /// constructors.
    /// </summary>
    [CollectionDefinition("Sitio")]
    public class ColeccionSitio : ICollectionFixture<Sitio> { }

    /// <summary>
    /// Un navegador: una sesión de cookies, User-Agent, sigue las redirecciones y envía el formulario
    /// de la página actual con sus campos ocultos, de texto, casillas marcadas y opciones elegidas.
    /// </summary>
    public class Navegador
    {
        private readonly Sitio sitio;
        /// <summary>
        /// The cookie container keeps the session between requests. Redirects are followed by the
        /// handler, so each response is the final page.
        /// </summary>
        private readonly HttpClient cliente = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        public string Url { get; private set; }
        public string Html { get; private set; }
        public HttpResponseMessage Respuesta { get; private set; }

        public Navegador(Sitio sitio)
        {
            this.sitio = sitio;
            cliente.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) Pruebas");
        }

        public Navegador Abrir(string ruta) => Leer(cliente.GetAsync(sitio.Url(ruta)).Result);

        /// <summary>Envía el formulario; un valor null quita el campo (desmarca la casilla).</summary>
        public Navegador Enviar(params string[] cambios)
        {
            Dictionary<string, string> campos = new Dictionary<string, string>();
            // Skips inputs without a name, submit buttons, and checkboxes or radios without
            // checked=. A checked checkbox with no value posts "on".
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
            {
                string tipo = Atributo(m.Value, "type"), nombre = Atributo(m.Value, "name");
                if (nombre == null || tipo == "submit" || ((tipo == "checkbox" || tipo == "radio") && !m.Value.Contains("checked=")))
                    continue;
                campos[nombre] = Atributo(m.Value, "value") ?? (tipo == "checkbox" ? "on" : "");
            }
            // Matches only selects whose first attribute is name. The option with
            // selected="selected" wins, otherwise the first option's value is used.
            foreach (Match m in Regex.Matches(Html, "<select name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
            {
                Match elegida = Regex.Match(m.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                campos[m.Groups[1].Value] = elegida.Success ? elegida.Groups[1].Value : Regex.Match(m.Value, "<option value=\"([^\"]*)\"").Groups[1].Value;
            }
            foreach (string cambio in cambios)
            {
                // Splitting into at most two parts keeps any '=' inside the value. "a=1" sets a to
                // 1, while a bare "a" removes the field.
                string[] partes = cambio.Split('=', 2);
                if (partes.Length == 1) campos.Remove(partes[0]); else campos[partes[0]] = partes[1];
            }
            // The form is posted back to the current page's address, whatever its action attribute
            // says.
            return Leer(cliente.PostAsync(Url, new FormUrlEncodedContent(campos)).Result);
        }

        /// <summary>Valor de la caja de texto cuyo id es id.</summary>
        public string Valor(string id) => Atributo(Regex.Match(Html, "<input[^>]*id=\"" + id + "\"[^>]*>").Value, "value") ?? "";

        private Navegador Leer(HttpResponseMessage respuesta)
        {
            Respuesta = respuesta;
            // After redirects, RequestMessage is the last request sent, so Url holds the address
            // of the page actually shown.
            Url = respuesta.RequestMessage.RequestUri.ToString();
            Html = respuesta.Content.ReadAsStringAsync().Result;
            return this;
        }

        private static string Atributo(string etiqueta, string nombre)
        {
            // The attribute must follow whitespace and be double-quoted. The value is
            // HTML-decoded, and null means the attribute was absent.
            Match m = Regex.Match(etiqueta, "\\s" + nombre + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }

    /// <summary>
    /// Servidor SMTP mínimo en 127.0.0.1:2525 (el puerto de web.config): recibe un correo.
    /// </summary>
    public static class ServidorCorreo
    {
        /// <summary>
        /// Answers 220 on connect, 354 to DATA and 250 to everything else. It returns the lines
        /// between DATA and the lone ".", headers included, once QUIT arrives or the connection
        /// closes.
        /// </summary>
        public static async Task<string> RecibirAsync()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 2525);
            escucha.Start();
            try
            {
                using TcpClient conexion = await escucha.AcceptTcpClientAsync();
                using NetworkStream flujo = conexion.GetStream();
                StreamReader lector = new StreamReader(flujo);
                StreamWriter escritor = new StreamWriter(flujo) { AutoFlush = true, NewLine = "\r\n" };
                StringBuilder correo = new StringBuilder();
                bool enDatos = false;
                await escritor.WriteLineAsync("220 localhost");
                for (string linea; (linea = await lector.ReadLineAsync()) != null;)
                {
                    if (enDatos)
                    {
                        if (linea == ".") { enDatos = false; await escritor.WriteLineAsync("250 OK"); }
                        else correo.AppendLine(linea);
                    }
                    else if (linea.StartsWith("DATA")) { enDatos = true; await escritor.WriteLineAsync("354 OK"); }
                    else if (linea.StartsWith("QUIT")) { await escritor.WriteLineAsync("221 OK"); break; }
                    else await escritor.WriteLineAsync("250 OK");
                }
                return correo.ToString();
            }
            finally
            {
                // Stopping in finally frees port 2525 even after a failure, so a later call can
                // listen again.
                escucha.Stop();
            }
        }
    }
}
