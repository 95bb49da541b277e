/*
 * Exception for a send attempt while sending is disabled; it carries a fixed Italian message and
 * no inner exception.
 */
using System;

namespace SmsServer.Communication.CommunicationExceptions
{
    #region SendingNotEnabledException
    [Serializable()]
    public class SendingNotEnabledException : CommunicationException
    {
        public SendingNotEnabledException()
            : base("Invio non abilitato")
        { }
    }
    #endregion

}
