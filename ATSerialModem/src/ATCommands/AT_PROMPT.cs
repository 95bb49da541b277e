namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// The "> " prompt asking for the PDU after AT+CMGS=&lt;length&gt;
    /// </summary>
    public class AT_PROMPT : IInboundATCommand
    {
        public bool IsUnsolicited
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "> ";
        }
    }// class AT_PROMPT
}// namespace ATSerialModem.ATCommands
