using System;

namespace ATSerialModem.ATSerialModemExceptions
{
    /// <summary>
    /// Exception thrown when it's impossible to send data
    /// </summary>
    [Serializable]
    public class CannotWriteDataException : ATSerialModemException
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        /// <param name="port">PortSettings object which caused exception</param>
        /// <param name="inner">Underlying exception caught</param>
        public CannotWriteDataException(PortSettings port, Exception inner)
            : base("Impossibile inviare dati alla porta seriale:\r\n" + port.ToString(), inner)
        {
            
        }
    }
}
