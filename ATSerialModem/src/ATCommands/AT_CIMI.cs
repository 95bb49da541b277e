namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Reads the IMSI of the SIM; the modem answers with a bare line before OK.
    /// </summary>
    public class AT_CIMI : AOutboundATCommand
    {
        private const string CIMI_COMMAND = "AT+CIMI";
        private string m_IMSI;

        public string IMSI
        {
            get { return m_IMSI; }
        }

        public AT_CIMI()
        {
        }

        public override string GetCommand()
        {
            return CIMI_COMMAND;
        }// GetCommand()

        public override RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            // The value line is kept; the OK that follows completes the command.
            if (atCommand is AT_TEXT)
            {
                m_IMSI = ((AT_TEXT)atCommand).Text;
                return RESPONSE_TYPE.IGNORE;
            }
            return base.IsPossibleResponse(atCommand);
        }
    }// class AT_CIMI
}// namespace ATSerialModem.ATCommands
