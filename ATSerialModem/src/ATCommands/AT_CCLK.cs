using System;
using System.Globalization;

namespace ATSerialModem.ATCommands
{
    /// <summary>
    /// Sets the clock of the modem: "yy/MM/dd,hh:mm:ss±zz", zz being the time zone in quarters of
    /// an hour.
    /// </summary>
    public class AT_CCLK : AOutboundATCommand
    {
        private const string CCLK_COMMAND = "AT+CCLK=\"{0}{1:+00;-00}\"";
        private const string CCLK_DATE_FORMAT = "yy'/'MM'/'dd','HH':'mm':'ss";
        private DateTime m_Date;

        public AT_CCLK(DateTime date)
        {
            m_Date = date;
        }

        public override string GetCommand()
        {
            return String.Format(CCLK_COMMAND, m_Date.ToString(CCLK_DATE_FORMAT, CultureInfo.InvariantCulture),
                (int)(TimeZoneInfo.Local.GetUtcOffset(m_Date).TotalMinutes / 15));
        }// GetCommand()
    }// class AT_CCLK
}// namespace ATSerialModem.ATCommands
