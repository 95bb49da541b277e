namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// downs the phone line without answering
    /// (ITU T standart)
    /// </summary>
    public class AT_ATH : AOutboundATCommand
    {
        private const string ATH_COMMAND = "ATH";

        public AT_ATH()
        {
        }

        public override string GetCommand()
        {
            return ATH_COMMAND;
        }// GetCommand()
    }// class AT_ATH
}// namespace ATSerialModem.ATCommands
