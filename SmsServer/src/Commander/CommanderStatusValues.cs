/*
 * The two run states a commander reports through its Status property.
 */
namespace SmsServer.Commander
{
   public enum CommanderStatusValues
   {
      Started,Stopped
   }
}
