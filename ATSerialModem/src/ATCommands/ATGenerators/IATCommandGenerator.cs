namespace ATSerialModem.ATCommands.ATGenerators
{
    /// <summary>
    /// Carries one recognised inbound line to subscribers as a command object.
    /// </summary>
    public delegate void ATCommandReceivedDelegate(IInboundATCommand atCommand);

    /// <summary>
    /// Recognises incoming modem lines and reports them through ATCommandReceived.
    /// </summary>
    public interface IATCommandGenerator
    {
        /// <summary>
        /// Indicate if the given text matches the expected pattern
        /// </summary>
        bool Matches(string ATLine);
        /// <summary>
        /// Propagates a new <see cref="IInboundATCommand"/> to the subscriber
        /// </summary>
        event ATCommandReceivedDelegate ATCommandReceived;
    }   
}
