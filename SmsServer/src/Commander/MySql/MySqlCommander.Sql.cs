/*
 * Holds the SQL templates for the outbound, inbound and blocked-number tables, and the
 * ready-to-run copies built from them. Each template marks the table name with '%'. Assigning
 * NomiTabelle replaces that mark with the configured name, and for the two outbound polling
 * queries it also appends the attempt limit. Templates with {0}-style slots are finished later
 * with String.Format. The others end in "ID=" or "ID = " and get the row ID concatenated at call
 * time.
 */
using System;

namespace SmsServer.Commander.MySql
{
   partial class MySqlCommander
   {
      /// <summary>
      /// With table "out" and a limit of 3, this becomes "SELECT * FROM out d WHERE inviato = FALSE
      /// ... AND tentativi &lt; 3", so rows that have already failed three times are no longer
      /// picked up.
      /// </summary>
      private const String SQLQINUSCITA = "SELECT * FROM % d WHERE inviato = FALSE" +
      " AND invioInCorso = FALSE AND data < now() AND tentativi < ";
      private const String SQLUINVIATI = "UPDATE % SET inviato=TRUE, invioInCorso=FALSE, data='{0}', mittente='{1}', erroreInvio=FALSE WHERE ID={2}";
      private const String SQLUERROREINVIO = "UPDATE % SET inviato = FALSE, invioInCorso = FALSE, erroreInvio = TRUE, tentativi= tentativi + 1 WHERE ID=";
      private const String SQLSPRIORITA = "SELECT tentativi FROM % d WHERE ID = ";
      private const String SQLUPRIORITAINVIO = "UPDATE % SET priorita = priorita - 1 WHERE priorita > 0 AND ID = ";
      private const String SQLUINVIOINCORSO = "UPDATE % SET invioInCorso = TRUE WHERE ID = ";
      private const String SQLIDAINVIARE = "INSERT INTO % (destinatario, testo, mittente, data) VALUES('{0}','{1}','{2}','{3}')";
      private const String SQLURICEVUTI = "UPDATE % SET letto = TRUE WHERE ID = ";
      private const String SQLQNEWINUSCITA = "SELECT COUNT(ID) FROM % WHERE inviato = FALSE AND invioInCorso = FALSE AND data < now() AND tentativi < ";
      private const String SQLQNEWID = "SELECT ID FROM % WHERE testo='{0}' AND mittente='{1}' AND data='{2}'";
      private const String SQLNUMERINONAUTORIZZATI = "SELECT COUNT(*) AS tot FROM % WHERE Numero='{0}'";

      //SQL adattate per il sistema di date di MySql
      private String m_sqlqinuscita;
      private String m_sqluinviati;
      private String m_sqluerroreinvio;
      private String m_sqlspriorita;
      private String m_sqluprioritainvio;
      private String m_sqliricevuti;
      private String m_sqluricevuti;
      private String m_sqlqnewinuscita;
      private String m_sqluinvioincorso;
      private String m_sqlqnewid;
      private String m_sqlqnumerinonautorizzati;


      #region ATTRIBUTI


      #region IMPOSTAZIONI TABELLE DB
      private byte m_numeroTentativiInvio;
      private ImpostazioniCommander nomiTabelleDB;
      public ImpostazioniCommander NomiTabelle
      {
         get { return nomiTabelleDB; }
         // Rebuilds every prepared query from the templates, taking outbound names for the send
         // queries, the inbound name for the insert and ID lookup, and the blocked-number name for
         // the count; the settings object is stored only after all strings are built.
         set
         {
            // The limit appended here is m_numeroTentativiInvio as it stands at assignment time,
            // not value.NumeroTentativiInvio.
            this.m_sqlqinuscita = SQLQINUSCITA.Replace( "%", value.NomeTabellaSmsInUscita ) + m_numeroTentativiInvio;
            this.m_sqluinviati = SQLUINVIATI.Replace( "%", value.NomeTabellaSmsInUscita );
            this.m_sqluinvioincorso = SQLUINVIOINCORSO.Replace( "%", value.NomeTabellaSmsInUscita );
            this.m_sqluerroreinvio = SQLUERROREINVIO.Replace( "%", value.NomeTabellaSmsInUscita );
            this.m_sqlspriorita = SQLSPRIORITA.Replace( "%", value.NomeTabellaSmsInUscita );
            this.m_sqluprioritainvio = SQLUPRIORITAINVIO.Replace( "%", value.NomeTabellaSmsInUscita );
            this.m_sqlqnewinuscita = SQLQNEWINUSCITA.Replace( "%", value.NomeTabellaSmsInUscita ) + m_numeroTentativiInvio;

            this.m_sqluricevuti = SQLURICEVUTI.Replace( "%", value.NomeTabellaSmsInEntrata );
            this.m_sqliricevuti = SQLIDAINVIARE.Replace( "%", value.NomeTabellaSmsInEntrata );
            this.m_sqlqnewid = SQLQNEWID.Replace( "%", value.NomeTabellaSmsInEntrata );

            this.m_sqlqnumerinonautorizzati = SQLNUMERINONAUTORIZZATI.Replace( "%", value.NomeTabellaNumeriNonAutorizzati);

            this.nomiTabelleDB = value;
         }
      }
      #endregion
      private LoggingLib.ILogger m_logger;
      private System.Timers.Timer m_tmrCheckTable;
      /// <summary>
      /// Reads and writes the polling timer's interval directly, in milliseconds as
      /// System.Timers.Timer uses.
      /// </summary>
      public double tempoAggiornamento
      {
         get { return this.m_tmrCheckTable.Interval; }
         set { this.m_tmrCheckTable.Interval = value; }
      }
      private DatabaseLib.DBBoundary m_db;

      private CommanderStatusValues m_status;

      #endregion
   }
}
