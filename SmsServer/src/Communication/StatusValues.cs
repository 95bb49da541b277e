namespace SmsServer.Communication
{
   /// <summary>
   /// Starting and Stopping are transitional; Started and Stopped are the resting states.
   /// </summary>
   public enum StatusValues
   {
      ///<summary>Il gateway sta avviando i vari componenti</summary>
      Starting,
      ///<summary>Il gateway è avviato e funzionante</summary>
      Started,
      ///<summary>Il gateway sta stoppando i vari componenti</summary>
      Stopping,
      ///<summary>Il gateway non è in funzione</summary>
      Stopped
   }
}
