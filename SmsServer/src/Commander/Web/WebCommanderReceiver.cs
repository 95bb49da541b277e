/*
 * Forwards each received SMS to a configured web address as an HTTP GET that carries the message
 * ID. SmsReceived builds the address and retries, while SmsReceivedUrlRequest makes one timed
 * request and hands any failure back as an error event. Start and Stop only switch the status
 * value and log the change, and SmsReceived does not read that status.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

using LoggingLib;
using SmsServer.Communication;

namespace SmsServer.Commander.Web
{
    public class WebCommanderReceiver : ICommanderReceiver, ICommander, IDisposable
    {
        private String m_url;
        private int m_timeoutInSec;

        private ILogger m_logger;

        private CommanderStatusValues m_status;

        public WebCommanderReceiver(String url, int timeoutInSec, ILogger logger)
        {
            m_logger = logger;
            m_logger.Section = "WebCommanderReceiver";
            m_timeoutInSec = timeoutInSec;
            m_url = url;
            // A new instance starts Stopped, so its first Start logs the change.
            m_status = CommanderStatusValues.Stopped;
        }

        /// <summary>
        /// Returns null on success, otherwise the error event for the caller to log, so retries
        /// stay out of this method.
        /// </summary>
        private LogNormalErrorEvent SmsReceivedUrlRequest(ref EntitySms sms, String completeUrl,int tentativi)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(completeUrl);
 
                m_logger.LogEvents(new LogDebugEvent("HttpRequest all'indirizzo " + completeUrl, GetType()));

                req.Method = "GET";
                // Seconds become milliseconds, e.g. 30 gives 30000.
                req.Timeout = m_timeoutInSec * 1000;
                // The timing covers only GetResponse, which includes the wait up to the timeout
                // set above.
                DateTime tempoI = DateTime.Now;
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                DateTime tempoF = DateTime.Now;
                // The body is never read, so a response that arrives counts as success. An HTTP
                // error status makes GetResponse throw WebException instead.
                resp.Close();
                TimeSpan tempoHttp = tempoF.Subtract(tempoI);
                m_logger.LogEvents(new LogInformationEvent("Richiesta all'indirizzo " + completeUrl + 
                    " completata in " + tempoHttp));

                return null;
            }
            catch (WebException wex)
            {
                // This catches timeouts, unreachable hosts and HTTP error statuses, each reported
                // with its attempt number.
                return new LogNormalErrorEvent("L'url " + completeUrl + 
                    " non è raggiungibile. Tentativo: " + tentativi + ". sms.ID=" + sms.ID + ". Errore=" + wex.Message, wex);
            }
            catch (Exception ex)
            {
                return new LogNormalErrorEvent("Errore durante la ricezione.Url: " + completeUrl +
                         ". Tentativo: " + tentativi + ". sms.ID=" + sms.ID 
                         + ". Errore=" + ex.Message, ex);
            }
        }

        public void SmsReceived(ref EntitySms sms)
        {
            // Messages with ID 0 are logged and never sent to the URL.
            if (sms.ID != 0)
            {
                // Up to three GET attempts, with no delay between them.
                int tentativi = 3;
                 
                    // The address is built once for all attempts; for example, ID 42 appends
                    // ?id_messaggio=42 to m_url.
                    String completeUrl = m_url + "?id_messaggio=" + sms.ID; 
                    for (int i = 1; i <= tentativi; i++)
                    {

                        LogNormalErrorEvent errorEvent = SmsReceivedUrlRequest(ref sms, completeUrl, i);
                        // Moving i past tentativi ends the loop after the first success. For
                        // example, a success on attempt 2 means attempt 3 never runs.
                        if (errorEvent == null)
                            i = tentativi + 1;
                        else
                            m_logger.LogEvents(errorEvent);
                    }
            }
            else
            {
                m_logger.LogEvents(new LogInformationEvent("sms con ID 0 non elaborato"));
            }
        }

        #region ICommanderReceiver Membri di

        public byte Priority
        {
            // Fixed priority of 200, passed to the multiple commander receiver.
            get { return 200; }
        }

        public CommanderStatusValues Status
        {
            get { return m_status; }
        }

        public void Start()
        {
            // A repeated Start returns early, so the start message is logged only once per change.
            if (m_status == CommanderStatusValues.Started)
                return;

            m_status = CommanderStatusValues.Started;
            m_logger.LogEvents(new LogInformationEvent("WebCommander correttamente avviato."));
        }

        public void Stop()
        {
            // A repeated Stop returns early, so the stop message is logged only once per change.
            if (m_status == CommanderStatusValues.Stopped)
                return;

            m_status = CommanderStatusValues.Stopped;
            m_logger.LogEvents(new LogInformationEvent("WebCommander correttamente arrestato."));
        }

        #endregion

        /// <summary>
        /// Nothing is held between requests, because each response is closed right after it
        /// arrives.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
