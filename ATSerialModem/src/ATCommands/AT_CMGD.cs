using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Deletes the message stored at the given index
    /// </summary>
    public class AT_CMGD : AOutboundATCommand
    {
        private const string CMGD_COMMAND = "AT+CMGD={0}";
        private ushort m_Index;

        public AT_CMGD(ushort index)
        {
            m_Index = index;
        }

        public override string GetCommand()
        {
            // No delete flag is sent, so only that index is deleted; index 3 gives AT+CMGD=3.
            return String.Format(CMGD_COMMAND, m_Index);
        }// GetCommand()
    }// class AT_CMGD
}// namespace ATSerialModem.ATCommands
