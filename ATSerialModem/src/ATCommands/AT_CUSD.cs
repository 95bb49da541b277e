/*
 * Holds the mode, message and encoding of a USSD reply as parsed, with no further decoding of the
 * message.
 */
using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// An unstructured supplementary service data (USSD) reply
    /// </summary>
    public class AT_CUSD : IInboundATCommand
    {
        private int m_Mode;
        private string m_Message;
        private int m_Encoding;

        public int Mode
        {
            get { return m_Mode; }
        }

        public string Message
        {
            get { return m_Message; }
        }

        public int Encoding
        {
            get { return m_Encoding; }
        }

        public bool IsUnsolicited
        {
            get { return true; }
        }

        /// <summary>
        /// Values are stored as given; a missing message arrives from CUSD_Generator as an empty
        /// string, with encoding 0.
        /// </summary>
        public AT_CUSD(int mode, string message, int encoding)
        {
            m_Mode = mode;
            m_Message = message;
            m_Encoding = encoding;
        }

        /// <summary>
        /// All three fields are always printed, so a mode-only reply +CUSD: 2 shows as +CUSD:
        /// 2,"",0.
        /// </summary>
        public override string ToString()
        {
            return String.Format("+CUSD: {0},\"{1}\",{2}", m_Mode, m_Message, m_Encoding);
        }
    }// class AT_CUSD
}// namespace ATSerialModem.ATCommands
