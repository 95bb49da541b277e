using System;

namespace ATSerialModem.ATSerialModemExceptions
{
    /// <summary>
    /// Exception thrown when it's impossible to read data
    /// </summary>
    [Serializable]
    public class CannotReadDataException : ATSerialModemException
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="port">PortSettings object which caused exception</param>
        /// <param name="inner">Underlying exception caught</param>
        public CannotReadDataException(PortSettings port, Exception inner)
            : base("Impossibile leggere dati dalla porta seriale:\r\n" + port.ToString(), inner)
        {
            
        }
    }
}
