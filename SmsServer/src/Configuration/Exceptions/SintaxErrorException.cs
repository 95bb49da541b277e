/*
 * Configuration error for an XML syntax fault, which wraps the original exception as its inner
 * cause.
 */
using System;

namespace SmsServer.Configuration.Exceptions
{
   [Serializable]
   public class SintaxErrorException : ConfigurationException
   {
      public SintaxErrorException( Exception inner )
         : base( "Errore di sintassi nel file xml", inner )
      {

      }
   }
}
