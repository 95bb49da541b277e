namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Reads the model of the modem; the modem answers with a bare line before OK.
    /// </summary>
    public class AT_CGMM : AOutboundATCommand
    {
        private const string CGMM_COMMAND = "AT+CGMM";
        private string m_ModemModel;

        public string ModemModel
        {
            get { return m_ModemModel; }
        }

        public AT_CGMM()
        {
        }

        public override string GetCommand()
        {
            return CGMM_COMMAND;
        }// GetCommand()

        public override RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            // The value line is kept; the OK that follows completes the command.
            if (atCommand is AT_TEXT)
            {
                m_ModemModel = ((AT_TEXT)atCommand).Text;
                return RESPONSE_TYPE.IGNORE;
            }
            return base.IsPossibleResponse(atCommand);
        }
    }// class AT_CGMM
}// namespace ATSerialModem.ATCommands
