/*
 * The two ways a receiver can handle incoming messages, chosen through ISmsReceiver.ReceiveMode.
 */
namespace SmsServer.Communication
{
   public enum ReceiveSmsMode
   {
      STORE_AND_FOWARD, DIRECT_FOWARD
   }
}
