/*
 * Tests the SMS server end to end. ServerFixture starts a NewSmsServer from a copy of the sample
 * configuration, with the modem on a ModemStandIn link, the SMS tables emptied, and an
 * HttpListener on port 18091 that records each URL the server calls. SmsServerTests share one
 * fixture and drive it from outside: rows inserted in sms_uscita, HTTP requests on port 18090, and
 * files dropped in the modem spool for received SMS, calls, send errors and registration changes.
 * Results are checked by polling the database, last_log and the spool's sent file.
 * SupervisionTests build their own fixture on other COM numbers because they stop or remove the
 * modem; the remaining classes run Main, the configuration reader, WebCommanderSender and the
 * gateway classes on their own.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Net;
using System.Threading;

using ATSerialModem.Sms;
using DatabaseLib;
using SmsServer;
using SmsServer.Commander;
using SmsServer.Commander.Web;
using SmsServer.Communication;
using SmsServer.Configuration;
using Xunit;

namespace Tests.SmsServer
{
    // NewSmsServer built as Main builds it from the shipped sample configuration (only its COM port and
    // HTTP ports moved), against MariaDB and the modem stand-in; the web receiver's calls land in Called.
    // The helpers poll, since the server works on its own threads.
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// IMSI and IMEI are handed to the modem. SIM is the sender the tests expect in mittente
        /// once a row is sent.
        /// </summary>
        public const string IMSI = "222015555000001", IMEI = "356938035643809", SIM = "+393330000001";
        /// <summary>
        /// Set one second back, so log rows written right at start-up still pass Logged's Data
        /// &gt;= ? filter.
        /// </summary>
        public readonly DateTime Started = DateTime.Now.AddSeconds(-1);
        /// <summary>
        /// Not readonly: the blacklist test replaces the modem with a new one on the same COM port.
        /// </summary>
        internal ModemStandIn StandIn;
        public readonly DBBoundary Db = new DBBoundary(DBBoundary.GetStringConnection("localhost", "smsserver", "smsserver", "smsserver"));
        /// <summary>
        /// Lets tests wait for a recorded call with a timeout through TryTake.
        /// </summary>
        public readonly BlockingCollection<string> Called = new BlockingCollection<string>();
        public readonly NewSmsServer Server;
        readonly HttpListener m_receiver = new HttpListener();

        /// <summary>
        /// Walks up from the base directory until it finds the sample configuration, then writes a
        /// temp copy with only the port settings changed. For example, com 45 turns "&gt;COM3&lt;"
        /// into "&gt;COM45&lt;"; 8090 becomes 18090 (the server's own listener) and 8091 becomes
        /// 18091 (the receiver here).
        /// </summary>
        public static string Config(int com)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SmsServer/SmsServer.config.xml")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string path = Path.Combine(Path.GetTempPath(), "smsserver-com" + com + ".xml");
            File.WriteAllText(path, File.ReadAllText(Path.Combine(root, "SmsServer/SmsServer.config.xml"))
                .Replace(">COM3<", ">COM" + com + "<").Replace(":8090/", ":18090/").Replace(":8091/", ":18091/"));
            return path;
        }

        /// <summary>
        /// The shared fixture uses COM43, which the USSD test expects in the log line.
        /// </summary>
        public ServerFixture() : this(43) { }

        internal ServerFixture(int com)
        {
            // The modem is started first, so its port exists when the server starts.
            StandIn = new ModemStandIn(com, IMSI, IMEI);
            Db.Connect();
            // Empties the SMS tables, so counts start from zero. last_log is not emptied, which is
            // why Logged also filters on Started.
            foreach (string table in new[] { "sms_uscita", "sms_entrata", "numeri_non_autorizzati" })
                Db.ExecuteSQL("DELETE FROM " + table);
            m_receiver.Prefixes.Add("http://127.0.0.1:18091/");
            m_receiver.Start();
            // Records each request path and closes the response. Dispose closes the listener,
            // GetContext then throws, and the catch ends the thread.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = m_receiver.GetContext();
                        Called.Add(context.Request.Url.PathAndQuery);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();

            XmlConfigurationReader config = new XmlConfigurationReader(Config(com));
            config.ReadConfiguration();
            Server = new NewSmsServer(config);
            Server.Start();
        }

        /// <summary>
        /// Values bind in order to positional "?" placeholders, so parameter names stay empty.
        /// </summary>
        public OdbcCommand Command(string sql, params object[] values)
        {
            OdbcCommand command = new OdbcCommand(sql, Db.Connection);
            foreach (object value in values)
                command.Parameters.AddWithValue("", value);
            return command;
        }

        // Polls until the query gives the expected value.
        public string Until(string sql, string expected, params object[] values)
        {
            string value = null;
            // Up to 400 polls 100 ms apart, about 40 seconds. Convert.ToString turns a SQL boolean
            // such as COUNT(*) > 0 into "1", and a null into "". The last value read is returned
            // even if it never matched, so the caller's assertion shows it.
            for (int i = 0; i < 400 && value != expected; i++, Thread.Sleep(100))
                using (OdbcCommand command = Command(sql, values))
                    value = Convert.ToString(command.ExecuteScalar());
            return value;
        }

        // Whether the server logged a line LIKE the pattern into last_log since the fixture started.
        public bool Logged(string like)
        {
            return Until("SELECT COUNT(*) > 0 FROM last_log WHERE Descrizione LIKE ? AND Data >= ?", "1", like, Started) == "1";
        }

        public bool Sent(string number, string text)
        {
            string file = Path.Combine(StandIn.Spool, "sent");
            // Checks once, without polling, for the PDU OutboundMessage builds for this number and
            // text. Returns false while the sent file does not exist yet.
            return File.Exists(file) && File.ReadAllText(file).Contains(new OutboundMessage(number, text).Pdu);
        }

        public static int Get(string query, out string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:18090/sms/?" + query);
            request.Proxy = null;
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException ex) { response = (HttpWebResponse)ex.Response; }
            using (response)
            {
                body = new StreamReader(response.GetResponseStream()).ReadToEnd();
                return (int)response.StatusCode;
            }
        }

        public void Dispose()
        {
            // The server is stopped before its modem link, receiver and database go away.
            Server.Stop();
            m_receiver.Close();
            StandIn.Dispose();
            Db.Dispose();
        }
    }

    public class SmsServerTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture f;

        public SmsServerTests(ServerFixture fixture)
        {
            f = fixture;
        }

        // An SMS-DELIVER of "hellohello" from +39347123456<last>, time stamp 2024-03-15 10:<minute>:30.
        static string Deliver(char last, int minute)
        {
            string mm = minute.ToString("00");
            // The two minute digits are written swapped, as the semi-octet timestamp expects. For
            // example, minute 21 gives "21", which is written as "12".
            return "0791933385510000040C919343173254" + last + "6000042305101" + mm[1] + mm[0] + "03400AE8329BFD4697D9EC37";
        }

        [Fact]
        public void OutgoingRowIsSentAndAFailedSendIsCountedAndRetried()
        {
            f.Db.ExecuteSQL("INSERT INTO sms_uscita (destinatario, testo, data) VALUES ('+393471234567', 'dal db', NOW() - INTERVAL 1 SECOND)");
            // Waits until the row is marked inviato and its sender is set to the SIM number.
            Assert.Equal(ServerFixture.SIM, f.Until("SELECT mittente FROM sms_uscita WHERE testo = 'dal db' AND inviato", ServerFixture.SIM));
            Assert.True(f.Sent("+393471234567", "dal db"));

            // Makes the modem answer the next send with error 500, so the first attempt for the
            // following row fails.
            f.StandIn.Drop("1.cmserror", "500");
            f.Db.ExecuteSQL("INSERT INTO sms_uscita (destinatario, testo, data) VALUES ('+393471234567', 'rifiutato', NOW() - INTERVAL 1 SECOND)");
            // A failed send leaves the row unsent with erroreInvio set and tentativi at 1. The
            // next line shows a later retry succeeding.
            Assert.Equal("1", f.Until("SELECT tentativi FROM sms_uscita WHERE testo = 'rifiutato' AND erroreInvio AND NOT inviato", "1"));
            Assert.Equal(ServerFixture.SIM, f.Until("SELECT mittente FROM sms_uscita WHERE testo = 'rifiutato' AND inviato", ServerFixture.SIM));
        }

        [Fact]
        public void HttpSendAnswersAtOnceOrAfterTheSendAndRejectsBadRequests()
        {
            string body;
            // Without blocking the answer comes at once. With blocking=1 it comes after the send
            // and carries the new id.
            Assert.Equal(200, ServerFixture.Get("numero=3471234567&testo=subito", out body));
            Assert.Equal(200, ServerFixture.Get("numero=3471234567&testo=atteso&blocking=1", out body));
            Assert.Matches("sms inviato con id=[0-9]+$", body);
            Assert.True(f.Sent("+393471234567", "subito") && f.Sent("+393471234567", "atteso"));

            f.StandIn.Drop("2.cmserror", "42");
            // The blocking send fails on the modem error and is answered with 500, with the error
            // text in the body.
            Assert.Equal(500, ServerFixture.Get("numero=3471234567&testo=fallito&blocking=1", out body));
            Assert.Contains("+CMS ERROR: 42", body);

            // Each case gives 400: missing testo, a number the server does not accept, and a text
            // of 161 characters, one over 160.
            Assert.Equal(400, ServerFixture.Get("numero=3471234567", out body));
            Assert.Equal(400, ServerFixture.Get("numero=12345&testo=x", out body));
            Assert.Equal(400, ServerFixture.Get("numero=3471234567&testo=" + new string('x', 161), out body));
        }

        [Fact]
        public void ReceivedSmsIsStoredAndPassedToTheWebReceiverUnlessTheSenderIsUnauthorized()
        {
            f.StandIn.Drop("1.cmt", Deliver('7', 21));
            Assert.Equal("1", f.Until("SELECT COUNT(*) FROM sms_entrata WHERE mittente = '+393471234567' AND data = '2024-03-15 10:21:30'", "1"));
            string id = Convert.ToString(f.Db.GetScalar("SELECT ID FROM sms_entrata WHERE data = '2024-03-15 10:21:30'"));
            string called;
            // Other tests share the receiver, so earlier calls are drained until this id's URL
            // arrives or 10 seconds pass with nothing new.
            while (f.Called.TryTake(out called, 10000) && called != "/ricevuto?id_messaggio=" + id) { }
            Assert.Equal("/ricevuto?id_messaggio=" + id, called);

            f.Db.ExecuteSQL("INSERT INTO numeri_non_autorizzati VALUES ('+393471234568')");
            f.StandIn.Drop("2.cmt", Deliver('8', 22));
            // The sender ending in 8 is in the unauthorized table, so it is only logged and no row
            // is stored.
            Assert.True(f.Logged("Sms Non Autorizzato%+393471234568%"));
            Assert.Equal("0", Convert.ToString(f.Db.GetScalar("SELECT COUNT(*) FROM sms_entrata WHERE mittente = '+393471234568'")));
        }

        [Fact]
        public void MessageStoredOnTheSimIsListedStoredAndDeleted()
        {
            f.StandIn.Drop("1.sim", Deliver('7', 23));
            Assert.Equal("1", f.Until("SELECT COUNT(*) FROM sms_entrata WHERE data = '2024-03-15 10:23:30'", "1"));
            // Gives the server time to finish with the first message before the second is placed
            // on the SIM.
            Thread.Sleep(1000);
            // the next listing would raise the first message again had it not been deleted
            f.StandIn.Drop("2.sim", Deliver('7', 24));
            Assert.Equal("1", f.Until("SELECT COUNT(*) FROM sms_entrata WHERE data = '2024-03-15 10:24:30'", "1"));
            // Still exactly one row for the first time stamp: the second listing did not store it
            // again.
            Assert.Equal("1", Convert.ToString(f.Db.GetScalar("SELECT COUNT(*) FROM sms_entrata WHERE data = '2024-03-15 10:23:30'")));
        }

        [Fact]
        public void CallBecomesAStoredSmsWithTheSimsText()
        {
            // An incoming call from this number is stored as an incoming SMS with the text
            // "Chiamata ricevuta".
            f.StandIn.Drop("1.ring", "+393401112223");
            Assert.Equal("Chiamata ricevuta", f.Until("SELECT testo FROM sms_entrata WHERE mittente = '+393401112223'", "Chiamata ricevuta"));
        }

        [Fact]
        public void NetworkLossHoldsSendingUntilTheModemIsRegisteredAgain()
        {
            string body;
            // The modem reports it is not registered, and the server logs that it has disabled it.
            f.StandIn.Drop("1.creg", "0");
            Assert.True(f.Logged("%registrato alla rete ed % stato disabilitato"));
            // The request is still accepted with 200, but nothing reaches the modem during the
            // following two seconds.
            Assert.Equal(200, ServerFixture.Get("numero=3471234567&testo=in%20attesa", out body));
            Thread.Sleep(2000);
            Assert.False(f.Sent("+393471234567", "in attesa"));

            // Registration comes back, and the queued SMS goes out within about ten seconds.
            f.StandIn.Drop("2.creg", "1");
            for (int i = 0; i < 100 && !f.Sent("+393471234567", "in attesa"); i++)
                Thread.Sleep(100);
            Assert.True(f.Sent("+393471234567", "in attesa"));
        }

        [Fact]
        public void SendingFromTheDatabaseGoesOnAfterItsConnectionsAreDropped()
        {
            // Dropped right after the modem's periodic check has logged, so the first to log on a dropped
            // connection is the commander's own check of the outgoing table.
            object last = f.Db.GetScalar("SELECT MAX(ID) FROM last_log");
            // Waits for the modem's next periodic check log line after the last ID seen.
            f.Until("SELECT COUNT(*) > 0 FROM last_log WHERE ID > ? AND Descrizione LIKE '%attendeva la risposta OK'", "1", last);
            // Kills every connection of the smsserver user except this fixture's own, which
            // includes those held by the server.
            foreach (DataRow row in f.Db.GetTable("SELECT id FROM information_schema.processlist WHERE user = 'smsserver' AND id <> CONNECTION_ID()").Rows)
                using (OdbcCommand kill = f.Command("KILL ?", row[0]))
                    kill.ExecuteNonQuery();
            f.Db.ExecuteSQL("INSERT INTO sms_uscita (destinatario, testo, data) VALUES ('+393471234567', 'dopo la caduta', NOW() - INTERVAL 1 SECOND)");
            // The row is still sent, so the server recovers from the dropped connections.
            Assert.Equal("1", f.Until("SELECT inviato FROM sms_uscita WHERE testo = 'dopo la caduta'", "1"));
        }

        [Fact]
        public void UssdRepliesAreLogged()
        {
            // COM43 is the shared fixture's port; the modem sends this USSD reply without being
            // prompted.
            Assert.True(f.Logged("Ricevuto messaggio USSD su COM43: Risposta a *123#"));
        }
    }

    // Each test runs a server of its own, since it takes the modem away.
    public class SupervisionTests
    {
        [Fact]
        public void HungModemIsRestartedAndTheServerGoesOnSending()
        {
            using (ServerFixture f = new ServerFixture(45))
            {
                // Freezes the modem processes while the port stays open. CONT then resumes them,
                // and the server has to detect the hang and restart the gateway.
                f.StandIn.Signal("STOP");
                Assert.True(f.Logged("Il gateway % è morto."));
                f.StandIn.Signal("CONT");
                Assert.True(f.Logged("Il gateway % è stato riavviato correttamente in seguito alla morte."));
                string body;
                Assert.Equal(200, ServerFixture.Get("numero=3471234567&testo=dopo%20il%20riavvio&blocking=1", out body));
                Assert.True(f.Sent("+393471234567", "dopo il riavvio"));
            }
        }

        [Fact]
        public void ModemBackFromTheBlacklistSendsTheQueuedAndTheNewSms()
        {
            using (ServerFixture f = new ServerFixture(46))
            {
                // Removes the modem entirely, so the gateway goes to the blacklist. The request
                // made meanwhile is queued, and both SMS go out once a new modem appears on COM46.
                f.StandIn.Dispose();
                Assert.True(f.Logged("Il gateway % è stato spostato in blacklist"));
                string body;
                Assert.Equal(200, ServerFixture.Get("numero=3471234567&testo=in%20coda", out body));
                f.StandIn = new ModemStandIn(46, ServerFixture.IMSI, ServerFixture.IMEI);
                Assert.Equal(200, ServerFixture.Get("numero=3471234567&testo=nuovo&blocking=1", out body));
                Assert.True(f.Sent("+393471234567", "in coda") && f.Sent("+393471234567", "nuovo"));
            }
        }
    }

    public class SmsServerStartTests
    {
        [Fact]
        public void MainRunsFromTheConfigFileUntilALineAndReportsAMissingFile()
        {
            TextWriter stdout = Console.Out;
            // Both console streams are saved and restored in finally, since Main reads stdin and
            // writes stdout.
            TextReader stdin = Console.In;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                // A missing configuration file makes Main return 1 and print the reason.
                Assert.Equal(1, Program.Main(new[] { "/nonexistent/SmsServer.config.xml" }));
                Assert.Contains("SmsServer non avviato: Impossibile leggere il file di configurazione /nonexistent/SmsServer.config.xml: ", output.ToString());

                using (new ModemStandIn(44, ServerFixture.IMSI, ServerFixture.IMEI))
                {
                    // One newline on stdin: Main runs the server until it reads a line, then
                    // returns 0.
                    Console.SetIn(new StringReader("\n"));
                    Assert.Equal(0, Program.Main(new[] { ServerFixture.Config(44) }));
                }
                Assert.Contains("Round robin status changed: OK", output.ToString());
                Assert.Contains("SmsServer avviato", output.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetIn(stdin);
            }
        }

        [Fact]
        public void CompactSectionsAreRead()
        {
            string path = Path.Combine(Path.GetTempPath(), "smsserver-compatto.xml");
            // Each section is written without wrapper elements. Child elements are read as
            // key–value pairs, and the Commander section yields exactly one dictionary.
            File.WriteAllText(path, "<SmsServer><Settings><MySqlHost>localhost</MySqlHost><MySqlDB>smsserver</MySqlDB></Settings>"
                + "<Commander><type>x</type></Commander></SmsServer>");
            XmlConfigurationReader config = new XmlConfigurationReader(path);
            config.ReadConfiguration();
            Assert.Equal("localhost", config.GlobalSettings["MySqlHost"]);
            Assert.Equal("x", Assert.Single(config.CommanderConfig)["type"]);
        }
    }

    public class WebCommanderSenderTests
    {
        [Fact]
        public void BlockingRequestIsAnsweredWithTwoSubscribersAndStatusIsStoppedOutsideStartStop()
        {
            WebCommanderSender sender = new WebCommanderSender(new Uri("http://127.0.0.1:18092/sms/"), 10000);
            // Before Start the status is already Stopped.
            Assert.Equal(CommanderStatusValues.Stopped, sender.Status);
            // Two handlers: one completes the send after 500 ms, the other never calls
            // SendComplete. Both blocking requests must still get 200 within the 5-second timeout.
            sender.SendSms += (commander, sms) => { Thread.Sleep(500); commander.SendComplete(sms, 0); };
            sender.SendSms += (commander, sms) => { };
            sender.Start();
            for (int i = 0; i < 2; i++)
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:18092/sms/?numero=3471234567&testo=due&blocking=1");
                request.Proxy = null;
                request.Timeout = 5000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            }
            sender.Stop();
            Assert.Equal(CommanderStatusValues.Stopped, sender.Status);
            sender.Dispose();
        }
    }

    public class ModemWithoutHandlersTests
    {
        [Fact]
        public void GatewayAndRoundRobinStartAndSendWithNoHandlerAttached()
        {
            using (ModemStandIn modem = new ModemStandIn(47, ServerFixture.IMSI, ServerFixture.IMEI))
            {
                // The gateway runs with no event handler attached; starting it and sending must
                // still work.
                NewModemSmsGateway gateway = new NewModemSmsGateway(modem.Port);
                gateway.Start();
                EntitySms sms = new EntitySms("da solo", DateTime.Now, PhoneNumber.NoNumber, new PhoneNumber("3471234567"), 100, EntitySms.TipoSms.In_Uscita);
                gateway.SendSms(ref sms);
                gateway.Stop();

                // A round robin holding only this gateway reports Started once started.
                RoundRobinNewISmsSender roundRobin = new RoundRobinNewISmsSender();
                roundRobin.Add(gateway);
                roundRobin.Start();
                Assert.Equal(StatusValues.Started, roundRobin.Status);
                sms = new EntitySms("in gruppo", DateTime.Now, PhoneNumber.NoNumber, new PhoneNumber("3471234567"), 100, EntitySms.TipoSms.In_Uscita);
                roundRobin.SendSms(ref sms);
                roundRobin.Stop();

                string sent = File.ReadAllText(Path.Combine(modem.Spool, "sent"));
                // The PDUs are built for +393471234567, so the ten-digit number is expected to be
                // sent with the +39 prefix.
                Assert.Contains(new OutboundMessage("+393471234567", "da solo").Pdu, sent);
                Assert.Contains(new OutboundMessage("+393471234567", "in gruppo").Pdu, sent);
            }
        }
    }
}
