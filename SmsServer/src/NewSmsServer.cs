/*
 * Runs the SMS server: from the parsed configuration it builds a logger, a database boundary, SIM
 * settings, gateways and commanders, then routes messages between them. A sending commander raises
 * SendSms, which queues the request with its commander and signals a manual-reset event; worker
 * threads started in Start wait on that event, dequeue, send through the round-robin sender and
 * report completion or failure back to that commander. SMS from receiver gateways go to the
 * combined commander receiver. Losing network registration disables a sender, and a modem that
 * fails while its link is connected is replaced by a restarted clone. Construct, then Start, then
 * Stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;

using LoggingLib;
using LoggingLib.Mysql;

using DatabaseLib;

using ATSerialModem;

using SmsServer.Communication;
using SmsServer.Commander;
using SmsServer.Configuration;
using SmsServer.Utility;
using SmsServer.Communication.CommunicationExceptions;
using SmsServer.Utility.Mail;


namespace SmsServer {
    /// <summary>
    /// Classe principale
    /// </summary>
    public class NewSmsServer {

        /// <summary>
        /// Sending gateways taken in turn; workers send through it, and its ModemStatus decides
        /// whether queued SMS may be dequeued.
        /// </summary>
        public RoundRobinNewISmsSender m_gwnRR;
        private List<ISmsReceiver> m_receiverGateways;
        private MultipleCommanderReceiver m_multiCommander;
        private List<ICommanderSender> m_senderCommanders;
        private ILogger m_logger;

        private DBBoundary m_db;

        private List<SimSettings> m_sims;

        /// <summary>
        /// Each SMS is paired with the commander that asked for it, so the result goes back to that
        /// commander; every access locks the queue itself.
        /// </summary>
        private Queue<KeyValuePair<ICommanderSender, EntitySms>> m_smsToSendQueue;
        private AsyncRunner m_asrSendLoopThreads;
        /// <summary>
        /// Manual reset, so while set it releases every waiting worker, not just one;
        /// CheckSendAvailable keeps it set only while the queue has items and the round robin is
        /// OK.
        /// </summary>
        private ManualResetEvent m_smsToSendEvent = null;
        /// <summary>
        /// Volatile so workers see the value written by Start and Stop without a lock; it is read
        /// only at the top of each loop iteration.
        /// </summary>
        private volatile bool m_smsLoopExit;

        
        public int QueueCount {
            get {
                // Same lock as the producers and the workers, so the count is never read
                // mid-update.
                lock (m_smsToSendQueue) {
                    return m_smsToSendQueue.Count;
                }
            }
        }

        public NewSmsServer(XmlConfigurationReader config) {
            // Logger and database come first because the round robin, the gateways and the
            // commanders are built with them.
            m_logger = ConfigReader.GetDBLogger(config.GlobalSettings);
            m_db = ConfigReader.GetDb(config.GlobalSettings);
            m_sims = ConfigReader.GetSims(config.SimConfig);

            m_receiverGateways = new List<ISmsReceiver>();
            m_senderCommanders = new List<ICommanderSender>();
            m_gwnRR = new RoundRobinNewISmsSender(m_logger);
            m_gwnRR.ModemStatusChanged += gwnRR_ModemStatusChanged;
            m_multiCommander = new MultipleCommanderReceiver();
            m_smsToSendQueue = new Queue<KeyValuePair<ICommanderSender, EntitySms>>();
            m_smsLoopExit = false;
            m_smsToSendEvent = new ManualResetEvent(false);

            foreach (var gatewayConfig in config.GatewayConfigs) {
                AddGateway(gatewayConfig);
            }

            foreach (var commanderConfig in config.CommanderConfig) {
                // Each commander gets its own SectionLogger over the main logger, with an empty
                // section name.
                ILogger logger = new SectionLogger(m_logger, "");
                ICommander commander = ConfigReader.GetCommander(commanderConfig, logger, m_db);
                // A commander that is both receiver and sender is registered in both roles.
                if (commander is ICommanderReceiver) {
                    m_multiCommander.Add((ICommanderReceiver)commander);
                }
                if (commander is ICommanderSender) {
                    ((ICommanderSender)commander).SendSms += new SendSmsDelegate(commander_SendSms);
                    m_senderCommanders.Add((ICommanderSender)commander);
                }
            }
        }

        /// <summary>
        /// Worker body; Start runs one per sender in the round robin, all sharing the queue and the
        /// event.
        /// </summary>
        private void SmsLoop(object state) {
            while (!m_smsLoopExit) {
                EntitySms sms = null;
                ICommanderSender commander = null;
                var tempKeyPair = new KeyValuePair<ICommanderSender, EntitySms>?();
                try {
                    // The manual-reset event can release several workers together, so the queue
                    // may already be empty by the time this one dequeues.
                    m_smsToSendEvent.WaitOne();

                    // The throw lands in the InvalidOperationException catch, where
                    // CheckSendAvailable resets the event, so the worker blocks instead of looping
                    // while the modems are not OK.
                    if (m_gwnRR.ModemStatus != ModemStatusValues.OK)
                        throw new InvalidOperationException();

                    lock (m_smsToSendQueue) {
                        // Dequeue on an empty queue also throws InvalidOperationException;
                        // resetting inside the same lock when the last item leaves keeps the event
                        // from staying set over an empty queue.
                        tempKeyPair = m_smsToSendQueue.Dequeue();
                        if (m_smsToSendQueue.Count == 0)
                            m_smsToSendEvent.Reset();
                    }

                    sms = tempKeyPair.Value.Value;
                    commander = tempKeyPair.Value.Key;

                    // commander_SendSms never queues a null member; the return ends this worker
                    // thread, not just the iteration.
                    if (sms == null || commander == null) {
                        Console.WriteLine("Dequeued null SMS!");
                        return;
                    }

                    Console.WriteLine("SMS dequeued." + sms.ToString().Replace("\n\r", " - "));
                    // Returns the number of parts sent; since sms is passed by ref, whatever
                    // instance the sender leaves in it is the one reported to SendComplete.
                    int parts = m_gwnRR.SendSms(ref sms);

                    commander.SendComplete(sms, parts);
                }
                catch (InvalidOperationException) {
                    // With the modem not OK or the queue empty this resets the event; otherwise it
                    // sets it again so work continues.
                    CheckSendAvailable();
                    Console.WriteLine("Impossibile effettuare il dequeue!");
                }
                catch (NoNetworkRegistrationException nex) {
                    // The handlers map the exception type to a FailureCause for the commander that
                    // queued the SMS; the specific types must stay above the general catch.
                    commander.SendFailed(sms, FailureCause.Network, nex);
                }
                catch (ModemNotConnectedException mex) {
                    commander.SendFailed(sms, FailureCause.Modem, mex);
                }
                catch (NetworkCongestionException netex) {
                    commander.SendFailed(sms, FailureCause.Network, netex);
                }
                catch (Exception ex) {
                    commander.SendFailed(sms, FailureCause.Unknown, ex);
                }
            }
        }

        /// <summary>
        /// Sets the event only when the queue has items and the round robin is OK, else resets it.
        /// Called after each enqueue, on each round-robin status change and after a failed dequeue;
        /// holding the queue lock keeps its check from interleaving with a worker's
        /// dequeue-and-reset.
        /// </summary>
        private void CheckSendAvailable() {
            lock (m_smsToSendQueue) {
                if (m_smsToSendQueue.Count > 0 && m_gwnRR.ModemStatus == ModemStatusValues.OK) {
                    m_smsToSendEvent.Set();
                    return;
                }
                m_smsToSendEvent.Reset();
            }
        }

        /// <summary>
        /// A gateway joins the round robin only if it sends and its SendEnabled is true at this
        /// point, and the receiver list if receiving of SMS or calls is enabled; it can join both.
        /// Status events are subscribed for every gateway.
        /// </summary>
        private void AddGateway(Object config) {
            ISmsGateway gateway = ConfigReader.GetGateway(m_logger, (Hashtable)config);
            gateway.ModemLinkStatusChanged += gateway_ModemLinkStatusChanged;
            gateway.ModemStatusChanged += gateway_ModemStatusChanged;
            gateway.NetStatusChanged += gateway_NetStatusChanged;

            if (gateway is ISmsSender && ((ISmsSender)gateway).SendEnabled) {
                m_gwnRR.Add((ISmsSender)gateway);
                if (gateway is NewModemSmsGateway)
                    (gateway as NewModemSmsGateway).USSDMessageReceived += new Action<object, int, string, int>(gateway_USSDMessageReceived);
            }
            if (gateway is ISmsReceiver) {
                if (((ISmsReceiver)gateway).ReceiveEnabled || ((ISmsReceiver)gateway).ReceiveCallEnabled) {
                    m_receiverGateways.Add((ISmsReceiver)gateway);
                    ((ISmsReceiver)gateway).SmsReceived += gateway_SmsReceived;
                }
            }
        }

        /// <summary>
        /// Only NewModemSmsGateway instances subscribe to this handler, so the cast holds; mode and
        /// encoding are not logged.
        /// </summary>
        void gateway_USSDMessageReceived(object sender, int mode, string message, int encoding) {
            String port = ((NewModemSmsGateway)sender).Port.PortName;
            m_logger.LogEvents(new LogInformationEvent("Ricevuto messaggio USSD su " + port + ": " + message));
        }

        public void Start() {
            // The round robin starts first so that its active modem count and statuses are current
            // for the calls below.
            m_gwnRR.Start();
            // One try wraps the whole loop, so an exception silently skips the calls on every
            // remaining gateway as well.
            try {
                for (int i = 0; i < m_gwnRR.ActiveModemsCount; i++) {
                    ISmsSender gw = m_gwnRR.GetSender(i);
                    if (gw is NewModemSmsGateway && gw.ModemStatus == ModemStatusValues.OK) {
                        ((NewModemSmsGateway)gw).MakeCall("*123#");
                        ((NewModemSmsGateway)gw).MakeCall("*123*32#");
                    }
                }
            }
            catch (Exception) {
            }
            // A receiver that fails to start is logged, reported by mail and dropped; i-- keeps
            // the index on the element that shifted into its place.
            for (int i = 0; i < m_receiverGateways.Count; i++) {
                ISmsReceiver gw = m_receiverGateways[i];
                try {
                    gw.Start();
                }
                catch (Exception ex) {
                    // Only a NewModemSmsGateway has a port to name.
                    m_logger.LogEvents(new LogNormalErrorEvent("Impossibile avviare il seguente gateway receiver " + gw.ToString() + " - " + (gw as NewModemSmsGateway)?.Port.PortName, ex));
                    m_receiverGateways.Remove(gw);
                    i--;

                    AlertMail mail = new AlertMail();
                    mail.Send("Impossibile avviare il seguente gateway receiver " + gw.ToString() + " - " + (gw as NewModemSmsGateway)?.Port.PortName);
                }
            }
            m_smsLoopExit = false;
            m_asrSendLoopThreads = new AsyncRunner();
            // avvio un thread per ogni modem attivo
            for (int i = 0; i < m_gwnRR.Count; ++i) {
                // The count covers every sender in the round robin, not only active ones; SmsLoop
                // never reads the Object argument.
                m_asrSendLoopThreads.AsyncStart(SmsLoop, new Object());
            }
            // Runs after the receivers start, because only gateways in Started status get a
            // number.
            UpdateTelephoneNumber(m_receiverGateways);

            // Commanders start last, once the worker threads and receivers are running.
            m_multiCommander.Start();
            foreach (var commander in m_senderCommanders) {
                commander.Start();
            }
        }

        /// <summary>
        /// Needs a prior Start, since the runner is created there. A worker blocked on the event
        /// sees the exit flag only after the event is next set; the two-second pause comes before
        /// the runner is disposed.
        /// </summary>
        public void Stop() {
            m_gwnRR.Stop();
            m_smsLoopExit = true;
            Thread.Sleep(2000);
            m_asrSendLoopThreads.Dispose();
            foreach (var gateway in m_receiverGateways) {
                gateway.Stop();
            }
            m_multiCommander.Stop();
            foreach (var commander in m_senderCommanders) {
                commander.Stop();
            }
        }

        /// <summary>
        /// For each SIM, every Started gateway whose non-empty ModemID equals the SIM's ID gets
        /// that SIM's number; if several SIMs share an ID, the last one wins. Items are cast to
        /// ISmsGateway, so the collection must hold only gateways.
        /// </summary>
        private void UpdateTelephoneNumber(IEnumerable gatewayCollection) {
            foreach (SimSettings sim in m_sims) {
                foreach (ISmsGateway gateway in gatewayCollection) {
                    if (gateway.Status == StatusValues.Started && gateway.ModemID != "") {
                        if (gateway.ModemID == sim.ID) {
                            // CallToSms is set only when receive-call is enabled and the SIM
                            // defines a call-service text; any other modem gateway that matches
                            // has it cleared.
                            gateway.ModemPhoneNumber = sim.Number;
                            if (gateway is NewModemSmsGateway && ((ISmsReceiver)gateway).ReceiveCallEnabled && sim.CallService != "") {
                                ((NewModemSmsGateway)gateway).CallToSms = true;
                                ((NewModemSmsGateway)gateway).CallToSmsText = sim.CallService;
                            }
                            else if (gateway is NewModemSmsGateway)
                                ((NewModemSmsGateway)gateway).CallToSms = false;
                        }
                    }
                }
            }
        }

        #region Eventi

        /*
         * Quando un commanderSender chiede la spedizione di un SMS,
         * si inserisce l'SMS nella coda e si fa la pulse.  
         */
        private void commander_SendSms(ICommanderSender sender, EntitySms sms) {
            // A null sender or SMS is rejected with an exception thrown back to the commander
            // raising the event, and nothing is queued.
            if (!(sms != null && sender != null))
                throw new Exception();

            lock (m_smsToSendQueue) {
                m_smsToSendQueue.Enqueue(new KeyValuePair<ICommanderSender, EntitySms>(sender, sms));
                Console.WriteLine("SMS enqueued." + sms.ToString().Replace("\n\r", " - "));
            }
            // Called after the lock is released; it takes the lock itself.
            CheckSendAvailable();
        }

        private void gateway_SmsReceived(EntitySms sms) {
            m_logger.LogEvents(new LogInformationEvent("Messaggio in ricezione: " + sms.Mittente + " - " + sms.Testo));
            // Passed by ref, so the commander receiver may replace the instance.
            m_multiCommander.SmsReceived(ref sms);
        }

        /* 
         * Per impostare se un gateway è abilitato all'invio o meno in base allo stato del 
         * network status
         * */
        private void gateway_NetStatusChanged(object sender, object status) {
            // The round robin itself is skipped, so only individual senders are toggled;
            // Registered enables sending and any other status disables it.
            if (sender is ISmsSender && !(sender is RoundRobinNewISmsSender)) {
                if (NetworkStatusValues.Registered != (NetworkStatusValues)status) {
                    ((ISmsSender)sender).SendEnabled = false;
                    m_logger.LogEvents(new LogWarningEvent("Il gateway " + sender.ToString() + " non è registrato alla rete ed è stato disabilitato"));
                }
                else {
                    ((ISmsSender)sender).SendEnabled = true;
                    m_logger.LogEvents(new LogInformationEvent("Il gateway " + sender.ToString() + " è registrato alla rete ed è stato abilitato"));
                }
            }
        }

        /* Per il riavvio/eliminazione di un gateway in caso di disconnessione */
        private void gateway_ModemStatusChanged(object sender, object status) {
            ISmsGateway gateway = (ISmsGateway)sender;

            // A KO arriving after the link is no longer connected is not handled here.
            if ((ModemStatusValues)status == ModemStatusValues.KO && gateway.ModemLinkStatus == ModemLinkStatusValues.Connected) {
                //errore del modem, riavvio del gateway
                m_logger.LogEvents(new LogNormalErrorEvent("Il gateway " + sender.ToString() + " è morto."));
                // On success gateway refers to the restarted clone; sender is still the old
                // instance, which is disposed below either way.
                if (RefreshGateway(ref gateway))
                    m_logger.LogEvents(new LogInformationEvent("Il gateway " + gateway.ToString() + " è stato riavviato correttamente in seguito alla morte."));
                else
                    m_logger.LogEvents(new LogFatalErrorEvent("Il gateway " + sender.ToString() + " non è più funzionante ed è stato eliminato."));
                ((ISmsGateway)sender).Dispose();
            }
        }

        private void gateway_ModemLinkStatusChanged(object sender, object status) {
        }
        
        /// <summary>
        /// Rechecks availability, so workers wake when the round robin returns to OK and block when
        /// it leaves OK.
        /// </summary>
        private void gwnRR_ModemStatusChanged(object sender, object status) {
            ModemStatusValues s = (ModemStatusValues)status;
            m_logger.LogEvents(new LogDebugEvent("Round robin status changed: " + s));
            Console.WriteLine("Round robin status changed: " + s);
            CheckSendAvailable();
            // With the round robin started and no active modem left, the exception is logged and
            // thrown back to whatever raised the status event.
            if (m_gwnRR.Status == StatusValues.Started && m_gwnRR.ActiveModemsCount == 0) {
                Exception ex = new NoGatewayAvailableException();
                m_logger.LogEvents(new LogFatalErrorEvent("Nessun gatway attivo per l'invio", ex));
                throw ex;
            }
        }
        #endregion

        /*
         * Per riavviare un gateway (true) oppure eliminarlo dall'invio e ricezione degli sms (false).
         */
        private bool RefreshGateway(ref ISmsGateway gateway) {
            bool gatewayInviiRestarted = false;
            bool gatewayReceiveRestarted = false;
            // Kept for the receiver lookup, because gateway may already point to the clone.
            ISmsGateway gatewayOriginale = gateway;

            if (gateway is ISmsSender && m_gwnRR.Contains((ISmsSender)gateway)) {
                ISmsSender sender = (ISmsSender)gateway;
                m_gwnRR.Remove(sender);
                gatewayInviiRestarted = RestartGateway(ref gateway);
                if (gatewayInviiRestarted)
                    m_gwnRR.Add((ISmsSender)gateway);
                else {
                    // The dead gateway leaves the receivers too, since it is disposed.
                    if (gateway is ISmsReceiver)
                        m_receiverGateways.Remove((ISmsReceiver)gateway);
                    return gatewayInviiRestarted;
                }
            }

            if (gatewayOriginale is ISmsReceiver && m_receiverGateways.Contains((ISmsReceiver)gatewayOriginale)) {
                ISmsReceiver receiver = (ISmsReceiver)gatewayOriginale;
                m_receiverGateways.Remove(receiver);
                // A clone made by the send-side restart is reused here, not restarted a second
                // time.
                if (!gatewayInviiRestarted) {
                    gatewayReceiveRestarted = RestartGateway(ref gateway);
                }
                if (gatewayInviiRestarted || gatewayReceiveRestarted)
                    m_receiverGateways.Add((ISmsReceiver)gateway);
            }
            return gatewayInviiRestarted || gatewayReceiveRestarted;
        }

        /* 
         * Restart effettivo del gateway.
         */
        private bool RestartGateway(ref ISmsGateway gateway) {
            StatusValues statoOriginale = gateway.Status;
            m_logger.LogEvents(new LogInformationEvent("Riavvio del gateway " + gateway.ToString() + " in corso ..."));
            try {
                gateway.Stop();
            }
            catch (Exception) {
                m_logger.LogEvents(new LogWarningEvent("Non è stato possibile arrestare il gateway " + gateway.ToString()));
            }
            try {
                ISmsGateway nuovoGateway = (ISmsGateway)gateway.Clone();
                Thread.Sleep(10000);
                nuovoGateway.Start();
                if (statoOriginale == StatusValues.Stopped)
                    nuovoGateway.Stop();
                gateway = nuovoGateway;
                m_logger.LogEvents(new LogInformationEvent("Il gateway " + gateway.ToString() + " è stato riavviato"));
                return true;
            }
            catch (Exception ex) {
                m_logger.LogEvents(new LogNormalErrorEvent("Il gateway " + gateway.ToString() + " non è funzionante e non è stato possibile riavviarlo", ex));
                return false;
            }
        }

    }
}
