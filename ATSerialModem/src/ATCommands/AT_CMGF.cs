using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Selects PDU or text mode for the sms commands
    /// </summary>
    public class AT_CMGF : AOutboundATCommand
    {
        private const string CMGF_COMMAND = "AT+CMGF={0}";
        private MESSAGE_FORMAT m_Format;

        public AT_CMGF(MESSAGE_FORMAT format)
        {
            m_Format = format;
        }

        public override string GetCommand()
        {
            return String.Format(CMGF_COMMAND, (int)m_Format);
        }// GetCommand()
    }// class AT_CMGF
}// namespace ATSerialModem.ATCommands
