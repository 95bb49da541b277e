namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// A bare reply line (IMSI, IMEI, model...): only the pending command knows what it is.
    /// </summary>
    public class AT_TEXT : IInboundATCommand
    {
        private string m_Text;

        public string Text
        {
            get { return m_Text; }
        }

        public bool IsUnsolicited
        {
            get { return false; }
        }

        public AT_TEXT(string text)
        {
            m_Text = text;
        }

        public override string ToString()
        {
            return m_Text;
        }
    }// class AT_TEXT
}// namespace ATSerialModem.ATCommands
