using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

using LoggingLib;
using ATSerialModem.ATCommands;
using ATSerialModem.ATCommands.ATGenerators;
using ATSerialModem.ATSerialModemExceptions;



namespace ATSerialModem
{
    /// <summary>
    /// Handler given the batch of lines read in one receive.
    /// </summary>
    public delegate void DataReceivedDelegate(List<string> lines);
    public delegate void LineReceivedDelegate(string line);

    /// <summary>
    /// A GSM modem on a serial port: sends AT commands and reads, on its own thread, the lines the
    /// modem writes, each offered to the generators that turn it into an inbound command.
    /// </summary>
    public class SerialModem : IDisposable
    {
        private const string PROMPT = "> ";
        private const int READ_SLEEP = 20;

        private PortSettings m_settings;
        private LoggingLib.ILogger m_logger;
        private SerialPort m_port;
        private Thread m_readThread;
        private volatile SerialModemConnectionSatus m_status;
        private List<AATCommandGenerator> m_generators;

        public event ATCommandReceivedDelegate ATCommandReceived;

        public SerialModem(PortSettings settings, LoggingLib.ILogger logger)
        {
            m_settings = settings;
            m_logger = logger;
            m_status = SerialModemConnectionSatus.Disconnected;
            // OK_Generator matches any line containing OK, so the order by Priority puts it after
            // the specific generators; the bare line generator comes last.
            m_generators = new AATCommandGenerator[]
            {
                new OK_Generator(), new ERROR_Generator(), new CREG_Generator(), new CLIP_Generator(),
                new RING_Generator(), new CMT_Generator(), new CMTI_Generator(), new CMGL_Generator(),
                new CUSD_Generator(), new COPS_Generator(), new PROMPT_Generator(), new CMGS_Generator(),
                new TEXT_Generator()
            }.OrderBy(g => g.Priority).ToList();
            foreach (AATCommandGenerator generator in m_generators)
                generator.ATCommandReceived += generator_ATCommandReceived;
        }

        /// <summary>
        /// DiscardNull and ReceivedBytesThreshold are not set: Mono does not implement them.
        /// </summary>
        public void Connect()
        {
            m_port = new SerialPort(m_settings.PortName, (int)m_settings.BaundRate, m_settings.Parity, (int)m_settings.DataBits, m_settings.StopBits);
            m_port.DtrEnable = m_settings.DtrEnable;
            m_port.ReadBufferSize = m_settings.ReadBufferSize;
            m_port.WriteBufferSize = m_settings.WriteBufferSize;
            m_port.ReadTimeout = m_settings.ReadTimeout;
            m_port.WriteTimeout = m_settings.WriteTimeout;
            m_port.Handshake = m_settings.Handshake;
            m_port.Open();
            m_status = SerialModemConnectionSatus.Connected;
            // DataReceived never fires on Mono, so the port is read on a thread of its own.
            m_readThread = new Thread(ReadLines);
            m_readThread.IsBackground = true;
            m_readThread.Name = "SerialModem " + m_settings.PortName;
            m_readThread.Start();
        }

        public void Disconnect()
        {
            m_status = SerialModemConnectionSatus.Disconnected;
            if (m_readThread != null && m_readThread != Thread.CurrentThread)
                m_readThread.Join();
            m_port.Close();
        }

        public bool IsConnected()
        {
            return m_status == SerialModemConnectionSatus.Connected;
        }

        public void Send(AOutboundATCommand atCommand)
        {
            try
            {
                m_port.Write(atCommand.GetCommand() + "\r");
            }
            catch (Exception e)
            {
                throw new CannotWriteDataException(m_settings, e);
            }
        }

        public void Dispose()
        {
            if (m_port != null)
            {
                Disconnect();
                m_port.Dispose();
            }
        }

        /// <summary>
        /// Reads only what is there, so the loop sees a Disconnect within READ_SLEEP ms. A read
        /// failure drops the connection.
        /// </summary>
        private void ReadLines()
        {
            StringBuilder line = new StringBuilder();
            while (m_status == SerialModemConnectionSatus.Connected)
            {
                string data;
                try
                {
                    if (m_port.BytesToRead == 0)
                    {
                        Thread.Sleep(READ_SLEEP);
                        continue;
                    }
                    data = m_port.ReadExisting();
                }
                catch (Exception e)
                {
                    if (m_status == SerialModemConnectionSatus.Connected)
                    {
                        m_status = SerialModemConnectionSatus.Disconnected;
                        m_logger.LogEvents(new LogNormalErrorEvent(m_settings.PortName + " - Errore di lettura dal modem", new CannotReadDataException(m_settings, e)));
                    }
                    return;
                }
                foreach (char c in data)
                {
                    if (c == '\r' || c == '\n')
                    {
                        LineReceived(line.ToString());
                        line.Length = 0;
                    }
                    else
                        line.Append(c);
                }
                // The prompt after AT+CMGS=<n> comes without a line end.
                if (line.ToString() == PROMPT)
                {
                    LineReceived(PROMPT);
                    line.Length = 0;
                }
            }
        }

        private void LineReceived(string line)
        {
            if (line.Trim().Length == 0)
                return;
            foreach (AATCommandGenerator generator in m_generators)
                if (generator.Matches(line))
                    return;
        }

        private void generator_ATCommandReceived(IInboundATCommand atCommand)
        {
            if (ATCommandReceived != null)
                ATCommandReceived(atCommand);
        }
    }
}
