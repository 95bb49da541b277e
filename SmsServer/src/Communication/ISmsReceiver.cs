/*
 * Gateway that can receive messages, with switches for receiving SMS and calls, a receive mode, an
 * event per incoming SMS and a method to read all messages.
 */
using ATSerialModem;

namespace SmsServer.Communication
{
    public interface ISmsReceiver : ISmsGateway
    {
        bool ReceiveEnabled { get; set; }
        bool ReceiveCallEnabled { get; set; }
        ReceiveSmsMode ReceiveMode { get; set; }
        event SmsReceivedDelegate SmsReceived;
        void ReadAllMessage();
    }
}
