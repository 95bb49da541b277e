/*
 * Gateway that can send messages, count the ones sent and be switched off for sending.
 */
using ATSerialModem;

namespace SmsServer.Communication
{
    public interface ISmsSender : ISmsGateway
    {
        bool SendEnabled { get; set; }
        ulong SmsSent { get; }
        int SendSms( ref EntitySms sms );
    }
}
