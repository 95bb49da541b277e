/*
 * Communication error for a modem that is not connected; its message names the port from the given
 * settings.
 */
using System;
using ATSerialModem;

namespace SmsServer.Communication.CommunicationExceptions
{
   [Serializable]
   public class ModemNotConnectedException : CommunicationException
   {
      public ModemNotConnectedException( PortSettings com )
         : base("Modem non connesso su " + com.PortName )
      {
         
      }

   }
}
