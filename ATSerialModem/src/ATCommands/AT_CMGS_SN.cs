using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// First part of AT+CMGS: the TPDU length; the "> " prompt completes it.
    /// </summary>
    public class AT_CMGS_SN : AOutboundATCommand
    {
        /// <summary>
        /// The length counts TPDU octets, without the SMSC part.
        /// </summary>
        private const string CMGS_COMMAND = "AT+CMGS={0}";
        private int m_Length;

        public AT_CMGS_SN(int length)
        {
            m_Length = length;
        }

        public override string GetCommand()
        {
            return String.Format(CMGS_COMMAND, m_Length);
        }// GetCommand()

        /// <summary>
        /// The "&gt; " prompt counts as success so the PDU can follow. Other replies fall to the
        /// base rules.
        /// </summary>
        public override RESPONSE_TYPE IsPossibleResponse(IInboundATCommand atCommand)
        {
            if (atCommand is AT_PROMPT) return RESPONSE_TYPE.OK;
            return base.IsPossibleResponse(atCommand);
        }
    }// class AT_CMGS_SN
}// namespace ATSerialModem.ATCommands
