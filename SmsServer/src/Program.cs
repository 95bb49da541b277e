using System;

using LoggingLib;
using LoggingLib.Dummy;

using SmsServer.Configuration;

namespace SmsServer {
    /// <summary>
    /// Avvio: SmsServer.exe &lt;file di configurazione xml&gt;. Il server gira finché non si preme
    /// invio sulla console.
    /// </summary>
    public class Program {
        public static int Main(string[] args) {
            // Prima della configurazione non c'è il logger MySql: gli errori di avvio vanno in console.
            ILogger logger = new DebugLogger("SmsServer");
            if (args.Length != 1) {
                logger.LogEvents(new LogFatalErrorEvent("Uso: SmsServer.exe <file di configurazione xml>"));
                return 1;
            }
            NewSmsServer server = null;
            try {
                XmlConfigurationReader config = new XmlConfigurationReader(args[0]);
                config.ReadConfiguration();
                server = new NewSmsServer(config);
                server.Start();
            }
            catch (Exception ex) {
                string errore = "SmsServer non avviato";
                for (Exception e = ex; e != null; e = e.InnerException)
                    errore += ": " + e.Message;
                logger.LogEvents(new LogFatalErrorEvent(errore));
                // Ferma quanto già avviato (thread di invio, modem), che terrebbe vivo il processo.
                if (server != null) {
                    try {
                        server.Stop();
                    }
                    catch (Exception) {
                    }
                }
                return 1;
            }
            Console.WriteLine("SmsServer avviato. Premere invio per arrestarlo.");
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}
