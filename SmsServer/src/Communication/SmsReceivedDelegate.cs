/*
 * Delegate types for gateway status changes, incoming SMS and queued messages of any type.
 */
using System;
using ATSerialModem;

namespace SmsServer.Communication
{
    public delegate void StatusChanged( object sender, Object status );
    public delegate void SmsReceivedDelegate( EntitySms sms );
    public delegate void QueueReceivedMessageDelegate<T>( T msg );
}
