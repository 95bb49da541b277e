using System.Collections.Generic;

using LoggingLib;
using ATSerialModem.ATCommands.ATGenerators;



namespace ATSerialModem
{
    /// <summary>
    /// Handler given the batch of lines read in one receive.
    /// </summary>
    public delegate void DataReceivedDelegate(List<string> lines);
    public delegate void LineReceivedDelegate(string line);
}
