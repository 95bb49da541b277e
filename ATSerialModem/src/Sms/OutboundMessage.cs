using System;
using System.Collections.Generic;
using System.Text;

using ATSerialModem.ATCommands.ATCommandExceptions;

namespace ATSerialModem.Sms
{
    /// <summary>
    /// An SMS-SUBMIT in PDU mode (GSM 03.40), sent through the SIM's SMSC with a relative validity
    /// period. The text goes in the GSM 7-bit default alphabet with its extension table, or in UCS2
    /// when a character is in neither; a flash sms is message class 0.
    /// </summary>
    public class OutboundMessage
    {
        /// <summary>
        /// GSM 03.38 default alphabet, indexed by septet; 0x1B escapes to the extension table.
        /// </summary>
        internal const string GSM_ALPHABET = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?"
            + "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        /// <summary>
        /// Extension table: GSM_EXTENSION[i] is sent as the septets 0x1B, GSM_EXTENSION_CODES[i].
        /// </summary>
        internal const string GSM_EXTENSION = "\f^{}\\[~]|€";
        internal static readonly byte[] GSM_EXTENSION_CODES = { 0x0A, 0x14, 0x28, 0x29, 0x2F, 0x3C, 0x3D, 0x3E, 0x40, 0x65 };

        private const int MAX_SEPTETS = 160;
        private const int MAX_UCS2_OCTETS = 140;
        // validity period 0xAA: 4 days
        private const string VALIDITY_PERIOD = "AA";

        private string m_Number;
        private bool m_FlashSms;
        private bool m_Ucs2;
        private byte[] m_UserData;
        private int m_UserDataLength;

        public bool FlashSms
        {
            get { return m_FlashSms; }
            set { m_FlashSms = value; }
        }

        /// <summary>
        /// The whole PDU in hex, from the SMSC octet "00" (the SIM's SMSC) on.
        /// </summary>
        public string Pdu
        {
            get
            {
                string digits = m_Number.TrimStart('+');
                // SMSC of the SIM, first octet SMS-SUBMIT with relative validity period, message reference 00
                StringBuilder pdu = new StringBuilder("001100");
                pdu.AppendFormat("{0:X2}{1}", digits.Length, m_Number.StartsWith("+") ? "91" : "81");
                if (digits.Length % 2 != 0)
                    digits += "F";
                for (int i = 0; i < digits.Length; i += 2)
                    pdu.Append(digits[i + 1]).Append(digits[i]);
                pdu.AppendFormat("00{0:X2}{1}{2:X2}", (m_Ucs2 ? 0x08 : 0x00) | (m_FlashSms ? 0x10 : 0x00), VALIDITY_PERIOD, m_UserDataLength);
                foreach (byte b in m_UserData)
                    pdu.Append(b.ToString("X2"));
                return pdu.ToString();
            }
        }

        /// <summary>
        /// The TPDU length in octets for AT+CMGS=&lt;n&gt;: the SMSC octet is not counted.
        /// </summary>
        public int Length
        {
            get { return Pdu.Length / 2 - 1; }
        }

        public OutboundMessage(string number, string text)
        {
            m_Number = number;
            List<byte> septets = new List<byte>();
            foreach (char c in text)
            {
                int extension = GSM_EXTENSION.IndexOf(c);
                if (GSM_ALPHABET.IndexOf(c) >= 0)
                    septets.Add((byte)GSM_ALPHABET.IndexOf(c));
                else if (extension >= 0)
                {
                    septets.Add(0x1B);
                    septets.Add(GSM_EXTENSION_CODES[extension]);
                }
                else
                {
                    m_Ucs2 = true;
                    break;
                }
            }

            if (m_Ucs2)
            {
                m_UserData = Encoding.BigEndianUnicode.GetBytes(text);
                m_UserDataLength = m_UserData.Length;
                if (m_UserDataLength > MAX_UCS2_OCTETS)
                    throw new ATCommandException(String.Format("Testo troppo lungo per un sms: {0} caratteri UCS2 (massimo {1})", text.Length, MAX_UCS2_OCTETS / 2));
            }
            else
            {
                if (septets.Count > MAX_SEPTETS)
                    throw new ATCommandException(String.Format("Testo troppo lungo per un sms: {0} caratteri GSM (massimo {1})", septets.Count, MAX_SEPTETS));
                m_UserDataLength = septets.Count;
                // packs the septets: septet i starts at bit 7*i, from the low bits of each octet
                m_UserData = new byte[(septets.Count * 7 + 7) / 8];
                for (int i = 0, bit = 0; i < septets.Count; i++, bit += 7)
                {
                    m_UserData[bit / 8] |= (byte)(septets[i] << (bit % 8));
                    if (bit % 8 > 1)
                        m_UserData[bit / 8 + 1] |= (byte)(septets[i] >> (8 - bit % 8));
                }
            }
        }
    }//class OutboundMessage
}//namespace ATSerialModem.Sms
