// Stand-in for the maker's Ralsara library (exceptions, log and e-mail), which no registry serves.
// Only the members that the pages and the business components call. Built into src/Bin/Ralsara.dll.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;

namespace Ralsara.ExceptionManagement
{
    /// <summary>
    /// Error de negocio: su mensaje se muestra al usuario.
    /// </summary>
    public class BusinessException : Exception
    {
        public BusinessException(string message) : base(message) { }
    }
}

namespace Ralsara.LOG
{
    public enum LogType { Error, Warning, Information }

    /// <summary>
    /// Entrada del log: se registra (System.Diagnostics.Trace) al construirse.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(LogType type, string application, string source, string target, string user, string detail)
        {
            Trace.WriteLine(string.Format("[{0}] {1} {2:s} user={3} source={4} target={5}: {6}",
                type, application, DateTime.Now, user, source, target, detail));
        }
    }
}

namespace Ralsara.Email
{
    /// <summary>
    /// Correo HTML enviado por SMTP al servidor indicado (puerto de system.net/mailSettings).
    /// </summary>
    public class smtpMail
    {
        private readonly SmtpClient cliente;
        private readonly MailMessage mensaje = new MailMessage();

        public smtpMail(string user, string password, string server)
        {
            cliente = new SmtpClient(server);
            if (!string.IsNullOrEmpty(user))
                cliente.Credentials = new NetworkCredential(user, password);
        }

        public MailAddressCollection To { get { return mensaje.To; } }
        public MailAddress From { get { return mensaje.From; } set { mensaje.From = value; } }
        public string Subject { get { return mensaje.Subject; } set { mensaje.Subject = value; } }
        public string Body { get { return mensaje.Body; } set { mensaje.Body = value; } }

        public void SendMail()
        {
            mensaje.IsBodyHtml = true;
            cliente.Send(mensaje);
        }
    }
}
