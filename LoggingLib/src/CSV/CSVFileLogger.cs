/*
 * Writes CSV log rows to a file in a subdirectory of the executing assembly's folder, opening a
 * new file named LOG_ plus a yyyyMMddHHmmss stamp at startup and on each timer tick. It reuses
 * CSVStreamLogger by replacing the inherited m_streamLog. Because the base class writes a header
 * whenever that stream object changes, each new file starts with a header row. NewFile takes the
 * same instance lock as LogEvents, so a file switch and a write do not overlap.
 */
using System;
using System.Threading;
using System.IO;
using System.Reflection;

namespace LoggingLib.CSV
{
    public class CSVFileLogger : CSVStreamLogger, ILogger
    {
        public CSVFileLogger(string directory) : base()
        {
            m_logFileName = "";
            m_directory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath) + "\\" + directory;

            // Time left until the next midnight: at 18:00 it is 6 hours, so the first file switch
            // falls at midnight.
            TimeSpan ts = DateTime.Now.Date.AddDays(1).Subtract(DateTime.Now);
            NewFile();
            m_dayTimer = new Timer(new TimerCallback(DayTimer_Tick), null, (int)ts.TotalMilliseconds, (int)ts.TotalMilliseconds);
        }

        #region private methods
        protected const uint NEW_FILE_INTERVALL = 24 * 60 * 60 * 1000;
        protected const string DEFAULT_FILE_NAME = "\\LOG_";

        private void DayTimer_Tick(object state)
        {
            if (DateTime.Now.Hour == 0)
                m_dayTimer.Change(NEW_FILE_INTERVALL, NEW_FILE_INTERVALL);
            NewFile();
        }

        private void NewFile()
        {
            lock (this)
            {
                if (m_streamLog != null)
                    m_streamLog.Dispose();
                m_logFileName = m_directory + DEFAULT_FILE_NAME + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
                m_streamLog = new FileStream(m_logFileName, FileMode.Create, FileAccess.Write, FileShare.Read, 1, FileOptions.WriteThrough);
            }
        }

        #endregion

        #region IDisposable Members

        public new void Dispose()
        {
            m_streamLog.Dispose();
            m_dayTimer.Dispose();
        }

        #endregion

        private string m_directory;
        private Timer m_dayTimer;
        private string m_logFileName;
    }
}
