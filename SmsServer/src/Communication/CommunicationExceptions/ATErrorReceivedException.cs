/*
 * Wraps an error reply from the modem as a CommunicationException. It keeps both the outbound AT
 * command that was sent and the inbound reply that reported the error, and builds its message from
 * the ToString text of both.
 */
using System;
using ATSerialModem.ATCommands;

namespace SmsServer.Communication.CommunicationExceptions
{
    /// <summary>
    /// Exception that occures when an error response is given by modem.
    /// </summary>
    [Serializable]
    public class ATErrorReceivedException : CommunicationException
    {
        private AOutboundATCommand m_CommandSent;

        private IInboundATCommand m_ErrorReceived;

        public AOutboundATCommand CommandSent
        {
            get { return m_CommandSent; }
            private set { m_CommandSent = value; }
        }

        public IInboundATCommand ErrorReceived
        {
            get { return m_ErrorReceived; }
            private set { m_ErrorReceived = value; }
        }

        /// <summary>
        /// Both arguments are dereferenced while the base message is built, so a null for either
        /// throws before the fields are set.
        /// </summary>
        public ATErrorReceivedException(AOutboundATCommand requestAtCommand, IInboundATCommand errorAtCommand)
            : base("Il modem ha restituito il seguente errore: " + errorAtCommand.ToString() + "" +
                         "\ndurante la richiesta: " + requestAtCommand.ToString())
        {
            this.m_CommandSent = requestAtCommand;

            this.m_ErrorReceived = errorAtCommand;
        }
    }
}
