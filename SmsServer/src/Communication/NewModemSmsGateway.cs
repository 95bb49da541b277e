/*
 * Runs one serial AT-command modem as an SMS gateway that sends and receives messages and tracks
 * the modem's state. Start opens the port, initializes the modem with a fixed command sequence and
 * arms a periodic probe. SendSms, MakeCall, ReadAllMessage and the property setters all go through
 * SendATCommand, which sends one command and blocks on a wait handle until the modem callback
 * hands back a matching reply or the timeout passes. Unsolicited lines from the same callback are
 * queued on an AsyncRunner and dispatched by type: they update network status, reject incoming
 * calls and raise them as SMS, read and delete stored messages, or forward USSD text. The gateway,
 * link, modem and network statuses are volatile fields changed through the Raise* helpers, and
 * operations mark the modem Busy while they run so the timer skips its probe.
 */
#region U S I N G   directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SmsServer.Utility;
using SmsServer.Communication.CommunicationExceptions;

#endregion

namespace SmsServer.Communication
{
    public class NewModemSmsGateway :
        SmsServer.Communication.ISmsSender,
        SmsServer.Communication.ISmsReceiver,
        SmsServer.Communication.ISmsGateway,
        IDisposable,
        ICloneable
    {
        #region C O N S T A N T S

        /// <summary>
        /// Both the first delay and the period, in milliseconds, of the probe timer armed at the
        /// end of Start. With 10000, CheckModem sends AT every ten seconds unless the modem is Busy
        /// at that moment.
        /// </summary>
        private const int CHECK_TIMEOUT = 10000;

        #endregion

        #region V A R I A B L E   D E C L A R A T I O N

        private LoggingLib.ILogger m_logger;

        private ATSerialModem.PortSettings m_comSettings;
        /// <summary>
        /// Created anew by each Start and set to null by Stop or by a failed Start. m_comSettings
        /// is kept, so the same port is reopened on restart.
        /// </summary>
        private ATSerialModem.SerialModem m_modem;

        /// <summary>
        /// These four status fields are volatile because the timer, the unsolicited-command runner
        /// and caller threads all read and write them. They change through the Raise* helpers,
        /// which skip equal values.
        /// </summary>
        private volatile NetworkStatusValues m_NetworkStatus;
        private volatile ModemLinkStatusValues m_ModemLinkStatus;
        private volatile ModemStatusValues m_ModemStatus;
        private volatile StatusValues m_Status;

        /// <summary>
        /// Holds the IMSI read in InitializeModem. It stays null if that query fails.
        /// </summary>
        private volatile string m_ModemID;
        private volatile PhoneNumber m_ModemPhoneNumber;

        private volatile bool m_SendEnabled;
        private ulong m_SmsSent;

        /// <summary>
        /// The command whose reply SendATCommand is waiting for. The receive callback tests each
        /// solicited line against it. It is null between commands, so a solicited line arriving
        /// then is only logged as unexpected.
        /// </summary>
        private volatile ATSerialModem.ATCommands.AOutboundATCommand m_LastSentCommand;
        /// <summary>
        /// Signalled by the receive callback when the awaited reply arrives. As an AutoResetEvent
        /// it releases one waiter and resets itself. Start replaces it on every start.
        /// </summary>
        private System.Threading.AutoResetEvent m_areWaitingForResponse;
        /// <summary>
        /// Written by the receive callback just before the wait handle is set, and read by
        /// SendATCommand after WaitOne returns. It is not cleared between commands.
        /// </summary>
        private volatile ATSerialModem.ATCommands.IInboundATCommand m_ReceivedResponse;
        /// <summary>
        /// Runs the unsolicited-command handlers away from the receive callback. Start creates it
        /// and Stop disposes it.
        /// </summary>
        private SmsServer.Utility.AsyncRunner m_asrUnsolicitedCommands;

        /// <summary>
        /// Created in Start with no schedule and armed only after initialization succeeds, so no
        /// probe runs during the startup command sequence.
        /// </summary>
        private System.Threading.Timer m_tmrCheckModem;

        /// <summary>
        /// Set while an ATH hang-up is pending in CLIP_Received or RING_Received. A call report
        /// that arrives meanwhile is dropped, so the pending hang-up is not doubled.
        /// </summary>
        private volatile bool m_athSending;

        /// <summary>
        /// Taken only by RaiseModemStatusChanged.
        /// </summary>
        private object m_ModemStatusSync = new object();

        /// <summary>
        /// Serializes SendATCommand, so one command at a time uses the wait handle.
        /// </summary>
        private object m_SendATCommandSync = new object();

        /// <summary>
        /// The mode InitializeModem applies to the modem. Setting ReceiveMode before Start only
        /// stores the value.
        /// </summary>
        private ReceiveSmsMode m_ReceiveSmsMode = ReceiveSmsMode.DIRECT_FOWARD;
        /// <summary>
        /// The IMEI and model are filled by InitializeModem. They stay 0 and null if those queries
        /// fail.
        /// </summary>
        private ulong m_IMEI;
        private string m_ModemModel;
        private bool m_CallToSms;
        private string m_CallToSmsText;

        #endregion
        
        #region E V E N T S

        /// <summary>
        /// Arguments are the sender, then the mode, message and encoding taken from the AT_CUSD
        /// report. It is raised on the unsolicited-command runner.
        /// </summary>
        public event Action<object, int, string, int> USSDMessageReceived;

        #endregion

        #region C O N S T R U C T O R   S

        /// <summary>
        /// Uses a debug logger whose name includes the port name.
        /// </summary>
        public NewModemSmsGateway(ATSerialModem.PortSettings settings) : this(settings, new LoggingLib.Dummy.DebugLogger("NewModemSmsGateway(" + settings.PortName + ")"))
        {
        }

        /// <summary>
        /// Only stores settings and sets the initial statuses; the port is not opened until Start.
        /// Sending, receiving and call-to-SMS start enabled.
        /// </summary>
        public NewModemSmsGateway(ATSerialModem.PortSettings settings, LoggingLib.ILogger logger)
        {
            m_logger = logger;
            m_comSettings = settings;

            m_Status = StatusValues.Stopped;
            m_ModemLinkStatus = ModemLinkStatusValues.Disconnected;
            m_ModemStatus = ModemStatusValues.Unknown;
            m_NetworkStatus = NetworkStatusValues.Unknown;

            m_SendEnabled = true;
            m_CallToSms = true;
            m_ReceiveEnabled = true;
        }

        #endregion

        #region I M P L E M E N T I N G   ISmsGateway

        /// <summary>
        /// Dials with ATD under lock(this), so a dial never interleaves with SendSms, Start or
        /// Stop. The modem is Busy during the dial and returns to OK on success and on failure
        /// alike, and the exception then propagates. Unlike ReceiveMode, no probe runs after a
        /// failure.
        /// </summary>
        public void MakeCall(string telephone_number)
        {
            lock (this)
            {
                try
                {
                    RaiseModemStatusChanged(ModemStatusValues.Busy);
                    SendATCommand(new ATSerialModem.ATCommands.AT_ATD(telephone_number));
                    RaiseModemStatusChanged(ModemStatusValues.OK);
                }
                catch (Exception ex)
                {
                    RaiseModemStatusChanged(ModemStatusValues.OK);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Read by RaiseSmsReceived. While it is false, incoming messages are still read, and in
        /// store mode deleted, but no SmsReceived handler runs.
        /// </summary>
        private bool m_ReceiveEnabled;
        public bool ReceiveEnabled
        {
            get
            {
                return m_ReceiveEnabled;
            }
            set
            {
                m_ReceiveEnabled = value;
            }
        }

        private bool m_ReceiveCallEnabled;
        public bool ReceiveCallEnabled
        {
            get
            {
                return m_ReceiveCallEnabled;
            }
            set
            {
                m_ReceiveCallEnabled = value;
            }
        }


        /// <summary>
        /// The setter acts only when the value differs from the stored mode. SetReceiveSmsMode can
        /// settle on another mode: a rejected DIRECT_FOWARD falls back to STORE_AND_FOWARD, so the
        /// getter may then return a value other than the one set.
        /// </summary>
        public ReceiveSmsMode ReceiveMode
        {
            get
            {
                return m_ReceiveSmsMode;
            }
            set
            {
                if (!(m_ReceiveSmsMode == value))
                {
                    RaiseModemStatusChanged(ModemStatusValues.Busy);
                    try
                    {
                        SetReceiveSmsMode(value);
                    }
                    catch (Exception)
                    {
                        // As in SendSms, the modem is probed again so that it does not stay Busy.
                        CheckModem();
                        throw;
                    }
                    RaiseModemStatusChanged(ModemStatusValues.OK);
                }
            }
        }

        /// <summary>
        /// Requests a PDU-mode listing of all stored messages and waits for the reply like any
        /// other command. Any AT_CMGL that arrives flagged unsolicited goes to CMGL_Received, which
        /// delivers and deletes each entry. This method does not take lock(this).
        /// </summary>
        public void ReadAllMessage()
        {
            RaiseModemStatusChanged(ModemStatusValues.Busy);
            try
            {
                SendATCommand(new ATSerialModem.ATCommands.AT_CMGL(
                    ATSerialModem.ATCommands.MESSAGE_FORMAT.PDU_MODE,
                    ATSerialModem.ATCommands.AT_CMGL.MESSAGE_STATUS.ALL));
            }
            catch (Exception)
            {
                // As in SendSms, the modem is probed again so that it does not stay Busy.
                CheckModem();
                throw;
            }
            RaiseModemStatusChanged(ModemStatusValues.OK);
        }

        #endregion

        #region I M P L E M E N T I N G   ISmsReceiver

        #region V A R I A B L E   D E C L A R A T I O N

        private SmsReceivedDelegate m_SmsReceived;

        #endregion

        #region I M P L E M E N T I N G   E V E N T S

        /// <summary>
        /// Lock-free add and remove: read the current delegate, build the combined or reduced one,
        /// and store it with CompareExchange. If another thread changed the field in between, the
        /// loop retries with the fresh value. The three status events below use the same loop.
        /// </summary>
        public event SmsReceivedDelegate SmsReceived
        {
            add
            {
                SmsReceivedDelegate newDelegate;
                SmsReceivedDelegate getDelegate;

                do
                {
                    getDelegate = m_SmsReceived;
                    newDelegate = (SmsReceivedDelegate)Delegate.Combine(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<SmsReceivedDelegate>(ref m_SmsReceived, newDelegate, getDelegate));
            }
            remove
            {
                SmsReceivedDelegate newDelegate;
                SmsReceivedDelegate getDelegate;

                do
                {
                    getDelegate = m_SmsReceived;
                    newDelegate = (SmsReceivedDelegate)Delegate.Remove(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<SmsReceivedDelegate>(ref m_SmsReceived, newDelegate, getDelegate));
            }
        }

        #endregion

        #endregion

        #region I M P L E M E N T I N G   ISmsGateway E   ISmsReceiver

        #region I M P L E M E N T I N G   E V E N T S

        private StatusChanged m_NetStatusChanged;
        /// <summary>
        /// Raised by RaiseNetworkStatusChanged, from InitializeModem or from CREG reports on the
        /// runner thread.
        /// </summary>
        public event StatusChanged NetStatusChanged
        {
            add
            {
                StatusChanged newDelegate;
                StatusChanged getDelegate;

                do
                {
                    getDelegate = m_NetStatusChanged;
                    newDelegate = (StatusChanged)Delegate.Combine(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<StatusChanged>(ref m_NetStatusChanged, newDelegate, getDelegate));
            }
            remove
            {
                StatusChanged newDelegate;
                StatusChanged getDelegate;

                do
                {
                    getDelegate = m_NetStatusChanged;
                    newDelegate = (StatusChanged)Delegate.Remove(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<StatusChanged>(ref m_NetStatusChanged, newDelegate, getDelegate));
            }
        }

        private StatusChanged m_ModemLinkStatusChanged;
        /// <summary>
        /// Raised by RaiseLinkStatusChanged during Start, Stop and a failed Start.
        /// </summary>
        public event StatusChanged ModemLinkStatusChanged
        {
            add
            {
                StatusChanged newDelegate;
                StatusChanged getDelegate;

                do
                {
                    getDelegate = m_ModemLinkStatusChanged;
                    newDelegate = (StatusChanged)Delegate.Combine(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<StatusChanged>(ref m_ModemLinkStatusChanged, newDelegate, getDelegate));
            }
            remove
            {
                StatusChanged newDelegate;
                StatusChanged getDelegate;

                do
                {
                    getDelegate = m_ModemLinkStatusChanged;
                    newDelegate = (StatusChanged)Delegate.Remove(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<StatusChanged>(ref m_ModemLinkStatusChanged, newDelegate, getDelegate));
            }
        }

        private StatusChanged m_ModemStatusChanged;
        /// <summary>
        /// Raised by RaiseModemStatusChanged while its lock is held.
        /// </summary>
        public event StatusChanged ModemStatusChanged
        {
            add
            {
                StatusChanged newDelegate;
                StatusChanged getDelegate;

                do
                {
                    getDelegate = m_ModemStatusChanged;
                    newDelegate = (StatusChanged)Delegate.Combine(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<StatusChanged>(ref m_ModemStatusChanged, newDelegate, getDelegate));
            }
            remove
            {
                StatusChanged newDelegate;
                StatusChanged getDelegate;

                do
                {
                    getDelegate = m_ModemStatusChanged;
                    newDelegate = (StatusChanged)Delegate.Remove(getDelegate, value);
                }
                while(getDelegate != System.Threading.Interlocked.CompareExchange<StatusChanged>(ref m_ModemStatusChanged, newDelegate, getDelegate));
            }
        }

        #endregion

        #region I M P L E M E N T I N G   P R O P E R T I E S

        /// <summary>
        /// 0 until InitializeModem reads it, and still 0 if that query failed.
        /// </summary>
        public ulong ModemIMEI
        {
            get 
            {
                return m_IMEI;
            }
        }

        public string ModemModel
        {
            get 
            {
                return m_ModemModel;
            }
        }

        /// <summary>
        /// While the modem is connected, the setter sends AT+CLIP and keeps the new value only if
        /// the modem accepts it. A rejection leaves the old value, and the status still returns to
        /// OK. While disconnected, the value is only stored and InitializeModem applies it.
        /// </summary>
        public bool CallToSms
        {
            get
            {
                return m_CallToSms;
            }
            set
            {
                if (value != m_CallToSms)
                {
                    RaiseModemStatusChanged(ModemStatusValues.Busy);
                    SetCallToSmsConvert(value);
                    RaiseModemStatusChanged(ModemStatusValues.OK);
                }
            }
        }


        /// <summary>
        /// Becomes the text of the SMS raised for each incoming call in CLIP_Received. It stays
        /// null unless set.
        /// </summary>
        public string CallToSmsText
        {

            get
            {
                return m_CallToSmsText;
            }
            set
            {
                m_CallToSmsText = value;
            }
        }

        public SmsServer.Communication.NetworkStatusValues NetworkStatus
        {
            get
            {
                return m_NetworkStatus;
            }
        }

        public SmsServer.Communication.ModemLinkStatusValues ModemLinkStatus
        {
            get
            {
                return m_ModemLinkStatus;
            }
        }

        public SmsServer.Communication.ModemStatusValues ModemStatus
        {
            get
            {
                return m_ModemStatus;
            }
        }

        /// <summary>
        /// The gateway lifecycle: Stopped, Starting, Started or Stopping. Start acts only from
        /// Stopped.
        /// </summary>
        public SmsServer.Communication.StatusValues Status
        {
            get
            {
                return m_Status;
            }
        }        
        public ATSerialModem.PortSettings Port
        {
            get
            {
                return m_comSettings;
            }
        }
        /// <summary>
        /// Holds the IMSI read at initialization.
        /// </summary>
        public string ModemID
        {
            get
            {
                return m_ModemID;
            }
        }
        /// <summary>
        /// Becomes the sender of each sent SMS and the recipient of each received one.
        /// </summary>
        public PhoneNumber ModemPhoneNumber
        {
            get
            {
                return m_ModemPhoneNumber;
            }
            set
            {
                m_ModemPhoneNumber = value;
            }
        }

        #endregion
        #region I M P L E M E N T I N G   M E T H O D S

        /// <summary>
        /// Does nothing unless the status is Stopped, so a second Start while running is ignored.
        /// Each start builds a fresh modem, wait handle, runner and timer, which lets Stop then
        /// Start reconnect.
        /// </summary>
        public void Start()
        {
            if (m_Status == StatusValues.Stopped)
            {
                lock (this)
                {
                    try
                    {
                        m_modem = new ATSerialModem.SerialModem(m_comSettings, m_logger);
                        // The callback is subscribed before Connect so that no reply from the
                        // first commands is lost.
                        m_modem.ATCommandReceived += m_modem_ATCommandReceived;
                        m_LastSentCommand = null;
                        // The wait handle from an earlier start is closed before it is replaced.
                        if (m_areWaitingForResponse != null)
                            m_areWaitingForResponse.Close();
                        m_areWaitingForResponse = new AutoResetEvent(false);
                        m_asrUnsolicitedCommands = new AsyncRunner(30000);
                        m_athSending = false;
                        // No due time is given here; the timer stays idle until Change arms it
                        // after initialization.
                        m_tmrCheckModem = new Timer(m_tmrCheckModem_Tick);

                        RaiseStatusChanged(StatusValues.Starting);
                        m_modem.Connect();
                        Thread.Sleep(100);
                        RaiseLinkStatusChanged(ModemLinkStatusValues.Connected);

                        RaiseModemStatusChanged(ModemStatusValues.Busy);
                        InitializeModem();
                        RaiseModemStatusChanged(ModemStatusValues.OK);
                        RaiseStatusChanged(StatusValues.Started);
                        // The first probe fires 10 s after a successful start and then every 10 s.
                        m_tmrCheckModem.Change(CHECK_TIMEOUT, CHECK_TIMEOUT);
                    }
                    catch (Exception ex)
                    {
                        // On any failure what this start created is released, the port included, the
                        // statuses return to Stopped, Disconnected and KO, and the exception goes
                        // back to the caller.
                        m_tmrCheckModem.Dispose();
                        m_asrUnsolicitedCommands.Dispose();
                        // SendATCommand may have stopped the gateway already, modem included.
                        if (m_modem != null)
                        {
                            m_modem.ATCommandReceived -= m_modem_ATCommandReceived;
                            m_modem.Dispose();
                            m_modem = null;
                        }
                        RaiseStatusChanged(StatusValues.Stopped);
                        RaiseLinkStatusChanged(ModemLinkStatusValues.Disconnected);
                        RaiseModemStatusChanged(ModemStatusValues.KO);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// The timer is released first so that no check runs while the port closes. Errors from
        /// Disconnect and Dispose are swallowed so that the statuses still reach Stopped and
        /// Disconnected.
        /// </summary>
        public void Stop()
        {
            // SendATCommand calls Stop on its caller's thread when the port drops. Monitor locks
            // are reentrant, so this still works when that thread already holds lock(this), as in
            // SendSms or Start.
            lock (this)
            {
                System.Console.WriteLine("Modem stopping in " + m_comSettings.PortName);
                RaiseStatusChanged(StatusValues.Stopping);
                m_tmrCheckModem.Dispose();
                m_asrUnsolicitedCommands.Dispose();
                try
                {
                    m_modem.Disconnect();
                }
                catch (Exception)
                {
                }
                try
                {
                    m_modem.ATCommandReceived -= m_modem_ATCommandReceived;
                    m_modem.Dispose();
                    m_modem = null;
                    GC.Collect();
                }
                catch (Exception)
                {
                }
                RaiseLinkStatusChanged(ModemLinkStatusValues.Disconnected);
                RaiseStatusChanged(StatusValues.Stopped);
                // The modem status ends as Unknown here, while a failed Start ends it as KO.
                RaiseModemStatusChanged(ModemStatusValues.Unknown);
            }
        }

        /// <summary>
        /// Releases the timer, runner and modem without raising status changes or unsubscribing the
        /// modem callback. The fields keep their references.
        /// </summary>
        public void Dispose()
        {
            if (m_tmrCheckModem != null)
                m_tmrCheckModem.Dispose();
            if (m_asrUnsolicitedCommands != null)
                m_asrUnsolicitedCommands.Dispose();
            if (m_modem != null)
                m_modem.Dispose();
        }

        /// <summary>
        /// A member-wise copy: Start creates the modem, wait handle, runner and timer afresh, and
        /// the event handlers are carried over.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion

        #region I M P L E M E N T I N G   P R O P E R T I E S

        /// <summary>
        /// The first check SendSms makes; while it is false, every send throws
        /// SendingNotEnabledException.
        /// </summary>
        public bool SendEnabled
        {
            get 
            { 
                return m_SendEnabled; 
            }
            set 
            { 
                m_SendEnabled = value; 
            }
        }

        /// <summary>
        /// Counts successful sends since construction. Stop and Start do not reset it.
        /// </summary>
        public ulong SmsSent
        {
            get
            {
                return m_SmsSent;
            }
        }

        #endregion

        #region I M P L E M E N T I N G   M E T H O D S

        /// <summary>
        /// Runs under lock(this). Checks, in order: sending enabled, modem status OK (so it fails
        /// while Busy or KO), network Registered, port connected and a non-empty recipient number.
        /// Each check throws its own exception, which the catch stores in sms.Error. The message is
        /// sent in two commands built from one AT_CMGS, and the method returns the message
        /// reference from the second reply.
        /// </summary>
        public int SendSms(ref EntitySms sms)
        {
            DateTime msStartTime = DateTime.Now;
            TimeSpan elapsedTime;
            int sentSimId = -1;

            ATSerialModem.Sms.OutboundMessage outboundMessage;
            ATSerialModem.ATCommands.AT_CMGS at_CMGS;

            lock (this)
            {
                // The elapsed-time stopwatch started above, before the lock, so the logged time
                // includes any wait for lock(this).
                m_logger.LogEvents(
                    new LoggingLib.LogDebugEvent(m_comSettings.PortName + " - Invio sms in corso...\r\n" + sms.ToString(), this.GetType())
                );
                try
                {
                    if (!m_SendEnabled)
                        throw new SmsServer.Communication.CommunicationExceptions.SendingNotEnabledException();

                    if (m_ModemStatus != ModemStatusValues.OK)
                        throw new SmsServer.Communication.CommunicationExceptions.ModemNotReadyException();

                    if (this.NetworkStatus != NetworkStatusValues.Registered)
                        throw new SmsServer.Communication.CommunicationExceptions.NoNetworkRegistrationException();

                    if (!m_modem.IsConnected())
                        throw new SmsServer.Communication.CommunicationExceptions.ModemNotConnectedException(m_comSettings);

                    if (sms.Destinatario.CompleteNumber == "")
                        throw new SmsServer.Communication.CommunicationExceptions.CommunicationException("Il numero del destinatario non è valido");

                    // FlashSms is copied onto the outbound message before the AT_CMGS commands are
                    // built from it.
                    outboundMessage = new ATSerialModem.Sms.OutboundMessage(sms.Destinatario.CompleteNumber, sms.Testo);
                    outboundMessage.FlashSms = sms.FlashSms;
                    RaiseModemStatusChanged(ModemStatusValues.Busy);
                    at_CMGS = new ATSerialModem.ATCommands.AT_CMGS(outboundMessage);
                    SendATCommand(at_CMGS.GetAT_CMGS_SN());
                    // SendATCommand returns the command object it was given, so MessageReference
                    // is read from that object after its reply has arrived.
                    sentSimId = ((ATSerialModem.ATCommands.AT_CMGS_SM)SendATCommand(at_CMGS.GetAT_CMGS_SM())).MessageReference;
                    sms.Timestamp = DateTime.Now;
                    sms.Mittente = m_ModemPhoneNumber;
                    // Example: 2350 ms elapsed is logged as 2.35 sec by the N2 format.
                    elapsedTime = DateTime.Now - msStartTime;
                    RaiseModemStatusChanged(ModemStatusValues.OK);
                }
                catch (Exception e)
                {
                    m_logger.LogEvents(new LoggingLib.LogNormalErrorEvent(m_comSettings.PortName + " - Errore durante l'invio di un sms", e));
                    sms.Error = e;
                    // Runs the AT probe so that the modem leaves Busy, ending OK or KO, before the
                    // error propagates.
                    CheckModem();
                    // A congestion error from the modem is rethrown as NetworkCongestionException
                    // wrapping the original. All other errors are rethrown as they are.
                    if (e is SmsServer.Communication.CommunicationExceptions.ATErrorReceivedException && ((ATSerialModem.ATCommands.AT_ERROR)((SmsServer.Communication.CommunicationExceptions.ATErrorReceivedException)e).ErrorReceived).ErrorCode == (int)ATSerialModem.ATCommands.CmsErrorType.CmsCongestion)
                        throw new SmsServer.Communication.CommunicationExceptions.NetworkCongestionException(((ATSerialModem.ATCommands.AT_ERROR)((SmsServer.Communication.CommunicationExceptions.ATErrorReceivedException)e).ErrorReceived).ToString(), e);
                    else throw e;
                }
                m_logger.LogEvents(new LoggingLib.LogInformationEvent(String.Format("{0} - Sms inviato correttamente in {1:N2} sec. ID={2}", m_comSettings.PortName, elapsedTime.TotalMilliseconds / 1000, sms.ID)));
                // Reached only on success, since every failure leaves through the catch.
                IncreaseCounter(ref m_SmsSent);
                // The cast keeps only the low 8 bits, so a reference of 300 is stored as 44 while
                // 300 is returned.
                if (sentSimId >= 0)
                    sms.SentSimID = (byte)sentSimId;
                return sentSimId;
            }
        }

        #endregion

        #endregion
        #region H E L P E R   M E T H O D S

        /// <summary>
        /// AT, echo off and PDU mode go through SendATCommand, so a failure there throws and aborts
        /// Start. The IMSI, IMEI and model queries share one try, so the first failure skips the
        /// rest and is only logged. Extended errors, clock, network registration and operator
        /// queries go through SafeSendATCommand and only log on failure. The stored receive mode
        /// and call-to-SMS settings are reapplied last.
        /// </summary>
        private void InitializeModem()
        {
            SendATCommand(new ATSerialModem.ATCommands.AT_AT());
            SendATCommand(new ATSerialModem.ATCommands.AT_ECHO(ATSerialModem.ATCommands.AT_ECHO.ECHO_MODE.turns_echo_off));

            try
            {
                // SendATCommand returns the sent command object, so IMSI is read from that object
                // after its reply.
                m_ModemID = ((ATSerialModem.ATCommands.AT_CIMI)SendATCommand(new ATSerialModem.ATCommands.AT_CIMI())).IMSI;
                m_logger.LogEvents(new LoggingLib.LogInformationEvent(m_comSettings.PortName + " - IMSI: " + m_ModemID));
                m_IMEI = ((ATSerialModem.ATCommands.AT_GSN)SendATCommand(new ATSerialModem.ATCommands.AT_GSN())).IMEI;
                m_logger.LogEvents(new LoggingLib.LogInformationEvent(m_comSettings.PortName + " - IMEI: " + m_IMEI));
                m_ModemModel = ((ATSerialModem.ATCommands.AT_CGMM)SendATCommand(new ATSerialModem.ATCommands.AT_CGMM())).ModemModel;
                m_logger.LogEvents(new LoggingLib.LogInformationEvent(m_comSettings.PortName + " - Modello: " + m_ModemModel));
            }
            catch (Exception e)
            {
                m_logger.LogEvents(new LoggingLib.LogErrorEvent(m_comSettings.PortName + " - Non è stato possibile reperire informazioni di base del modem.", e));
            }

            bool success = SafeSendATCommand(new ATSerialModem.ATCommands.AT_CMEE(ATSerialModem.ATCommands.AT_CMEE.ResultCodesStatus.Enabled));

            if (!success)
            {
                m_logger.LogEvents(new LoggingLib.LogWarningEvent(m_comSettings.PortName + " - Non è stato possibile impostare i messaggi di errore estesi."));
            }

            success = SafeSendATCommand(new ATSerialModem.ATCommands.AT_CCLK(DateTime.Now));
            if (!success)
            {
                m_logger.LogEvents(new LoggingLib.LogWarningEvent(m_comSettings.PortName + " - Non è stato possibile impostare l'orologio del modem."));
            }

            // If the registration query or the unsolicited registration reports cannot be enabled,
            // the network is set to Registered. Otherwise it would stay Unknown and SendSms would
            // always throw NoNetworkRegistrationException. When both succeed, the status changes
            // only when CREG reports arrive.
            success = SafeSendATCommand(new ATSerialModem.ATCommands.AT_CREG());
            if (!success)
            {
                m_logger.LogEvents(new LoggingLib.LogWarningEvent(m_comSettings.PortName + " - Non è possibile ottenere informazioni sullo stato della rete, che verrà sempre considerato registered."));
                RaiseNetworkStatusChanged(NetworkStatusValues.Registered);
            }
            else
            {
                success = SafeSendATCommand(new ATSerialModem.ATCommands.AT_CREG(ATSerialModem.ATCommands.AT_CREG.NET_REG_UNSOLICITED.unsolicited_result_code_enabled));
                if (!success)
                {
                    m_logger.LogEvents(new LoggingLib.LogWarningEvent(m_comSettings.PortName + " - Non è possibile ottenere aggiornamenti periodici sullo stato della rete."));
                    RaiseNetworkStatusChanged(NetworkStatusValues.Registered);
                }
            }

            SendATCommand(new ATSerialModem.ATCommands.AT_CMGF(ATSerialModem.ATCommands.MESSAGE_FORMAT.PDU_MODE));

            // In STORE_AND_FOWARD mode a rejected command throws and aborts Start. A rejected
            // DIRECT_FOWARD falls back to store mode.
            this.SetReceiveSmsMode(this.m_ReceiveSmsMode);
            this.SetCallToSmsConvert(this.m_CallToSms);

            // The reply to the operator query is not used here; only success or failure is logged.
            SafeSendATCommand(new ATSerialModem.ATCommands.AT_COPS(ATSerialModem.ATCommands.AT_OPERATION_DIRECTION.READ));

            m_logger.LogEvents(new LoggingLib.LogDebugEvent(m_comSettings.PortName + " - Il modem è stato inizializzato", this.GetType()));
        }

        /// <summary>
        /// A check is skipped while an operation has the modem Busy, so a probe is not mixed into a
        /// multi-step exchange. This path does not take lock(this); SendATCommand still runs one
        /// command at a time.
        /// </summary>
        private void m_tmrCheckModem_Tick(object state)
        {
            if (this.m_ModemStatus != ModemStatusValues.Busy)
            {
                this.CheckModem();
            }
        }

        /// <summary>
        /// Solicited replies are matched here on the callback's thread. Unsolicited ones go to the
        /// runner, so handlers that send commands themselves (CLIP, CMTI, CMGL) do not hold up this
        /// callback, which has to deliver the replies those commands wait for.
        /// </summary>
        private void m_modem_ATCommandReceived(ATSerialModem.ATCommands.IInboundATCommand atCommand)
        {
            if (atCommand.IsUnsolicited)
            {
                m_logger.LogEvents(
                    new LoggingLib.LogDebugEvent(m_comSettings.PortName + " - Ricevuto un unsolicited at command: " + atCommand.ToString())
                );
                m_asrUnsolicitedCommands.AsyncStart(this.OnUnsolicitedCommandReceived, atCommand);
            }
            else
            {
                // Only a reply that the pending command accepts as OK wakes SendATCommand.
                // A reply it marks IGNORE is dropped without logging, and anything else is
                // logged as unexpected.
                if (m_LastSentCommand != null && m_LastSentCommand.HasResponse() && m_LastSentCommand.IsPossibleResponse(atCommand) == ATSerialModem.ATCommands.RESPONSE_TYPE.OK)
                {
                    m_logger.LogEvents(
                        new LoggingLib.LogDebugEvent(m_comSettings.PortName + " - Ricevuto il comando di cui si attendeva la risposta " + atCommand.ToString())
                    );
                    // The reply is stored before Set, so the woken SendATCommand reads this reply
                    // and not an older one.
                    m_ReceivedResponse = atCommand;
                    m_areWaitingForResponse.Set();
                }
                else if (m_LastSentCommand != null && m_LastSentCommand.HasResponse() && m_LastSentCommand.IsPossibleResponse(atCommand) == ATSerialModem.ATCommands.RESPONSE_TYPE.IGNORE)
                {
                    return;
                }
                else
                {
                    m_logger.LogEvents(
                        new LoggingLib.LogDebugEvent(m_comSettings.PortName + " - Ricevuta una risposta non attesa " + atCommand.ToString())
                    );
                }

            }
        }

        /// <summary>
        /// AT+CLIP turns caller identification reports on or off. Those reports arrive as AT_CLIP
        /// and drive CLIP_Received, which rejects the call and raises it as an SMS. While
        /// disconnected, only the value is stored.
        /// </summary>
        private void SetCallToSmsConvert(bool value)
        {
            if (m_modem != null && m_modem.IsConnected())
            {
                if (SafeSendATCommand(new ATSerialModem.ATCommands.AT_CLIP(value ?
                    ATSerialModem.ATCommands.AT_CLIP.CLIP_MODE.ENABLE :
                    ATSerialModem.ATCommands.AT_CLIP.CLIP_MODE.DISABLE)))
                {
                    m_CallToSms = value;
                }
            }
            else m_CallToSms = value;
        }

        /// <summary>
        /// STORE_AND_FOWARD selects message storage and asks the modem to store and notify, so new
        /// messages arrive as CMTI, then ReadAllMessage lists them and CMGL_Received delivers and
        /// deletes them. DIRECT_FOWARD asks for direct delivery, so messages arrive as CMT.
        /// Example: DIRECT_FOWARD is requested, the modem rejects it, the recursive call applies
        /// store mode, and STORE_AND_FOWARD is stored and returned.
        /// </summary>
        private ReceiveSmsMode SetReceiveSmsMode(ReceiveSmsMode mode)
        {
            bool success;
            if (m_modem != null && m_modem.IsConnected())
            {
                switch (mode)
                {
                    case ReceiveSmsMode.STORE_AND_FOWARD:
                        // Unlike the direct branch, these use SendATCommand, so a rejection throws
                        // out of this method and leaves the stored mode unchanged.
                        SendATCommand(new ATSerialModem.ATCommands.AT_CPMS());
                        SendATCommand(new ATSerialModem.ATCommands.AT_CNMI(
                        ATSerialModem.ATCommands.AT_CNMI.CNMI_MODE.buffer_in_TA_until_it_is_full_or_flush,
                        ATSerialModem.ATCommands.AT_CNMI.CNMI_STORING_RULES.store_and_notify,
                        ATSerialModem.ATCommands.AT_CNMI.CNMI_BROADCAST_MESSAGE_ROULES.doesnt_receive_class03_cell_broadcast_message,
                        ATSerialModem.ATCommands.AT_CNMI.CNMI_DELIVERY_STATUS.report_is_not_deliverd));
                        m_ReceiveSmsMode = ReceiveSmsMode.STORE_AND_FOWARD;
                        break;
                    case ReceiveSmsMode.DIRECT_FOWARD:
                        success = SafeSendATCommand(new ATSerialModem.ATCommands.AT_CNMI(
                            ATSerialModem.ATCommands.AT_CNMI.CNMI_MODE.buffer_in_TA_until_it_is_full_or_flush,
                            ATSerialModem.ATCommands.AT_CNMI.CNMI_STORING_RULES.send_directly,
                            ATSerialModem.ATCommands.AT_CNMI.CNMI_BROADCAST_MESSAGE_ROULES.doesnt_receive_class03_cell_broadcast_message,
                            ATSerialModem.ATCommands.AT_CNMI.CNMI_DELIVERY_STATUS.report_is_not_deliverd));
                        if(!success) SetReceiveSmsMode(ReceiveSmsMode.STORE_AND_FOWARD);
                        else m_ReceiveSmsMode = ReceiveSmsMode.DIRECT_FOWARD;
                        break;
                }

                m_logger.LogEvents(
                    new LoggingLib.LogDebugEvent("Il modem è stato impostato nella modalità " + m_ReceiveSmsMode.ToString(), this.GetType())
                );

            }
            else
            {
                m_ReceiveSmsMode = mode;
            }
            return m_ReceiveSmsMode;
        }

        /// <summary>
        /// Runs one command at a time under m_SendATCommandSync. m_LastSentCommand is set before
        /// Send so that the callback can match the reply. A command without a reply returns at
        /// once; otherwise a missed MessageTimeout throws ResponseTimeoutException and an AT_ERROR
        /// reply throws ATErrorReceivedException. m_LastSentCommand is cleared on every exit, so a
        /// late reply is logged as unexpected.
        /// </summary>
        private ATSerialModem.ATCommands.AOutboundATCommand SendATCommand(ATSerialModem.ATCommands.AOutboundATCommand atCommand)
        {
            // The link status must already be Connected. Start raises it before InitializeModem
            // for this reason.
            if (this.ModemLinkStatus != ModemLinkStatusValues.Connected)
                throw new SmsServer.Communication.CommunicationExceptions.ModemNotConnectedException(m_comSettings);

            // A port closed underneath the gateway stops the whole gateway before the exception is
            // thrown. Every caller, CheckModem included, can trigger that Stop.
            if (!m_modem.IsConnected())
            {
                this.Stop();
                throw new ModemNotConnectedException(m_comSettings);
            }

            lock (m_SendATCommandSync)
            {
                try
                {
                    m_LastSentCommand = atCommand;
                    if (atCommand.HasResponse())
                    {
                        m_modem.Send(atCommand);
                        if (!m_areWaitingForResponse.WaitOne(atCommand.MessageTimeout))
                            throw new ResponseTimeoutException(atCommand);
                        if (m_ReceivedResponse is ATSerialModem.ATCommands.AT_ERROR)
                            throw new ATErrorReceivedException(atCommand, m_ReceivedResponse);
                    }
                    else
                    {
                        m_modem.Send(atCommand);
                    }
                    m_LastSentCommand = null;
                }
                catch (Exception e)
                {
                    m_LastSentCommand = null;
                    throw e;
                }
            }
            return atCommand;
        }

        /// <summary>
        /// Wraps SendATCommand and turns any exception into a logged false. A dropped port still
        /// stops the gateway inside SendATCommand.
        /// </summary>
        private bool SafeSendATCommand(ATSerialModem.ATCommands.AOutboundATCommand atCommand)
        {
            try
            {
                SendATCommand(atCommand);
                return true;
            }
            catch (Exception e)
            {
                m_logger.LogEvents(
                    new LoggingLib.LogErrorEvent("Errore durante l'esecuzione di un comando del modem: " + atCommand, e)
                );
                return false;
            }
        }

        #region R A I S E   E V E N T   W R A P P E R   M E T H O D S

        /// <summary>
        /// Only stores and logs the new value; no event exists for the gateway status.
        /// </summary>
        private void RaiseStatusChanged(StatusValues statusValues)
        {
            if (statusValues != m_Status)
            {
                m_Status = statusValues;
                m_logger.LogEvents(new LoggingLib.LogInformationEvent(String.Format("Modem {0}: {1}.", m_comSettings.PortName, statusValues)));
            }
        }

        /// <summary>
        /// The stored link status changes also when no handler is attached.
        /// </summary>
        private void RaiseLinkStatusChanged(ModemLinkStatusValues modemLinkStatusValues)
        {
            if (modemLinkStatusValues != m_ModemLinkStatus)
            {
                m_ModemLinkStatus = modemLinkStatusValues;
                if (m_ModemLinkStatusChanged != null)
                    m_ModemLinkStatusChanged(this, modemLinkStatusValues);
            }
        }

        /// <summary>
        /// The stored network status changes also when no handler is attached.
        /// </summary>
        private void RaiseNetworkStatusChanged(NetworkStatusValues networkStatusValues)
        {
            if (networkStatusValues != m_NetworkStatus)
            {
                m_NetworkStatus = networkStatusValues;
                if (m_NetStatusChanged != null)
                    m_NetStatusChanged(this, networkStatusValues);
            }
        }

        /// <summary>
        /// The comparison, the store and the event run under one lock because the timer, the
        /// AsyncRunner and callers all change the modem status. Handlers run while that lock is
        /// held. The stored value changes also when no handler is attached, since SendSms checks
        /// ModemStatus.
        /// </summary>
        private void RaiseModemStatusChanged(ModemStatusValues modemStatusValues)
        {
            lock (this.m_ModemStatusSync)
            {
                if (modemStatusValues != m_ModemStatus)
                {
                    m_ModemStatus = modemStatusValues;
                    if (m_ModemStatusChanged != null)
                        m_ModemStatusChanged(this, modemStatusValues);
                }
            }
        }

        /// <summary>
        /// Handlers run on the runner thread before the message is logged.
        /// </summary>
        private void RaiseUSSDMessage(ATSerialModem.ATCommands.AT_CUSD aT_CUSD)
        {
            if (USSDMessageReceived != null)
                USSDMessageReceived(this, aT_CUSD.Mode, aT_CUSD.Message, aT_CUSD.Encoding);
            m_logger.LogEvents(
                new LoggingLib.LogDebugEvent(m_comSettings.PortName + " - Unstructured supplementary service data message ricevuto: " + aT_CUSD.Message + ".")
            );
        }

        /// <summary>
        /// Builds an inbound EntitySms with the originator as sender and a placeholder recipient
        /// that is then replaced by the modem's own number. When receiving is disabled or no
        /// handler is attached, the message is dropped after the debug log.
        /// </summary>
        private void RaiseSmsReceived(ATSerialModem.Sms.InboundMessage _sms)
        {
            EntitySms receivedSms = new EntitySms(_sms.Text, _sms.Date, new PhoneNumber(_sms.Originator, PhoneNumber.CountryNumber.CUSTOM), new PhoneNumber("", PhoneNumber.CountryNumber.CUSTOM), 0, EntitySms.TipoSms.In_Entrata);
            receivedSms.Destinatario = this.m_ModemPhoneNumber;
            m_logger.LogEvents(
                new LoggingLib.LogDebugEvent("Sms ricevuto, esecuzione eventi in corso...", this.GetType())
            );
            if (this.m_ReceiveEnabled && this.m_SmsReceived != null)
            {
                m_SmsReceived(receivedSms);
                m_logger.LogEvents(
                    new LoggingLib.LogInformationEvent("Sms ricevuto correttamente.")
                );
            }
        }

        #endregion

        #region H E L P E R   I N B O U N D   SM S   M E T H O D S

        /// <summary>
        /// Sends a plain AT. Success sets OK and any failure (timeout, error reply or
        /// disconnection) sets KO, and the result is returned. It does not check Busy itself, so
        /// when called from a failed operation it moves the status out of Busy.
        /// </summary>
        private bool CheckModem()
        {
            try
            {
                SendATCommand(new ATSerialModem.ATCommands.AT_AT());
                RaiseModemStatusChanged(ModemStatusValues.OK);
                return true;
            }
            catch (Exception e)
            {
                m_logger.LogEvents(
                    new LoggingLib.LogErrorEvent("Errore durante il controllo del modem.", e)
                );
                RaiseModemStatusChanged(ModemStatusValues.KO);
                return false;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the queued command. A type with no branch here is
        /// dropped without logging.
        /// </summary>
        private void OnUnsolicitedCommandReceived(object UnsolicitedCommand)
        {
            if (UnsolicitedCommand is ATSerialModem.ATCommands.AT_CREG)
                CREG_Received((ATSerialModem.ATCommands.AT_CREG)(UnsolicitedCommand));
            else if (UnsolicitedCommand is ATSerialModem.ATCommands.AT_CLIP)
                CLIP_Received((ATSerialModem.ATCommands.AT_CLIP)(UnsolicitedCommand));
            else if (UnsolicitedCommand is ATSerialModem.ATCommands.AT_CMT)
                CMT_Received((ATSerialModem.ATCommands.AT_CMT)(UnsolicitedCommand));
            else if (UnsolicitedCommand is ATSerialModem.ATCommands.AT_CMTI)
                CMTI_Received((ATSerialModem.ATCommands.AT_CMTI)(UnsolicitedCommand));
            else if (UnsolicitedCommand is ATSerialModem.ATCommands.AT_CMGL)
                CMGL_Received((ATSerialModem.ATCommands.AT_CMGL)(UnsolicitedCommand));
            else if (UnsolicitedCommand is ATSerialModem.ATCommands.AT_CUSD)
                CUSD_Received((ATSerialModem.ATCommands.AT_CUSD)(UnsolicitedCommand));
        }

        private void CUSD_Received(ATSerialModem.ATCommands.AT_CUSD aT_CUSD)
        {
            RaiseUSSDMessage(aT_CUSD);
        }

        /// <summary>
        /// Each listed message is raised and then deleted by its index. If a delete throws, the
        /// loop stops and the later entries are neither raised nor deleted in this pass.
        /// </summary>
        private void CMGL_Received(ATSerialModem.ATCommands.AT_CMGL aT_CMGL)
        {
            foreach (ATSerialModem.ATCommands.AT_CMGL.ModemResponse resp in aT_CMGL.Responses)
            {
                this.RaiseSmsReceived(resp.Sms);
                this.DeleteMessage(resp.Index);
            }
        }

        /// <summary>
        /// The index carried by the notification is not used; everything stored is listed, so one
        /// notification can pick up several messages.
        /// </summary>
        private void CMTI_Received(ATSerialModem.ATCommands.AT_CMTI aT_CMTI)
        {
            this.ReadAllMessage();
        }

        private void CMT_Received(ATSerialModem.ATCommands.AT_CMT aT_CMT)
        {
            this.RaiseSmsReceived(aT_CMT.Sms);
        }

        /// <summary>
        /// Home and roaming both map to Registered, and searching and not searching both map to
        /// Unregistered. A value with no case leaves the status as it is.
        /// </summary>
        private void CREG_Received(ATSerialModem.ATCommands.AT_CREG aT_CREG)
        {
            switch (aT_CREG.Status)
            {
                case ATSerialModem.ATCommands.AT_CREG.NET_STATUS.not_registered_not_searching:
                    this.RaiseNetworkStatusChanged(NetworkStatusValues.Unregistered);
                    break;
                case ATSerialModem.ATCommands.AT_CREG.NET_STATUS.registered_home_network:
                    this.RaiseNetworkStatusChanged(NetworkStatusValues.Registered);
                    break;
                case ATSerialModem.ATCommands.AT_CREG.NET_STATUS.not_registered_searching:
                    this.RaiseNetworkStatusChanged(NetworkStatusValues.Unregistered);
                    break;
                case ATSerialModem.ATCommands.AT_CREG.NET_STATUS.regsitration_denied:
                    this.RaiseNetworkStatusChanged(NetworkStatusValues.Error);
                    break;
                case ATSerialModem.ATCommands.AT_CREG.NET_STATUS.unknown:
                    this.RaiseNetworkStatusChanged(NetworkStatusValues.Unknown);
                    break;
                case ATSerialModem.ATCommands.AT_CREG.NET_STATUS.registered_roaming:
                    this.RaiseNetworkStatusChanged(NetworkStatusValues.Registered);
                    break;
            }
        }

        /// <summary>
        /// Hangs up with ATH, then raises an SMS from the caller's number with CallToSmsText as its
        /// text, dated now. A report that arrives while a hang-up is pending is dropped whole, so
        /// no SMS is raised for it. A failed hang-up is only logged, and the SMS is still raised.
        /// </summary>
        private void CLIP_Received(ATSerialModem.ATCommands.AT_CLIP aT_CLIP)
        {
            if (m_athSending)
                return;

            m_athSending = true;

            if (!this.SafeSendATCommand(new ATSerialModem.ATCommands.AT_ATH()))
            {
                m_logger.LogEvents(
                    new LoggingLib.LogWarningEvent("Impossibile rifiutare la chiamata.")
                );
            }

            m_athSending = false;

            ATSerialModem.Sms.InboundMessage _sms = new ATSerialModem.Sms.InboundMessage(DateTime.Now, aT_CLIP.CallerNumber, m_CallToSmsText, 0, "0");

            this.RaiseSmsReceived(_sms);
        }

        /// <summary>
        /// The same guarded hang-up as CLIP_Received, without raising an SMS.
        /// </summary>
        private void RING_Received(ATSerialModem.ATCommands.AT_RING aT_RING)
        {
            if (m_athSending)
                return;

            m_athSending = true;

            if (!this.SafeSendATCommand(new ATSerialModem.ATCommands.AT_ATH()))
            {
                m_logger.LogEvents(
                    new LoggingLib.LogWarningEvent("Impossibile rifiutare la chiamata.")
                );
            }

            m_athSending = false;
        }

        /// <summary>
        /// Uses SendATCommand, so a rejected delete throws to the caller, which ends the
        /// CMGL_Received loop.
        /// </summary>
        private void DeleteMessage(ushort index)
        {
            this.SendATCommand(new ATSerialModem.ATCommands.AT_CMGD(index));
        }

        #endregion

        /// <summary>
        /// Adds one to the referenced counter. At ulong.MaxValue the result is 0, since ulong
        /// arithmetic wraps by default.
        /// </summary>
        private static void IncreaseCounter(ref ulong counter)
        {
            if (counter + 1 > ulong.MaxValue)
                counter = 0;
            else
                counter++;
        }

        #endregion
    }
}
