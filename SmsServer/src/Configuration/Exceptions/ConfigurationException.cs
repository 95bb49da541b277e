using System;

namespace SmsServer.Configuration.Exceptions
{
    /// <summary>
    /// Base degli errori di lettura della configurazione.
    /// </summary>
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message, Exception inner) : base(message, inner) { }
    }
}
