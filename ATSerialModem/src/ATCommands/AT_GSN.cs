namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Reads the IMEI of the modem; the modem answers with a bare line before OK.
    /// </summary>
    public class AT_GSN : AOutboundATCommand
    {
        private const string GSN_COMMAND = "AT+CGSN";
        private ulong m_IMEI;

        public ulong IMEI
        {
            get { return m_IMEI; }
        }

        public AT_GSN()
        {
        }

        public override string GetCommand()
        {
            return GSN_COMMAND;
        }// GetCommand()

        public override RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            // The value line is kept; the OK that follows completes the command.
            if (atCommand is AT_TEXT && ulong.TryParse(((AT_TEXT)atCommand).Text, out m_IMEI))
                return RESPONSE_TYPE.IGNORE;
            return base.IsPossibleResponse(atCommand);
        }
    }// class AT_GSN
}// namespace ATSerialModem.ATCommands
