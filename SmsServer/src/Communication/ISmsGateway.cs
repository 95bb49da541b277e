using System;
using SmsServer.Communication.CommunicationExceptions;
using ATSerialModem;

namespace SmsServer.Communication
{
   public enum ModemLinkStatusValues
   {
      /// <summary>
      /// E' possibile inviare comandi al modem
      /// </summary>
      Connected,
      /// <summary>
      /// Non è possibile inviare comandi al modem perché la porta non è configurata
      /// per il modem oppure la configurazione non coincide con quella del modem
      /// </summary>
      Disconnected
   }

   public enum NetworkStatusValues
   {
      /// <summary>
      /// Il modem è registrato ad una rete GSM
      /// </summary>
      Registered,
      /// <summary>
      /// Il modem non è registrato ad alcuna rete GSM
      /// </summary>
      Unregistered,
      /// <summary>
      /// La registrazione ad una rete GSM è fallita
      /// </summary>
      Error,
      /// <summary>
      /// Lo stato della registrazione è sconosciuto
      /// </summary>
      Unknown
   }

   /// <summary>
   /// Health of the modem itself, kept separate from whether the link to it works.
   /// </summary>
   public enum ModemStatusValues
   {
      OK,
      Busy,
      KO,
      Unknown,
      NoSim
   }

   /// <summary>
   /// A gateway tracks three separate states, each with its own change event; Status covers its
   /// lifecycle.
   /// </summary>
   public interface ISmsGateway : IDisposable, ICloneable
   {
      /// <summary>
      /// The new value arrives as object, so handlers must cast it to the matching enum.
      /// </summary>
      event StatusChanged NetStatusChanged;
      event StatusChanged ModemLinkStatusChanged;
      event StatusChanged ModemStatusChanged;

      NetworkStatusValues NetworkStatus { get; }
      ModemLinkStatusValues ModemLinkStatus { get; }
      ModemStatusValues ModemStatus { get; }
      StatusValues Status { get; }
      
      String ModemID { get; }
      PhoneNumber ModemPhoneNumber { get; set; }


      void Start();
      void Stop();
   }
}
