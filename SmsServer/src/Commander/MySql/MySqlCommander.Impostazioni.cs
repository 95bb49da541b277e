/*
 * Holds the table names and tuning values a MySqlCommander is built from. The constructor takes
 * the three table names and fills in defaults: a 5000 ms polling interval, LeggiSubito set to true
 * and a limit of 3 send attempts. All fields are public, so callers can change them before handing
 * the settings to the commander.
 */
using System;

namespace SmsServer.Commander.MySql
{
   public partial class MySqlCommander : ICommanderReceiver, ICommanderSender
   {
      #region CONFIGURAZIONI
      public class ImpostazioniCommander
      {
         public String NomeTabellaSmsInUscita;
         public String NomeTabellaSmsInEntrata;
         public String NomeTabellaNumeriNonAutorizzati;
         public Int32 TempoAggiornamentoLettura;
         public Boolean LeggiSubito;
         public byte NumeroTentativiInvio;

         public ImpostazioniCommander( String nomeTabellaSmsInUscita, String nomeTabellaSmsInEntrata, String nomeTabellaNumeriNonAutorizzati )
         {
            this.NomeTabellaSmsInUscita = nomeTabellaSmsInUscita;
            this.NomeTabellaSmsInEntrata = nomeTabellaSmsInEntrata;
            this.NomeTabellaNumeriNonAutorizzati = nomeTabellaNumeriNonAutorizzati;
            this.TempoAggiornamentoLettura = 5000;
            this.LeggiSubito = true;
            this.NumeroTentativiInvio = 3;
         }
      }
      
      #endregion
   }
}
