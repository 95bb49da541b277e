using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Turns the echo of the commands sent on or off
    /// </summary>
    public class AT_ECHO : AOutboundATCommand
    {
        public enum ECHO_MODE
        {
            turns_echo_off = 0,
        }

        private const string ECHO_COMMAND = "ATE{0}";
        private ECHO_MODE m_Mode;

        public AT_ECHO(ECHO_MODE mode)
        {
            m_Mode = mode;
        }

        public override string GetCommand()
        {
            return String.Format(ECHO_COMMAND, (int)m_Mode);
        }// GetCommand()
    }// class AT_ECHO
}// namespace ATSerialModem.ATCommands
