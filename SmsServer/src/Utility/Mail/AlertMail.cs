/*
 * Sends a plain-text alert email with a fixed sender, recipient and subject through an SMTP client
 * whose host and credentials are set in the constructor. Send reports success as a boolean instead
 * of throwing, so callers must check the result to know whether the mail left.
 */
using System;
using System.Net.Mail;

namespace SmsServer.Utility.Mail
{
    class AlertMail
    {
        string from;
        string to;
        string subject;
        SmtpClient client;

        public AlertMail()
        {
            from = "alert@alerts.example";
            to = "operator@office.example";
            subject = "Error";

            client = new SmtpClient();

            client.Host = "alerts.example";
            client.Credentials = new System.Net.NetworkCredential("SMTP_USER", "SMTP_PASSWORD");
        }

        /// <summary>
        /// Any exception from the SMTP send, including a connection or authentication failure, is
        /// swallowed and returned as false.
        /// </summary>
        public bool Send( string body )
        {
            try
            {
                client.Send( from, to, subject, body );
                return true;
            }
            catch ( Exception )
            {
                return false;
            }
        }
    }
}
