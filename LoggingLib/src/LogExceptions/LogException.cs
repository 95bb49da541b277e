using System;

namespace LoggingLib.LogExceptions
{
    /// <summary>
    /// Eccezione generica della libreria di log
    /// </summary>
    [Serializable]
    public class LogException : Exception
    {
        public LogException(string message) : base(message) { }

        public LogException(string message, Exception innerException) : base(message, innerException) { }
    }
}
