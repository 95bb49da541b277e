using System;

using ATSerialModem.ATSerialModemExceptions;

namespace ATSerialModem.ATCommands.ATCommandExceptions
{
    /// <summary>
    /// Eccezione di un comando AT non valido
    /// </summary>
    [Serializable]
    public class ATCommandException : ATSerialModemException
    {
        public ATCommandException(string message) : base(message) { }

        public ATCommandException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Eccezione di una PDU non decodificabile
    /// </summary>
    [Serializable]
    public class NotValidPDUException : ATCommandException
    {
        public NotValidPDUException(string pdu, Exception inner) : base("PDU non valida: " + pdu, inner) { }
    }
}
