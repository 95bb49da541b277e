using ATSerialModem.Sms;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Sends an sms in PDU mode as two commands: AT+CMGS=&lt;length&gt;, answered by the "> "
    /// prompt, then the PDU ended by Ctrl-Z, answered by +CMGS: &lt;message reference&gt;.
    /// </summary>
    public class AT_CMGS
    {
        private OutboundMessage m_Message;

        public AT_CMGS(OutboundMessage message)
        {
            m_Message = message;
        }

        public AT_CMGS_SN GetAT_CMGS_SN()
        {
            return new AT_CMGS_SN(m_Message.Length);
        }

        public AT_CMGS_SM GetAT_CMGS_SM()
        {
            return new AT_CMGS_SM(m_Message.Pdu);
        }
    }// class AT_CMGS
}// namespace ATSerialModem.ATCommands
