namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// The final result code OK
    /// </summary>
    public class AT_OK : IInboundATCommand
    {
        public bool IsUnsolicited
        {
            get { return false; }
        }

        public override string ToString()
        {
            return "OK";
        }
    }// class AT_OK
}// namespace ATSerialModem.ATCommands
