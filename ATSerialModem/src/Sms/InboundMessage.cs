using System;
using System.Text;

using ATSerialModem.ATCommands.ATCommandExceptions;

namespace ATSerialModem.Sms
{
    /// <summary>
    /// A received sms: decoded from an SMS-DELIVER PDU (GSM 03.40) or built by the caller.
    /// </summary>
    public class InboundMessage
    {
        private const string SEMI_OCTET_DIGITS = "0123456789*#abc";

        private DateTime m_Date;
        private string m_Originator;
        private string m_Text;
        private int m_Index;
        private string m_Memory;

        public DateTime Date
        {
            get { return m_Date; }
        }

        /// <summary>
        /// With "+" for an international number; the text itself for an alphanumeric sender.
        /// </summary>
        public string Originator
        {
            get { return m_Originator; }
        }

        public string Text
        {
            get { return m_Text; }
        }

        public int Index
        {
            get { return m_Index; }
        }

        public string Memory
        {
            get { return m_Memory; }
        }

        public InboundMessage(DateTime date, string originator, string text, int index, string memory)
        {
            m_Date = date;
            m_Originator = originator;
            m_Text = text;
            m_Index = index;
            m_Memory = memory;
        }

        /// <summary>
        /// Decodes an SMS-DELIVER with its SMSC part. A user data header is skipped. Date is the
        /// service centre time stamp as written, in its own local time (its time zone is not applied).
        /// </summary>
        public InboundMessage(string pdu, int index, string memory)
        {
            m_Index = index;
            m_Memory = memory;
            try
            {
                // (Length + 1) / 2 octets: an odd length fails on its last pair
                byte[] b = new byte[(pdu.Length + 1) / 2];
                for (int i = 0; i < b.Length; i++)
                    b[i] = Convert.ToByte(pdu.Substring(2 * i, 2), 16);

                int p = b[0] + 1;
                bool userDataHeader = (b[p] & 0x40) != 0;
                int digits = b[p + 1];
                int type = b[p + 2];
                p += 3;
                if ((type & 0x70) == 0x50)
                    m_Originator = Septets(b, p, 0, digits * 4 / 7);
                else
                {
                    m_Originator = (type & 0x70) == 0x10 ? "+" : "";
                    for (int i = 0; i < digits; i++)
                        m_Originator += SEMI_OCTET_DIGITS[(b[p + i / 2] >> (i % 2 * 4)) & 0x0F];
                }
                p += (digits + 1) / 2;

                // PID is skipped
                int dcs = b[p + 1];
                p += 2;
                int[] t = new int[6];
                for (int i = 0; i < 6; i++)
                    t[i] = (b[p + i] & 0x0F) * 10 + (b[p + i] >> 4);
                m_Date = new DateTime(2000 + t[0], t[1], t[2], t[3], t[4], t[5]);
                // p + 6 is the time zone
                int userDataLength = b[p + 7];
                p += 8;

                // alphabet: 0 GSM 7-bit, 1 8-bit, 2 UCS2, 3 reserved (read as 7-bit)
                int alphabet = 0;
                if ((dcs & 0x80) == 0)
                    alphabet = (dcs >> 2) & 3;      // general data coding, also marked for automatic deletion
                else if ((dcs & 0xF0) == 0xF0)
                    alphabet = (dcs >> 2) & 1;      // data coding / message class
                else if ((dcs & 0xF0) == 0xE0)
                    alphabet = 2;                   // message waiting indication, UCS2

                int header = userDataHeader ? b[p] + 1 : 0;
                if (alphabet == 1 || alphabet == 2)
                    m_Text = (alphabet == 2 ? Encoding.BigEndianUnicode : Encoding.GetEncoding(28591)).GetString(b, p + header, userDataLength - header);
                else
                {
                    // the text starts at the first septet boundary after the header
                    int headerSeptets = (header * 8 + 6) / 7;
                    m_Text = Septets(b, p, headerSeptets * 7, userDataLength - headerSeptets);
                }
            }
            catch (Exception e)
            {
                throw new NotValidPDUException(pdu, e);
            }
        }

        /// <summary>
        /// Reads count packed septets from b[p], starting at the given bit, as GSM 7-bit text.
        /// </summary>
        private static string Septets(byte[] b, int p, int bit, int count)
        {
            StringBuilder text = new StringBuilder();
            bool escape = false;
            for (int i = 0; i < count; i++, bit += 7)
            {
                int septet = b[p + bit / 8] >> (bit % 8);
                if (bit % 8 > 1)
                    septet |= b[p + bit / 8 + 1] << (8 - bit % 8);
                septet &= 0x7F;
                if (escape)
                {
                    // an unknown escape shows the default alphabet's character
                    int extension = Array.IndexOf(OutboundMessage.GSM_EXTENSION_CODES, (byte)septet);
                    text.Append(extension >= 0 ? OutboundMessage.GSM_EXTENSION[extension] : OutboundMessage.GSM_ALPHABET[septet]);
                    escape = false;
                }
                else if (septet == 0x1B)
                    escape = true;
                else
                    text.Append(OutboundMessage.GSM_ALPHABET[septet]);
            }
            return text.ToString();
        }
    }//class InboundMessage
}//namespace ATSerialModem.Sms
