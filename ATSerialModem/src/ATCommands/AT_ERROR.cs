using System;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// The final result code ERROR, +CMS ERROR: n or +CME ERROR: n; ErrorCode is 0 for a plain
    /// ERROR.
    /// </summary>
    public class AT_ERROR : IInboundATCommand
    {
        private string m_Error;
        private int m_ErrorCode;

        public int ErrorCode
        {
            get { return m_ErrorCode; }
        }

        public bool IsUnsolicited
        {
            get { return false; }
        }

        public AT_ERROR(string error, int errorCode)
        {
            m_Error = error;
            m_ErrorCode = errorCode;
        }

        /// <summary>
        /// A +CMS ERROR shows its CmsErrorType name as well.
        /// </summary>
        public override string ToString()
        {
            if (m_Error == "+CMS ERROR")
                return String.Format("{0}: {1} ({2})", m_Error, m_ErrorCode, (CmsErrorType)m_ErrorCode);
            if (m_Error == "+CME ERROR")
                return String.Format("{0}: {1}", m_Error, m_ErrorCode);
            return m_Error;
        }
    }// class AT_ERROR
}// namespace ATSerialModem.ATCommands
