using System;

namespace SmsServer.Communication.CommunicationExceptions
{
    /// <summary>
    /// Eccezione: nessuna registrazione alla rete
    /// </summary>
    [Serializable]
    public class NoNetworkRegistrationException : CommunicationException
    {
        /// <summary>
        /// Caught in the send loop and reported with FailureCause.Network.
        /// </summary>
        public NoNetworkRegistrationException()
            : base("Il modem non è connesso a nessuna rete.") { }
    }
}
