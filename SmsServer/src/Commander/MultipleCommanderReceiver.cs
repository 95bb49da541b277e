using System;
using System.Collections.Generic;

namespace SmsServer.Commander
{
   /// <summary>
   /// Passa ogni sms ricevuto a tutti i commander receiver in ordine di Priority (prima il valore
   /// più basso), così il MySqlCommander (1) imposta sms.ID prima del WebCommanderReceiver (200).
   /// Un'eccezione di un commander interrompe la catena e torna al gateway.
   /// </summary>
   public class MultipleCommanderReceiver
   {
      private List<ICommanderReceiver> m_receivers;

      public MultipleCommanderReceiver()
      {
         m_receivers = new List<ICommanderReceiver>();
      }

      public void Add( ICommanderReceiver receiver )
      {
         lock( m_receivers )
         {
            m_receivers.Add( receiver );
            m_receivers.Sort( delegate( ICommanderReceiver x, ICommanderReceiver y ) { return x.Priority.CompareTo( y.Priority ); } );
         }
      }

      public void Start()
      {
         foreach( ICommanderReceiver receiver in m_receivers )
            receiver.Start();
      }

      public void Stop()
      {
         foreach( ICommanderReceiver receiver in m_receivers )
            receiver.Stop();
      }

      public void SmsReceived( ref SmsServer.Communication.EntitySms sms )
      {
         foreach( ICommanderReceiver receiver in m_receivers )
            receiver.SmsReceived( ref sms );
      }
   }
}
