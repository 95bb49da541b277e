using System;

namespace SmsServer.Communication.CommunicationExceptions
{
    /// <summary>
    /// Eccezione: rete congestionata (+CMS ERROR: 42)
    /// </summary>
    [Serializable]
    public class NetworkCongestionException : CommunicationException
    {
        public NetworkCongestionException(string message, Exception inner)
            : base(message, inner) { }
    }
}
