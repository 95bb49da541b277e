/*
 * Presents several ISmsSender gateways as one ISmsSender and sends each SMS through the
 * best-ranked, least-used gateway. Gateways sit in a whitelist, which is eligible for sending, or
 * a blacklist. A modem moves to the blacklist when its asynchronous start fails or when it reports
 * KO or Unknown while running. A periodic timer callback restarts blacklisted modems and moves
 * back the ones that succeed. Status events from each whitelisted gateway run CheckModemStatus,
 * which folds all whitelist states into one combined ModemStatus that gates Start and SendSms.
 * Where both lists are locked, m_BlackList is taken before m_WhiteList.
 */
using System;
using LoggingLib;
using System.Collections.Generic;
using SmsServer.Communication.CommunicationExceptions;
using System.Collections;
using SmsServer.Utility;
using System.Threading;
namespace SmsServer.Communication
{
    /// <summary>
    /// Round Robin di gateway.
    /// La coda è aggiornata in pushpull
    /// </summary>
    public class RoundRobinNewISmsSender : ISmsSender
    {
        /// <summary>
        /// Intervallo in millisecondi con cui viene effettuato il controllo sul timer.
        /// </summary>
        private const int BLACKLIST_TIMEOUT = 5000;
        /// <summary>
        /// When false, SendSms refuses every message; Start and Stop leave it unchanged.
        /// </summary>
        private bool m_SendEnabled;
        /// <summary>
        /// Counts only sends whose gateway call returned, and is incremented under the whitelist
        /// lock.
        /// </summary>
        private ulong m_SmsSent;        
        //Gateways
        private volatile StatusValues m_status;
        /// <summary>
        /// Gateways eligible for sending; AddGateway attaches this object's status handlers to each
        /// one. It is mutated and sorted under its own lock.
        /// </summary>
        private List<ISmsSender> m_WhiteList;
        /// <summary>
        /// Gateways whose start failed or that reported KO or Unknown; BlackListCheck retries them.
        /// </summary>
        private List<ISmsSender> m_BlackList;
        /// <summary>
        /// Created disarmed, and armed with a BLACKLIST_TIMEOUT period only by a successful Start
        /// or by a blacklist pass that ends while Started.
        /// </summary>
        private Timer m_BlackListTimer;
        //Logger
        private ILogger m_Logger;

        /// <summary>
        /// Combined modem state written by CheckModemStatus and Stop; exposed as ModemStatus.
        /// </summary>
        private volatile ModemStatusValues m_RrStatus;
        /// <summary>
        /// Combined network state, used only to suppress repeated NetStatusChanged events; the
        /// NetworkStatus property does not read it.
        /// </summary>
        private volatile NetworkStatusValues m_RrNetworkStatus;

        private AsyncRunner m_asrModemsStart;
        /// <summary>
        /// Modem starts still pending during Start; the completion and error handlers each
        /// decrement it once while Status is Starting.
        /// </summary>
        private int m_modems_to_start;

        /// <summary>
        /// Ranks gateways for SendSms, with OK and Registered first, then OK only, then the rest.
        /// Gateways with identical modem and network status are ordered by SmsSent, fewest first.
        /// Example: A is OK/Registered with 10 sent and B is OK/Registered with 3 sent; 10 - 3 = 7
        /// &gt; 0, so B sorts ahead of A.
        /// </summary>
        private class SmsSenderUsageComparer : IComparer<ISmsSender>
        {
            public int Compare(ISmsSender x, ISmsSender y)
            {
                if (x.ModemStatus == y.ModemStatus && x.NetworkStatus == y.NetworkStatus)
                    return (int)(x.SmsSent - y.SmsSent);
                if (x.ModemStatus == ModemStatusValues.OK && x.NetworkStatus == NetworkStatusValues.Registered)
                    return -1;
                if (y.ModemStatus == ModemStatusValues.OK && y.NetworkStatus == NetworkStatusValues.Registered)
                    return 1;
                if (x.ModemStatus == ModemStatusValues.OK)
                    return -1;
                if (y.ModemStatus == ModemStatusValues.OK)
                    return 1;
                // Two gateways that both lack an OK modem but differ in status compare as equal.
                return 0;
            }
        }

        public RoundRobinNewISmsSender()
            : this(new LoggingLib.Dummy.DummyLogger())
        {
        }

        /// <summary>
        /// Begins Stopped, with the combined modem state Unknown and the network state
        /// Unregistered.
        /// </summary>
        public RoundRobinNewISmsSender(ILogger logger)
        {
            m_SendEnabled = true;
            m_status = StatusValues.Stopped;
            m_RrStatus = ModemStatusValues.Unknown;
            m_RrNetworkStatus = NetworkStatusValues.Unregistered;
            
            m_SmsSent = 0;

            m_WhiteList = new List<ISmsSender>();
            m_BlackList = new List<ISmsSender>();
            
            // Due time and period are both Infinite, so BlackListCheck does not fire until Start
            // arms the timer.
            m_BlackListTimer = new Timer(BlackListCheck, null, Timeout.Infinite, Timeout.Infinite);
            
            m_Logger = logger;

            m_asrModemsStart = new AsyncRunner();
            m_asrModemsStart.ActionComplete += new Action<object>(m_asrModemsStart_ActionComplete);
            m_asrModemsStart.ErrorReceived += new Action<object, Exception>(m_asrModemsStart_ErrorReceived);
        }

        /// <summary>
        /// A failed start still decrements the pending counter, so the wait loop in Start can end.
        /// The modem is blacklisted whatever the current Status.
        /// </summary>
        private void m_asrModemsStart_ErrorReceived(object sender, Exception error)
        {
            if(Status == StatusValues.Starting)
                Interlocked.Decrement(ref m_modems_to_start);
            SwitchToBlacklist((ISmsSender)sender);
        }

        /// <summary>
        /// Completions that arrive outside Starting leave the counter unchanged.
        /// </summary>
        private void m_asrModemsStart_ActionComplete(object modem)
        {
            if (Status == StatusValues.Starting)
                Interlocked.Decrement(ref m_modems_to_start);
        }

        /// <summary>
        /// Funzione chiamata per il controllo dei modem in blacklist.
        /// </summary>
        private void BlackListCheck(object state)
        {
            // The lock is held for the whole pass, so Stop, which takes the same lock to disarm
            // the timer, waits for a running pass. SwitchToBlacklist and RemoveGateway also
            // serialize with the pass.
            lock (m_BlackList)
            {
                if (m_BlackList.Count == 0) return;
                // The timer is disarmed for the whole pass so that a slow modem Start cannot
                // overlap the next callback. It is re-armed after the loop, unless Stop came
                // meanwhile.
                m_BlackListTimer.Change(Timeout.Infinite, Timeout.Infinite);
                
                for (int i = 0; i < m_BlackList.Count; i++)
                {
                    ISmsSender bl_sender = m_BlackList[i];
                    try
                    {
                        // A modem is moved only if Start succeeds. AddGateway attaches its event
                        // handlers again, and the combined status is then evaluated with it.
                        bl_sender.Start();
                        m_BlackList.Remove(bl_sender);
                        // The next modem has slid into slot i.
                        i--;
                        // This runs inside the blacklist lock and takes the whitelist lock, which
                        // matches the lock order used in RemoveGateway.
                        AddGateway(bl_sender);
                        CheckModemStatus();
                        m_Logger.LogEvents(new LogInformationEvent("Il gateway " + bl_sender.ModemID + " è stato spostato nella whitelist"));
                    }
                    catch (Exception)
                    {
                        // A modem whose restart failed stays in the blacklist and is stopped, so
                        // the next pass starts it from a stopped state. Errors from Stop are
                        // ignored.
                        try
                        {
                            bl_sender.Stop();
                        }
                        catch (Exception) { }
                    }
                }

                // The timer is re-armed only while Started; during Stopping or Stopped it stays
                // idle.
                if (Status == StatusValues.Started)
                    m_BlackListTimer.Change(BLACKLIST_TIMEOUT, BLACKLIST_TIMEOUT);
            }
        }

        /// <summary>
        /// Funzione chiamata per lo spostamento di un modem nella blacklist.
        /// </summary>
        protected void SwitchToBlacklist(ISmsSender sender)
        {
            // Detaching the handlers first means the stopping modem's own status events no longer
            // reach this object.
            RemoveGateway(sender);
            try
            {
                // Errors from Stop are ignored, and the modem is blacklisted either way.
                sender.Stop();
            }
            catch (Exception) { }

            lock (m_BlackList)
                m_BlackList.Add(sender);

            m_Logger.LogEvents(new LogWarningEvent("Il gateway " + sender.ModemID + " è stato spostato in blacklist"));
        }
        
        //Funzioni che ogni modem di RR chiama all'evento
        private void sender_NetStatusChanged(object sender, object status)
        {
            // Every event is written to the console, including those that arrive before the round
            // robin is Started.
            Console.WriteLine(string.Format("Modem {0} - status {1}",
                ((NewModemSmsGateway)sender).ModemID,
                status.ToString()));
            // Events during Starting or Stopping are ignored, because Start evaluates the combined
            // status itself once all modems have reported.
            if (Status != StatusValues.Started)
                return;
            CheckModemStatus();
        }
        
        private void sender_ModemStatusChanged(object sender, object status)
        {            
            Console.WriteLine(string.Format("Modem {0} - status {1}",
                ((NewModemSmsGateway)sender).ModemID,
                status.ToString()));
            if (Status != StatusValues.Started)
                return;
            //spostamento modem in black list in caso di errore
            if((ModemStatusValues)status == ModemStatusValues.KO 
                || (ModemStatusValues)status == ModemStatusValues.Unknown)
            {
                // Only a whitelisted gateway is moved; a gateway already in the blacklist stays
                // where it is.
                if(m_WhiteList.Contains((ISmsSender)sender))
                    SwitchToBlacklist((ISmsSender)sender);
            }
            // Reevaluated after a possible removal, so the combined state excludes the blacklisted
            // modem.
            CheckModemStatus();
        }

        /// <summary>
        /// Folds all whitelist states into one result. The first gateway that is OK and Registered
        /// ends the scan and yields OK/Registered. Otherwise OK and Busy overwrite each other, and
        /// KO is taken only while nothing else has been seen.
        /// </summary>
        private void CheckModemStatus()
        {
            ModemStatusValues res = ModemStatusValues.Unknown; //default
            NetworkStatusValues netstatus = NetworkStatusValues.Unknown;
            // Serializes evaluations triggered by concurrent modem events; the whitelist snapshot
            // is copied under its own lock so that sorting or removal cannot disturb the
            // iteration.
            lock (this)
            { //se modem_ok e network_status=reg torna ok e reg
                //Controlla lo status di tutti gli smsgateway aggiunti all'rr.
                ISmsSender[] senders;
                lock (m_WhiteList)
                    senders = m_WhiteList.ToArray();
                foreach (ISmsSender sender in senders)
                {
                    switch (sender.ModemStatus)
                    {
                        case ModemStatusValues.OK:
                            if (sender.NetworkStatus == NetworkStatusValues.Registered)
                            {
                                this.RaiseModemStatusChanged(ModemStatusValues.OK);
                                this.RaiseNetworkStatusChanged(NetworkStatusValues.Registered);
                                return;
                            }
                            res = ModemStatusValues.OK;                            
                            break;
                        case ModemStatusValues.Busy:
                            res = ModemStatusValues.Busy;
                            break;
                        case ModemStatusValues.KO:
                            if (res == ModemStatusValues.Unknown) res = ModemStatusValues.KO;
                            break;
                        case ModemStatusValues.Unknown:
                            break;
                        case ModemStatusValues.NoSim:
                            break;
                    }

                    // Unregistered replaces any earlier value, while Error only replaces an
                    // earlier Unregistered. Example: [Unregistered, Error] gives Error, [Error,
                    // Unregistered] gives Unregistered, and [Error] alone stays Unknown.
                    if (sender.NetworkStatus != NetworkStatusValues.Unknown && netstatus != NetworkStatusValues.Registered)
                        switch (sender.NetworkStatus)
                        {
                            case NetworkStatusValues.Registered:
                                break;
                            case NetworkStatusValues.Unregistered:
                                netstatus = sender.NetworkStatus;
                                break;
                            case NetworkStatusValues.Error:
                                if (netstatus == NetworkStatusValues.Unregistered) netstatus = sender.NetworkStatus;
                                break;
                            case NetworkStatusValues.Unknown:
                                break;
                        }
                }
            }
            // No gateway was both OK and Registered, so none can send, and an OK result is
            // reported as Busy. Example: [KO, OK/Unregistered] gives KO, then OK, and finally
            // Busy.
            if (res == ModemStatusValues.OK) res = ModemStatusValues.Busy;
            this.RaiseModemStatusChanged(res);
            this.RaiseNetworkStatusChanged(netstatus);
        }
        
        /// <summary>
        /// Link status events are subscribed but have no effect.
        /// </summary>
        private void sender_ModemLinkStatusChanged(object sender, object status)
        {   }

        #region implementazione di ISmsSender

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
        /// Numero totale di SMS inviati
        /// </summary>
        public ulong SmsSent
        {
            get
            {
                return m_SmsSent;
            }
        }
        /// <summary>
        /// Invia il messaggio utilizzando il primo modem attivo
        /// </summary>
        /// <param name="sms"></param>
        /// <returns></returns>
        public int SendSms(ref EntitySms sms)
        {
            // Checks run cheapest first: the enabled flag, an empty whitelist, the combined state,
            // and then the top-ranked gateway.
            if (!m_SendEnabled)
                throw new NoGatewayAvailableException("Send is disabled!");
            
            if (m_WhiteList.Count < 1)
                throw new NoGatewayAvailableException("No available gateway.");
            

            //Il gateway che riceve la richiesta prima di questo controllo deve chiamare l'sms_status
            if (ModemStatus != ModemStatusValues.OK)
                throw new ModemNotReadyException();
            
            ISmsSender best;
            lock (m_WhiteList)
            {
                // Sorting in place reorders the list that GetSender indexes into.
                m_WhiteList.Sort(new SmsSenderUsageComparer());
                best = m_WhiteList[0];
            }
            
            // The combined state may be stale; this check refuses the send if even the top-ranked
            // gateway is not OK and Registered.
            if (best.ModemStatus != ModemStatusValues.OK || best.NetworkStatus != NetworkStatusValues.Registered)
                throw new NoGatewayAvailableException("No available gateway.");

            try
            {
                int ret = best.SendSms(ref sms);
                // An exception from the gateway skips the increment and propagates to the caller.
                lock (m_WhiteList)
                    m_SmsSent++;
                return ret;
            }
            catch (Exception e) { throw e; }
        }

        public event StatusChanged NetStatusChanged;

        public event StatusChanged ModemLinkStatusChanged;

        public event StatusChanged ModemStatusChanged;

        /// <summary>
        /// Returns Registered regardless of the combined network state.
        /// </summary>
        public NetworkStatusValues NetworkStatus { get { return NetworkStatusValues.Registered; }}       

        public ModemLinkStatusValues ModemLinkStatus { get { return ModemLinkStatusValues.Connected; } }

        public ModemStatusValues ModemStatus { get { return m_RrStatus; } }

        public StatusValues Status { get { return m_status; } }

        public string ModemID { get { throw new NotImplementedException(); } }

        public PhoneNumber ModemPhoneNumber { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        /// <summary>
        /// Starts all whitelisted modems in parallel and then blocks until each has finished or
        /// failed. It ends Started only if the combined status is then OK; otherwise it calls Stop
        /// and returns without throwing.
        /// </summary>
        public void Start()
        {
            RaiseStatusChanged(StatusValues.Starting);
            try
            {
                // The counter is set before any start is launched, so every launched modem
                // decrements a value that already counts it.
                m_modems_to_start = m_WhiteList.Count;
                // A copy, because a modem that fails at once leaves the whitelist meanwhile.
                foreach (ISmsSender modem in m_WhiteList.ToArray())
                    m_asrModemsStart.AsyncStart(new AsyncRunner.OneParamFunction(StartModem), modem);
                // Polls every 500 ms until every launched start has completed or failed.
                while (m_modems_to_start > 0)
                    Thread.Sleep(500);

                // Failed modems are already blacklisted at this point, so the evaluation covers
                // only modems that started.
                CheckModemStatus();
                if (ModemStatus == ModemStatusValues.OK)
                {
                    m_BlackListTimer.Change(BLACKLIST_TIMEOUT, BLACKLIST_TIMEOUT);
                    RaiseStatusChanged(StatusValues.Started);
                }
                else
                {
                    // No gateway was OK and Registered, so every modem is stopped and Status ends
                    // as Stopped.
                    Stop();
                    return;
                }
            }
            catch (ThreadAbortException taex)
            {
                // An aborted start sets Status to Stopped without stopping the modems, then
                // rethrows.
                RaiseStatusChanged(StatusValues.Stopped);
                throw taex;
            }
        }

        /// <summary>
        /// Stops every gateway in both lists, resets the combined state to Unknown and ends
        /// Stopped, whether or not a modem fails to stop.
        /// </summary>
        public void Stop()
        {
            RaiseStatusChanged(StatusValues.Stopping);
            // The timer is disarmed first, after any running blacklist pass, so that no pass can
            // restart modems while they are being stopped.
            lock (m_BlackList)
                m_BlackListTimer.Change(Timeout.Infinite, Timeout.Infinite);
            try
            {
                // Every modem is stopped even when one fails; the last error is rethrown below.
                Exception stopError = null;
                for (int i = 0; i < m_WhiteList.Count; i++)
                {
                    try { m_WhiteList[i].Stop(); }
                    catch (Exception e) { stopError = e; }
                }
                for (int i = 0; i < m_BlackList.Count; i++)
                {
                    try { m_BlackList[i].Stop(); }
                    catch (Exception e) { stopError = e; }
                }
                if (stopError != null)
                    throw stopError;
            }
            catch (Exception e)
            {
                // The combined state and Status are reset even when a modem fails to stop, before
                // the error is rethrown.
                RaiseModemStatusChanged(ModemStatusValues.Unknown);
                RaiseStatusChanged(StatusValues.Stopped);
                throw e;
            }
            // With the combined state Unknown, SendSms throws ModemNotReadyException until the
            // next successful Start.
            RaiseModemStatusChanged(ModemStatusValues.Unknown);
            RaiseStatusChanged(StatusValues.Stopped);
        }

        /// <summary>
        /// Runs on the AsyncRunner for one modem; any exception from Start is rethrown to the
        /// caller.
        /// </summary>
        private void StartModem(object modem)
        {
            try
            {
                ISmsSender sender = (ISmsSender)modem;
                sender.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //funzioni di ausilio per raise degli eventi
        private void RaiseStatusChanged(StatusValues statusValues)
        {
            // Only stores the new state; no event is raised for Status changes.
            if (m_status != statusValues)
            {
                m_status = statusValues;
            }
        }
        
        private void RaiseModemStatusChanged(ModemStatusValues newState)
        {
            // The state is stored also when there is no subscriber, because Start and SendSms
            // both depend on ModemStatus.
            if (m_RrStatus == newState)
                return;
            m_RrStatus = newState;
            if (ModemStatusChanged != null)
                ModemStatusChanged(this, newState);
        }
        
        /// <summary>
        /// NetStatusChanged is raised only when the value differs from the last one stored.
        /// </summary>
        private void RaiseNetworkStatusChanged(NetworkStatusValues lastNetState)
        {
            if (m_RrNetworkStatus == lastNetState)
                return;
            m_RrNetworkStatus = lastNetState;
            if (NetStatusChanged != null)
                NetStatusChanged(this, lastNetState);
        }

        #endregion

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        public object Clone()
        {
            throw new NotImplementedException();
        }

        public void Add(ISmsSender item)
        {
            // A started round robin takes only started gateways, as its blacklist pass does.
            if (Status != StatusValues.Stopped && item.Status == StatusValues.Stopped)
                throw new CommunicationException("Impossibile aggiungere gateway quando il round robin è avviato.");
            // Adding a gateway that is already whitelisted is ignored by AddGateway, but the debug
            // event is still logged.
            AddGateway(item);
            m_Logger.LogEvents(new LogDebugEvent("Aggiunto nuovo sms gateway:" + item.ToString()));
        }

        /// <summary>
        /// The Contains check makes adding idempotent, so handlers are never attached twice to the
        /// same gateway.
        /// </summary>
        private void AddGateway(ISmsSender item)
        {
            lock (m_WhiteList)
            {
                if (m_WhiteList.Contains(item))
                    return;

                m_WhiteList.Add(item);
                item.ModemLinkStatusChanged += new StatusChanged(sender_ModemLinkStatusChanged);
                item.ModemStatusChanged += new StatusChanged(sender_ModemStatusChanged);
                item.NetStatusChanged += new StatusChanged(sender_NetStatusChanged);
            }
        }

        /// <summary>
        /// Detaches handlers and removes each gateway from whichever list holds it; no gateway is
        /// stopped.
        /// </summary>
        public void Clear()
        {
            foreach(ISmsSender sender in m_WhiteList.ToArray())
                RemoveGateway(sender);
            foreach(ISmsSender sender in m_BlackList.ToArray())
                RemoveGateway(sender);
            
            //Svuota la white list
            lock (m_WhiteList)
                m_WhiteList.Clear();

            m_Logger.LogEvents(new LogDebugEvent("Svuotata la lista gateway."));
        }
        
        /// <summary>
        /// Unsubscribing with new delegates works because delegates compare equal by target and
        /// method. Returns true if the item was found in either list.
        /// </summary>
        private bool RemoveGateway(ISmsSender item)
        {
            try
            {
                item.ModemLinkStatusChanged -= new StatusChanged(sender_ModemLinkStatusChanged);
                item.ModemStatusChanged -= new StatusChanged(sender_ModemStatusChanged);
                item.NetStatusChanged -= new StatusChanged(sender_NetStatusChanged);
            }
            catch (Exception)
            {
                //non sono interessato a stampare
            }
            // Blacklist first, then whitelist: the order BlackListCheck takes them in.
            lock (m_BlackList)
                lock (m_WhiteList)
                    return m_WhiteList.Remove(item) || m_BlackList.Remove(item);
        }
        
        public bool Contains(ISmsSender item)
        {
            // Reads both lists without taking their locks.
            return m_WhiteList.Contains(item) || m_BlackList.Contains(item);
        }
        
        public int Count
        {
            get
            {
                // Includes blacklisted gateways; ActiveModemsCount counts only whitelisted ones.
                return m_WhiteList.Count+m_BlackList.Count;
            }
        }
        
        public int ActiveModemsCount
        {
            get
            {
                return m_WhiteList.Count;
            }
        }
        
        /// <summary>
        /// Whitelist entries come first, then blacklist entries. Example: with 2 whitelisted and 1
        /// blacklisted gateway, i = 2 returns m_BlackList[0]. Whitelist order changes with every
        /// SendSms sort.
        /// </summary>
        public ISmsSender GetSender(int i)
        {
            if (i > this.Count - 1 || i < 0)
                throw new IndexOutOfRangeException();

            if(i < m_WhiteList.Count)
                return m_WhiteList[i];
            else
                return m_BlackList[i-m_WhiteList.Count];
        }
        
        /// <summary>
        /// The gateway is detached and removed but not stopped.
        /// </summary>
        public bool Remove(ISmsSender item)
        {
            return RemoveGateway(item);
        }
        
    }
}
