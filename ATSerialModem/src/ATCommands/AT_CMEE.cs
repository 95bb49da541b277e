using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Turns the numeric +CME ERROR result codes on or off
    /// </summary>
    public class AT_CMEE : AOutboundATCommand
    {
        /// <summary>
        /// Only 1 is defined. The member is sent as its number, so new members must carry +CMEE
        /// values.
        /// </summary>
        public enum ResultCodesStatus
        {
            Enabled = 1,
        }

        private const string CMEE_COMMAND = "AT+CMEE={0}";
        private ResultCodesStatus m_Status;

        public AT_CMEE(ResultCodesStatus status)
        {
            m_Status = status;
        }

        public override string GetCommand()
        {
            return String.Format(CMEE_COMMAND, (int)m_Status);
        }// GetCommand()
    }// class AT_CMEE
}// namespace ATSerialModem.ATCommands
