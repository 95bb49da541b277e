using System;

namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Base of the generators: SerialModem offers each line to them in Priority order (lowest
    /// first) until one claims it.
    /// </summary>
    public abstract class AATCommandGenerator : IATCommandGenerator
    {
        public event ATCommandReceivedDelegate ATCommandReceived;

        /// <summary>
        /// A line that makes the generator fail is not claimed.
        /// </summary>
        public bool Matches(string ATLine)
        {
            try
            {
                return IsEnabled() && UnsafeMatches(ATLine);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public abstract bool UnsafeMatches(string ATLine);

        public abstract bool IsEnabled();

        public virtual ushort Priority { get { return 0; } }

        protected void RaiseATCommandReceived(IInboundATCommand atCommand)
        {
            if (ATCommandReceived != null)
                ATCommandReceived(atCommand);
        }
    }
}
