/*
 * Turns configuration Hashtables of string values into runtime objects: the sim list, a MySQL
 * logger, the database boundary, a commander chosen by its "type" key, and a modem gateway.
 * GetCommander needs the logger and database built by GetDBLogger and GetDb. GetGateway needs the
 * logger. Each method converts IndexOutOfRangeException and FormatException into
 * SintaxErrorException. Any other failure becomes a method-specific configuration exception. A
 * missing Hashtable key reads as null rather than throwing, so its effect depends on how that
 * value is later parsed.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using SmsServer.Configuration.Exceptions;
using SmsServer.Communication;
using SmsServer.Communication.CommunicationExceptions;

using DatabaseLib;
using LoggingLib;
using LoggingLib.Mysql;

using ATSerialModem;
using System.IO.Ports;

using SmsServer.Commander;
using SmsServer.Commander.MySql;
using SmsServer.Commander.Web;


namespace SmsServer.Configuration
{
    public static class ConfigReader
    {
        /// <summary>
        /// Builds one SimSettings per table, in list order; an empty list gives an empty result.
        /// CallService is copied only when the CallToSmS key exists and stays null otherwise.
        /// </summary>
        public static List<SimSettings> GetSims(List<Hashtable> simsConfigs)
        {
            try
            {
                List<SimSettings> sims = new List<SimSettings>();
                foreach (Hashtable simConfig in simsConfigs)
                {
                    SimSettings settings = new SimSettings((string)simConfig["ID"], new PhoneNumber((string)simConfig["PhoneNumber"]));
                    if (simConfig.ContainsKey("CallToSmS"))
                        settings.CallService = (string)simConfig["CallToSmS"];
                    sims.Add(settings);
                }
                return sims;
            }
            catch (IndexOutOfRangeException ex)
            {
                // Any other failure, such as a non-string value failing the cast, is reported
                // through the ConfigurationException branch below.
                throw new SintaxErrorException(ex);
            }
            catch (FormatException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Errore durante la lettura dei numeri sim", ex);
            }
        }

        /// <summary>
        /// Reads its own Log-prefixed keys, so the log database can differ from the one GetDb
        /// connects to.
        /// </summary>
        public static ILogger GetDBLogger(Hashtable globalSettings)
        {
            try
            {
                return new MySqlLogger(
                         (string)globalSettings["LogMySqlHost"],
                         (string)globalSettings["LogMySqlDB"],
                         (string)globalSettings["LogMySqlUser"],
                         (string)globalSettings["LogMySqlPassword"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (FormatException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Errore durante la generazione del logger", ex);
            }
        }

        public static DBBoundary GetDb(Hashtable globalSettings)
        {
            try
            {
                // The four MySql-prefixed keys are combined into one connection string for the new
                // DBBoundary.
                string stringConnection = DBBoundary.GetStringConnection(
                         (string)globalSettings["MySqlHost"],
                         (string)globalSettings["MySqlDB"],
                         (string)globalSettings["MySqlUser"],
                         (string)globalSettings["MySqlPassword"]);

                return new DBBoundary(stringConnection);
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (FormatException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (Exception ex)
            {
                throw new ConfigurationException("Errore durante la generazione del db", ex);
            }
        }

        public static ICommander GetCommander(Hashtable config, ILogger logger, DBBoundary db)
        {
            try
            {
                // The type value must equal a full class name exactly. A missing or unknown type
                // matches no branch and yields null, not an exception.
                if (("SmsServer.Commander.MySql.MySqlCommander" == (string)config["type"]))
                {
                    // Creo il comander MySql il quale legge gli sms dalle tabelle decise nella configurazione:
                    MySqlCommander.ImpostazioniCommander impostazioniCommander = new MySqlCommander.ImpostazioniCommander(
                          (string)config["NomeTabellaSmsInUscita"],
                          (string)config["NomeTabellaSmsInEntrata"],
                          (string)config["NomeTabellaNumeriNonAutorizzati"]);
                    // A missing key gives null here. Int32.Parse, Byte.Parse and Boolean.Parse
                    // throw ArgumentNullException for null, which surfaces as
                    // CommanderGenerationException rather than SintaxErrorException.
                    impostazioniCommander.TempoAggiornamentoLettura = Int32.Parse((string)config["TempoAggiornamentoLettura"]);
                    // Byte limits the retry count to 0–255. A value of "300" throws
                    // OverflowException, which surfaces as CommanderGenerationException.
                    impostazioniCommander.NumeroTentativiInvio = Byte.Parse((string)config["NumeroTentativiInvio"]);
                    // Boolean.Parse accepts true or false in any letter case; text such as "1"
                    // throws FormatException.
                    impostazioniCommander.LeggiSubito = Boolean.Parse((string)config["LeggiSubito"]);
                    return new MySqlCommander(db, impostazioniCommander, logger);
                }
                if (("SmsServer.Commander.Web.WebCommanderReceiver" == (string)config["type"]))
                {
                    // The receiver takes the timeout in seconds exactly as written, and the key is
                    // required.
                    return new WebCommanderReceiver((string)config["url"],
                                             Int32.Parse((string)config["timeoutInSec"]),
                                             logger);
                }
                if (("SmsServer.Commander.Web.WebCommanderSender" == (string)config["type"]))
                {
                    // For the sender the timeout key is optional and is converted to milliseconds:
                    // "30" gives 30000, and with no key Int32.MaxValue is passed.
                    int timeout = Int32.MaxValue;
                    if (config.ContainsKey("timeoutInSec"))
                        timeout = Int32.Parse((string)config["timeoutInSec"]) * 1000;
                    // A malformed uri throws UriFormatException, which derives from
                    // FormatException, so it surfaces as SintaxErrorException.
                    return new WebCommanderSender(new Uri((string)config["uri"]),
                                            timeout,
                                            logger);
                }
                return null;
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (FormatException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (Exception ex)
            {
                throw new CommanderGenerationException(ex);
            }
        }

        public static ISmsGateway GetGateway(ILogger logger, Hashtable config)
        {
            try
            {
                // Only this exact type string is recognised; any other value falls through to the
                // null return after the try block.
                if (("SmsServer.Comunication.ModemSmsGateway" == (string)config["type"]))
                {
                    // Enum.Parse accepts member names or numeric strings. An unknown name throws
                    // ArgumentException, which becomes GatewayGenerationException.
                    NewModemSmsGateway gateway = new NewModemSmsGateway(
                        new PortSettings((string)config["port"],
                                      (PortSettings.BaundRateValues)Enum.Parse(typeof(PortSettings.BaundRateValues), (string)config["BaundRateValues"]),
                                      (Parity)Enum.Parse(typeof(Parity), (string)config["Parity"]),
                                      (PortSettings.DataBitsValue)Enum.Parse(typeof(PortSettings.DataBitsValue), (string)config["DataBitsValue"]),
                                      (StopBits)Enum.Parse(typeof(StopBits), (string)config["StopBits"])),
                        logger);
                    // Convert.ToBoolean returns false for a null string, so an absent SendEnabled,
                    // ReceiveEnabled or ReceiveCallEnabled key turns that feature off. Text other
                    // than true or false throws FormatException.
                    gateway.SendEnabled = Convert.ToBoolean((string)config["SendEnabled"]);
                    gateway.ReceiveEnabled = Convert.ToBoolean((string)config["ReceiveEnabled"]);
                    if (Convert.ToBoolean((string)config["ReceiveCallEnabled"]))
                    {
                        gateway.ReceiveCallEnabled = true;
                    }
                    else
                        gateway.ReceiveCallEnabled = false;

                    return gateway;
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (FormatException ex)
            {
                throw new SintaxErrorException(ex);
            }
            catch (Exception ex)
            {
                throw new GatewayGenerationException(ex);
            }
            return null;
        }
    }
}
