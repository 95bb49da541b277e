namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// An incoming call
    /// </summary>
    public class AT_RING : IInboundATCommand
    {
        public bool IsUnsolicited
        {
            get { return true; }
        }

        /// <summary>
        /// This matches the text RING_Generator recognises.
        /// </summary>
        public override string ToString()
        {
            return "RING";
        }
    }// class AT_RING
}// namespace ATSerialModem.ATCommands
