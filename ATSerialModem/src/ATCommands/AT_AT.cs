namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Checks that the modem answers
    /// </summary>
    public class AT_AT : AOutboundATCommand
    {
        private const string AT_COMMAND = "AT";

        public AT_AT()
        {
        }

        /// <summary>
        /// There are no parameters, so the same text is sent every time.
        /// </summary>
        public override string GetCommand()
        {
            return AT_COMMAND;
        }// GetCommand()
    }// class AT_AT
}// namespace ATSerialModem.ATCommands
