namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// A command sent to the modem. Values of its reply are stored in the instance itself by
    /// IsPossibleResponse, so the caller reads them from the command it sent.
    /// </summary>
    public abstract class AOutboundATCommand
    {
        private const int MESSAGE_TIMEOUT = 10000;

        public abstract string GetCommand();

        /// <summary>
        /// Whether the sender waits for the final result code.
        /// </summary>
        public virtual bool HasResponse() { return true; }

        /// <summary>
        /// The final result code (OK or an error) completes the command; any other reply is
        /// not for it.
        /// </summary>
        public virtual RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            if (atCommand is AT_OK || atCommand is AT_ERROR) return RESPONSE_TYPE.OK;
            return RESPONSE_TYPE.ERROR;
        }

        /// <summary>
        /// Milliseconds to wait for the reply.
        /// </summary>
        public virtual int MessageTimeout { get { return MESSAGE_TIMEOUT; } }

        public override string ToString()
        {
            return GetCommand();
        }
    }
}
