namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Second part of AT+CMGS: the PDU ended by Ctrl-Z. The received form is the reply
    /// +CMGS: &lt;mr&gt;, whose message reference the sent command keeps.
    /// </summary>
    public class AT_CMGS_SM : AOutboundATCommand, IInboundATCommand
    {
        private const string CTRL_Z = "\x1A";
        private const int CMGS_TIMEOUT = 60000;
        private string m_Pdu;
        private int m_MessageReference;

        public int MessageReference
        {
            get { return m_MessageReference; }
        }

        public bool IsUnsolicited
        {
            get { return false; }
        }

        public override int MessageTimeout { get { return CMGS_TIMEOUT; } }

        public AT_CMGS_SM(string pdu)
        {
            m_Pdu = pdu;
        }

        public AT_CMGS_SM(int messageReference)
        {
            m_MessageReference = messageReference;
        }

        public override string GetCommand()
        {
            return m_Pdu + CTRL_Z;
        }// GetCommand()

        public override RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            // The reference is kept; the OK that follows completes the command.
            if (atCommand is AT_CMGS_SM)
            {
                m_MessageReference = ((AT_CMGS_SM)atCommand).MessageReference;
                return RESPONSE_TYPE.IGNORE;
            }
            return base.IsPossibleResponse(atCommand);
        }
    }// class AT_CMGS_SM
}// namespace ATSerialModem.ATCommands
