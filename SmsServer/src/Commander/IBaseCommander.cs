using System;

namespace SmsServer.Commander
{
   /// <summary>
   /// Lifecycle shared by every commander; Priority is a byte, so it ranges from 0 to 255.
   /// </summary>
   public interface ICommander : IDisposable
   {
      byte Priority { get; }
      CommanderStatusValues Status { get; }
      void Start();
      void Stop();
   }

   public interface ICommanderReceiver : ICommander
   {
      /// <summary>
      /// Chiamata dal ReceiverProcess quando arriva un sms
      /// </summary>
      void SmsReceived( ref SmsServer.Communication.EntitySms sms );
   }

   /// <summary>
   /// Raises SendSms for each message to send, then learns the outcome through SendComplete or
   /// SendFailed.
   /// </summary>
   public interface ICommanderSender : ICommander
   {
      event SendSmsDelegate SendSms;

      void SendComplete( SmsServer.Communication.EntitySms sms, int confirm );
      void SendFailed( SmsServer.Communication.EntitySms sms, FailureCause cause );
      /// <summary>
      /// Same as the overload above, but also carries the exception that caused the failure.
      /// </summary>
      void SendFailed( SmsServer.Communication.EntitySms sms, FailureCause cause, Exception ex );

   
   }

   /// <summary>
   /// Delegate per la ricezione dell'evento di un nuovo sms da inviare
   /// </summary>
   public delegate void SendSmsDelegate( ICommanderSender sender, SmsServer.Communication.EntitySms sms );
}
