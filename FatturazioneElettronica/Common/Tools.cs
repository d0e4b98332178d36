using System.Net;
using System.Net.Mail;

namespace PrileLix.FatturazioneElettronica.Common
{
    public static class Tools
    {
        /// <summary>
        /// Sends one plain-text mail; throws when the server refuses it or cannot be reached.
        /// Without a user name the server is used without authentication.
        /// </summary>
        public static void SendEmail(string from, string to, string subject, string body, string smtpServer, int port, bool ssl,
            string senderDomain, string userName, string password, int timeoutSeconds = 100)
        {
            using (var client = new SmtpClient(smtpServer, port))
            using (var message = new MailMessage(from, to, subject, body))
            {
                client.EnableSsl = ssl;
                client.Timeout = timeoutSeconds * 1000;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                if (!string.IsNullOrEmpty(userName))
                {
                    client.UseDefaultCredentials = false;
                    client.Credentials = string.IsNullOrEmpty(senderDomain)
                        ? new NetworkCredential(userName, password)
                        : new NetworkCredential(userName, password, senderDomain);
                }
                client.Send(message);
            }
        }
    }
}
