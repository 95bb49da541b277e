/*
 * Checks the logging back ends. MySqlLogger writes events to the database and reads them back;
 * SectionLogger wraps it and stores its section name in last_log. CSVStreamLogger writes
 * semicolon-separated rows to a stream, CSVFileLogger writes a daily file in a folder beside its
 * assembly, and DebugLogger prints to the console.
 */
using System;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

using DatabaseLib;
using LoggingLib;
using LoggingLib.CSV;
using LoggingLib.Dummy;
using LoggingLib.Mysql;
using Xunit;

namespace Tests.LoggingLib
{
    public class LoggerTests
    {
        [Fact]
        public void MySqlLoggerWritesReadsAndRotatesLastLog()
        {
            using (MySqlLogger logger = new MySqlLogger("localhost", "smsserver", "smsserver", "smsserver"))
            {
                // Starts from an empty log, so the lookup below finds only this run's rows.
                logger.ClearLogs();
                new SectionLogger(logger, "Prova").LogEvents(
                    new LogInformationEvent("Avvio"),
                    new LogErrorEvent("Guasto", new InvalidOperationException("causa")));

                EntityLog error = null;
                // Up to 50 polls 100 ms apart, about five seconds, because the row is not assumed
                // to exist when LogEvents returns.
                for (int i = 0; i < 50 && error == null; i++, Thread.Sleep(100))
                    error = logger.GetLogs(LogEventType.Error).FirstOrDefault(l => l.Descrizione == "Guasto");
                Assert.NotNull(error);
                // List entries come back without the exception. GetLog by id loads it in full, as
                // checked below.
                Assert.Null(error.Exception);
                using (DBBoundary db = new DBBoundary(DBBoundary.GetStringConnection("localhost", "smsserver", "smsserver", "smsserver")))
                {
                    db.Connect();
                    OdbcCommand section = new OdbcCommand("SELECT Sezione FROM last_log WHERE Descrizione = ?", db.Connection);
                    // ODBC binds positional "?" placeholders in order, so the parameter name is
                    // left empty.
                    section.Parameters.AddWithValue("", "Avvio");
                    Assert.Equal("Prova", section.ExecuteScalar());
                }

                EntityLog full = logger.GetLog(error.Id);
                Assert.Equal("Guasto", full.Descrizione);
                Assert.Equal("causa", Assert.IsType<InvalidOperationException>(full.Exception).Message);

                Assert.True(logger.ClearLogs());
                Assert.Empty(logger.GetLogs(LogEventType.Error));
                // After ClearLogs, lookup by the old id finds nothing and yields null.
                Assert.Null(logger.GetLog(error.Id));
            }
        }

        [Fact]
        public void CSVStreamLoggerWritesOneRowPerEvent()
        {
            MemoryStream stream = new MemoryStream();
            CSVStreamLogger logger = new CSVStreamLogger(stream);
            // un messaggio di 59 caratteri mette il byte ';' nella serializzazione binaria dell'errore
            logger.LogEvents(new LogWarningEvent("attenzione"), new LogErrorEvent("errore", new Exception(new string('x', 59))));
            // Logging an event whose exception cannot be serialized must not stop later events:
            // "dopo" still has to appear.
            logger.LogEvents(new LogErrorEvent("non serializzabile", new NotSerializableError()), new LogWarningEvent("dopo"));
            string text = Encoding.UTF8.GetString(stream.ToArray());
            Assert.StartsWith("Timestamp;TipoEvento;Messaggio;Errore\r\n", text);
            Assert.Contains(";Warning;attenzione\r\n", text);
            Assert.Contains(";Error;errore;", text);
            Assert.Contains(";Warning;dopo\r\n", text);
            string[] rows = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Five rows: the header plus one per event. "\r\n" does not occur inside any field.
            Assert.Equal(5, rows.Length);
            // Header 3, warnings 2 (no error field), errors 3. The serialized error field adds no
            // separator even when its bytes hold a ';'.
            Assert.Equal(new[] { 3, 2, 3, 3, 2 }, rows.Select(r => r.Count(c => c == ';')));
        }

        /// <summary>
        /// Has no [Serializable] attribute, so binary serialization of it fails.
        /// </summary>
        private class NotSerializableError : Exception
        {
        }

        [Fact]
        public void CSVFileLoggerCreatesItsDailyFileBesideTheAssembly()
        {
            // The folder is resolved from the assembly's location and recreated empty, so Single()
            // below sees only this run's file.
            string directory = Path.Combine(Path.GetDirectoryName(new Uri(typeof(CSVFileLogger).Assembly.CodeBase).LocalPath), "csvlog");
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
            Directory.CreateDirectory(directory);

            CSVFileLogger logger = new CSVFileLogger("csvlog");
            logger.LogEvents(new LogWarningEvent("su file"));
            // The logger is disposed before the file is read, so its content is written out and
            // the file is released.
            logger.Dispose();

            string file = Directory.GetFiles(directory, "LOG_*.csv").Single();
            Assert.Contains("su file", File.ReadAllText(file));
        }

        [Fact]
        public void DebugLoggerPrintsTheEventAndItsSection()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured for the assertion. The finally block restores the real
            // writer even if logging throws.
            Console.SetOut(output);
            try
            {
                new DebugLogger("sezione").LogEvents(new LogWarningEvent("a video"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("<< sezione", output.ToString());
        }
    }
}
