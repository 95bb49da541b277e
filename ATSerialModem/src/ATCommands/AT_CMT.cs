using ATSerialModem.Sms;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// An sms delivered directly, decoded from its PDU
    /// </summary>
    public class AT_CMT : IInboundATCommand
    {
        private InboundMessage m_Sms;

        public InboundMessage Sms
        {
            get { return m_Sms; }
        }

        public bool IsUnsolicited
        {
            get { return true; }
        }

        public AT_CMT(string pdu)
        {
            // A directly delivered sms is not stored, so it gets index 0 and an empty memory name.
            m_Sms = new InboundMessage(pdu, 0, "");
        }
    }// class AT_CMT
}// namespace ATSerialModem.ATCommands
