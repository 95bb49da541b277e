/*
 * Common contract for inbound commands, exposing only whether each arrived unsolicited.
 */
namespace ATSerialModem.ATCommands
{
    public interface IInboundATCommand
    {
        bool IsUnsolicited { get; }
    }
}
