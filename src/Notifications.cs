using System;
using System.Net;
using System.Net.Mail;

namespace DBackup
{
    /// <summary>
    /// Nastavenia notifikácií
    /// </summary>
    public class Notifications
    {
        /// <summary>
        /// Kedy sa odosiela notifikačný email
        /// </summary>
        public NotificationsType NotificationsType { get; private set; }

        /// <summary>
        /// SMTP server
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// Port SMTP servera
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Použiť SSL
        /// </summary>
        public bool EnableSsl { get; private set; }

        /// <summary>
        /// Prihlasovacie meno na SMTP server
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Heslo na SMTP server
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Odosielateľ
        /// </summary>
        public string From { get; private set; }

        /// <summary>
        /// Príjemcovia oddelení čiarkou
        /// </summary>
        public string To { get; private set; }

        /// <summary>
        /// Vytvorí inštanciu triedy <see cref="Notifications"/>
        /// </summary>
        /// <param name="notificationsType">Kedy sa odosiela notifikačný email</param>
        /// <param name="server">SMTP server</param>
        /// <param name="port">Port SMTP servera</param>
        /// <param name="enableSsl">Použiť SSL</param>
        /// <param name="from">Odosielateľ</param>
        /// <param name="to">Príjemcovia oddelení čiarkou</param>
        public Notifications(NotificationsType notificationsType, string server, int port, bool enableSsl, string from, string to)
        {
            this.NotificationsType = notificationsType;
            this.Server = server;
            this.Port = port;
            this.EnableSsl = enableSsl;
            this.From = from;
            this.To = to;
        }

        /// <summary>
        /// Odošle notifikačný email
        /// </summary>
        /// <param name="body">Obsah emailu</param>
        /// <param name="hasErrors">Pri zálohovaní nastala chyba</param>
        public void Send(string body, bool hasErrors)
        {
            // The message and the client are both disposed after Send, including when Send throws.
            using (MailMessage message = new MailMessage())
            using (SmtpClient client = new SmtpClient(this.Server, this.Port) { EnableSsl = this.EnableSsl })
            {
                message.From = new MailAddress(this.From);
                // Add splits a comma-separated list, so "b@y,c@z" yields two recipients. An empty
                // or malformed address throws.
                message.To.Add(this.To);
                // The subject only shows whether any error occurred; the details go in the body.
                message.Subject = hasErrors ? "DBackup: Zálohovanie databáz s chybami" : "DBackup: Zálohovanie databáz prebehlo úspešne";
                message.Body = body;

                // Credentials are attached only when Username is non-empty. Otherwise the client
                // connects without authentication, and Password is ignored.
                if (!String.IsNullOrEmpty(this.Username))
                    client.Credentials = new NetworkCredential(this.Username, this.Password);

                client.Send(message);
            }
        }
    }
}
