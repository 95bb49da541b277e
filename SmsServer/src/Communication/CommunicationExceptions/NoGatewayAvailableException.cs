/*
 * Communication error for when no gateway is available, carrying either a default message or one
 * supplied by the caller.
 */
using System;

namespace SmsServer.Communication.CommunicationExceptions
{
   [Serializable]
   public class NoGatewayAvailableException : CommunicationException
   {
      public NoGatewayAvailableException()
         : base("Nessun gateway disponibile.")
      {

      }

      public NoGatewayAvailableException( String message )
         : base(message)
      {

      }

   }
}
