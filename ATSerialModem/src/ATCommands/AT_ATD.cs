using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Dials a number or a USSD code as a voice call (the ";" at the end)
    /// </summary>
    public class AT_ATD : AOutboundATCommand
    {
        private const string ATD_COMMAND = "ATD{0};";
        private string m_Number;

        public AT_ATD(string number)
        {
            m_Number = number;
        }

        public override string GetCommand()
        {
            return String.Format(ATD_COMMAND, m_Number);
        }// GetCommand()
    }// class AT_ATD
}// namespace ATSerialModem.ATCommands
