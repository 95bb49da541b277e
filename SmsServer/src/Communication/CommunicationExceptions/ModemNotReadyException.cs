using System;

namespace SmsServer.Communication.CommunicationExceptions
{
    /// <summary>
    /// Eccezione: il modem non è nello stato OK
    /// </summary>
    [Serializable]
    public class ModemNotReadyException : CommunicationException
    {
        public ModemNotReadyException()
            : base("Il modem non è pronto.") { }
    }
}
