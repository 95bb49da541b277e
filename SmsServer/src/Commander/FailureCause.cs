/*
 * Broad reason given when a send attempt is reported as failed.
 */
namespace SmsServer.Commander
{
   public enum FailureCause
   {
      Modem, Network, Unknown
   }
}
