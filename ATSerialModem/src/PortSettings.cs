/*
 * Holds the serial line configuration for a COM port: port number, baud rate, parity, data bits,
 * stop bits, and buffer, timeout, flow-control and DTR options. Only the port number is kept from
 * the port name, and the PortName setter checks it against a COM pattern. The constructor must
 * build that regex before it assigns PortName, then applies fixed defaults. The six-argument
 * constructor chains to the five-argument one and then replaces the default handshake.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;

namespace ATSerialModem
{
    /// <summary>
    /// All settings for COM port used by the API
    /// </summary>
    public class PortSettings
    {
        const String PORT_NAME = "COM";
        /// <summary>
        /// Up to three digits follow COM and must end at a word boundary. The match can occur
        /// anywhere in the string and ignores case.
        /// </summary>
        const String PORT_REGEX_PATTERN = @"COM(?<port>\d{1,3})\b";
        /// <summary>
        /// 30 seconds, expressed in milliseconds.
        /// </summary>
        const int TIMEOUT = 30 * 1000;
        /// <summary>
        /// 16 × 1024 = 16384 bytes, used for both the read and write buffers.
        /// </summary>
        const int BUFFER_SIZE = 16 * 1024;

        /// <summary>
        /// Each member's value equals its bit rate, so casting to int gives the bps figure
        /// directly.
        /// </summary>
        public enum BaundRateValues
        {
            _300bps = 300,
            _1200bps = 1200,
            _2400bps = 2400,
            _4800bps = 4800,
            _9600bps = 9600,
            _19200bps = 19200,
            _38400bps = 38400,
            _57600bps = 57600,
            _115200bps = 115200,
            _230400bps = 230400
        }

        //Available 4 to 8 databits. Value representsthe # of bits used
        public enum DataBitsValue
        {
            _4bit = 4,
            _5bit = 5,
            _6bit = 6,
            _7bit = 7,
            _8bit = 8
        }

        [Serializable]
        public class InvalidPortNameException : Exception
        {
            public InvalidPortNameException() : base("Invalid portName property set. See documentation") { }
        }

        /// <summary>
        /// Only the number is stored, and the getter prepends "COM", so "com7" reads back as
        /// "COM7".
        /// </summary>
        byte m_portName;
        BaundRateValues m_baundRate;
        Parity m_parity;
        DataBitsValue m_dataBits;
        StopBits m_stopBits;
        bool m_dtrEnable;
        bool m_discardNull;
        int m_readBufferSize;
        int m_writeBufferSize;
        int m_readTimeout;
        int m_writeTimeout;
        Handshake m_handshake;
        int m_receivedBytesThreshold;

        Regex m_comPortRegex;

        public String PortName
        {
            get { return PORT_NAME + m_portName.ToString(); }
            set
            {
                try
                {
                    Match match = m_comPortRegex.Match(value);

                    // "COM300" matches the pattern, but byte.Parse overflows above 255 and the
                    // failure is reported as InvalidPortNameException. "COM1234" never matches,
                    // because a fourth digit leaves no word boundary.
                    if (match.Success)
                        m_portName = byte.Parse(match.Groups["port"].ToString());
                    else
                        throw new InvalidPortNameException();
                }
                catch (InvalidPortNameException e)
                {
                    // This exception is rethrown unchanged, so the general catch below does not
                    // wrap it a second time.
                    throw e;
                }
                catch (Exception)
                {
                    // Any other failure, such as a null value or a byte overflow, is reported as
                    // InvalidPortNameException.
                    throw new InvalidPortNameException();
                }
            }
        }

        public BaundRateValues BaundRate
        { get { return m_baundRate; } set { m_baundRate = value; } }

        public Parity Parity
        { get { return m_parity; } set { m_parity = value; } }

        public DataBitsValue DataBits
        { get { return m_dataBits; } set { m_dataBits = value; } }

        public StopBits StopBits
        { get { return m_stopBits; } set { m_stopBits = value; } }

        public bool DtrEnable
        { get { return m_dtrEnable; } set { m_dtrEnable = value; } }

        public bool DiscardNull
        { get { return m_discardNull; } set { m_discardNull = value; } }

        /// <summary>
        /// These setters store values as given, with no range checks.
        /// </summary>
        public int ReadBufferSize
        { get { return m_readBufferSize; } set { m_readBufferSize = value; } }

        public int WriteBufferSize
        { get { return m_writeBufferSize; } set { m_writeBufferSize = value; } }

        public int ReadTimeout
        { get { return m_readTimeout; } set { m_readTimeout = value; } }

        public int WriteTimeout
        { get { return m_writeTimeout; } set { m_writeTimeout = value; } }

        /// <summary>
        /// Method of flow control.
        /// XOnXOff - software control
        /// RequestToSend - implement external hardware control. 
        /// Used under Com port specs
        /// </summary>
        public Handshake Handshake
        { get { return m_handshake; } set { m_handshake = value; } }

        public int ReceivedBytesThreshold
        { get { return m_receivedBytesThreshold; } set { m_receivedBytesThreshold = value; } }

        public PortSettings
            (
            String portName, 
            BaundRateValues baundRate, 
            Parity parity, 
            DataBitsValue dataBits, 
            StopBits stopBits
            )
        {
            // This must come before the PortName assignment, because the setter uses the regex.
            // Without it, every name would fail and be reported as invalid.
            m_comPortRegex = new Regex(PORT_REGEX_PATTERN, RegexOptions.IgnoreCase);
            
            PortName = portName;
            BaundRate = baundRate;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;

            //Defaults
            DtrEnable = true;
            DiscardNull = true;
            ReadBufferSize = BUFFER_SIZE;
            WriteBufferSize = BUFFER_SIZE;
            ReadTimeout = TIMEOUT;
            WriteTimeout = TIMEOUT;
            // The six-argument constructor overwrites this default.
            Handshake = Handshake.XOnXOff;
            ReceivedBytesThreshold = 1;
        }

        public PortSettings
            (
            String portName,
            BaundRateValues baundRate,
            Parity parity,
            DataBitsValue dataBits,
            StopBits stopBits,
            Handshake handshakeMode
            )
        : this
            (
            portName,
            baundRate,
            parity,
            dataBits,
            stopBits
            )
        {
            // This runs after the chained constructor's body, so it replaces the XOnXOff default.
            Handshake = handshakeMode;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Only the port and the framing settings appear here. Buffers, timeouts, handshake and
            // DTR are left out, and the port prints as COM followed by the stored number.
            return sb.AppendFormat("Com connection settings:\n"
                + "Port: {0}{1}\n"
                + "Baund Rate: {2}\n"
                + "Parity: {3}\n"
                + "Data Bits: {4}\n"
                + "Stop Bits: {5}", PORT_NAME, m_portName, m_baundRate, m_parity,
                m_dataBits, m_stopBits).ToString();
        }
    }
}
