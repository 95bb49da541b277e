/*
 * Exception type for the ATSerialModem library, built from a message alone or from a message with
 * the inner exception behind it.
 */
using System;

namespace ATSerialModem.ATSerialModemExceptions
{
    /// <summary>
    /// Eccezione generica della libreria ATSerialModem
    /// </summary>
    [Serializable]
    public class ATSerialModemException : Exception
    {
        public ATSerialModemException(string message) : base(message) { }

        public ATSerialModemException(string message, Exception inner) : base(message, inner) { }
    }
}
