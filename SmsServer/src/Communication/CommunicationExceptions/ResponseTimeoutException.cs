/*
 * Exception type for a request the modem got no reply to; its message, in Italian like the others,
 * ends with the outbound AT command's string form.
 */
using System;
using ATSerialModem.ATCommands;

namespace SmsServer.Communication.CommunicationExceptions
{
    /// <summary>
    /// Eccezione: scadenza del timeout di risposta
    /// </summary>
    [Serializable]
    public class ResponseTimeoutException : CommunicationException
    {
        public ResponseTimeoutException(AOutboundATCommand atCommand) 
            : base("Il modem non ha ricevuto nessuna risposta durante la richiesta: " + atCommand) { }
    }
}
