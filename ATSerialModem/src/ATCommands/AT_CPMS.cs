namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Selects the SIM as the memory to read, write and store the sms in
    /// </summary>
    public class AT_CPMS : AOutboundATCommand
    {
        private const string CPMS_COMMAND = "AT+CPMS=\"SM\",\"SM\",\"SM\"";

        public AT_CPMS()
        {
        }

        public override string GetCommand()
        {
            return CPMS_COMMAND;
        }// GetCommand()
    }// class AT_CPMS
}// namespace ATSerialModem.ATCommands
