/*
 * Polls the outbound SMS table on a timer and hands each pending message to the subscribers of
 * SendSms; it also stores incoming messages in the inbound table. On each tick the timer is
 * stopped and the pending rows are read. Each row is flagged as in progress and then raised to
 * every subscriber on its own thread, and the timer restarts only while the commander is Started.
 * SendComplete and SendFailed update the row afterwards: success marks it sent, while failure
 * raises its attempt count and may lower its priority. Start opens the database connection before
 * the timer runs, and the timer object doubles as the lock guarding status changes.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using SmsServer.Configuration;
using SmsServer.Communication;
using DatabaseLib;
using LoggingLib;
using SmsServer.Commander;
using DatabaseLib.DBExceptions;
using System.Threading;

namespace SmsServer.Commander.MySql
{
   partial class MySqlCommander : ICommanderReceiver, ICommanderSender
   {
      #region COSTRUTTORI

      public MySqlCommander( DBBoundary db, ImpostazioniCommander nomiTabelleDB, ILogger logger )
      {
         this.m_logger = logger;
         this.m_logger.Section = "MySqlCommander";

         // Must be assigned before NomiTabelle, because that setter appends this value to the two
         // polling queries; set afterwards, the queries would end in "tentativi < 0".
         this.m_numeroTentativiInvio = nomiTabelleDB.NumeroTentativiInvio;

         this.NomiTabelle = nomiTabelleDB;
         this.m_db = db;
         this.m_tmrCheckTable = new System.Timers.Timer( nomiTabelleDB.TempoAggiornamentoLettura );
         this.m_tmrCheckTable.Elapsed += new ElapsedEventHandler( this.m_tmrCheckTable_Elapsed );
         
         m_logger.LogEvents( new LogDebugEvent( "Commander inizializzato", GetType() ) );
         m_status = CommanderStatusValues.Stopped;
      }

      #endregion

      #region FUNZIONI TIMER
      /// <summary>
      /// Stopping the timer first keeps ticks from overlapping while a slow query or a long list is
      /// processed, since the timer would otherwise keep firing on its interval.
      /// </summary>
      private void m_tmrCheckTable_Elapsed( object sender, ElapsedEventArgs e )
      {
         this.m_tmrCheckTable.Stop();

         try
         {
            // The COUNT result is unboxed as long, and the full row read happens only when at
            // least one message is pending.
            if ((long)m_db.GetScalar( m_sqlqnewinuscita ) > 0 )
            {
               List<EntitySms> sms = LeggiMessaggiDaInviare();
               for (int i = 0; i < sms.Count; i++)
	            {
                  EntitySms msg = sms[i];
                  m_logger.LogEvents( new LogInformationEvent( "Trovato sms da inviare:\r\n" + msg.ToString() ) );
                  // Flagging the row before raising the event keeps the next poll from selecting
                  // it again, because both polling queries require invioInCorso = FALSE.
                  MarcaMessaggioInvioInCorso( msg );
                  RaiseSendSms( msg );
                  m_logger.LogEvents( new LogDebugEvent( "Evento SendSms scatenato per sms.ID="+msg.ID, GetType() ) );
               }
            }
         }
         catch ( Exception ex )
         {
            // Errors are logged and swallowed so the timer can still restart below; an exception
            // on one message skips the rest of that list until a later tick.
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore durante il controllo di nuovi sms da inviare:" + ex.Message, ex ) );
         }

         // Not after a Stop that came while this ran.
         lock ( this.m_tmrCheckTable )
            if ( m_status == CommanderStatusValues.Started )
               this.m_tmrCheckTable.Start();
      }
      #endregion

      #region FUNZIONI PER LETTURA MESSAGGI
      /// <summary>
      /// Reads every row matched by the polling query into EntitySms objects typed In_Uscita. The
      /// reader is closed in finally whether or not reading fails, and a failure is logged and
      /// rethrown to the tick handler.
      /// </summary>
      private List<EntitySms> LeggiMessaggiDaInviare()
      {
         List<EntitySms> lista = new List<EntitySms>( 1 );
         SmartDataReader reader = null;

         try
         {
            reader = this.m_db.GetSmartReader( this.m_sqlqinuscita );

            while (reader.Read())
            {
               // The ID column is read as a decimal and converted to ulong, and the sender and
               // recipient strings are wrapped as PhoneNumber values.
               lista.Add( new EntitySms( reader.ReadULongFromDecimal( "ID" ),
                                          reader.ReadString( "testo" ),
                                          reader.ReadDateTimeSecure( "data" ),
                                          new PhoneNumber( reader.ReadString( "mittente" ) ),
                                          new PhoneNumber( reader.ReadString( "destinatario" ) ),
                                          reader.ReadByte( "priorita" ),
                                          EntitySms.TipoSms.In_Uscita,
                                          reader.ReadBool("flash") ) );
            }
         }
         catch ( Exception ex )
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore durante la lettura di nuovi messaggi da inviare", ex ) );
            throw ex;
         }
         finally
         {
            if ( reader != null )
               reader.Reader.Close();
         }

         return lista;
      }

      /// <summary>
      /// Sets the row as sent and clears its in-progress and error flags. It overwrites data with
      /// the message timestamp and mittente with the sender number, using an empty string when the
      /// message has no sender.
      /// </summary>
      private void MarcaMessaggioInviato( EntitySms sms )
      {
         try
         {
            this.m_db.SecureExecuteSQL( String.Format( this.m_sqluinviati, 
                                                       Utils.GetSQLDate( sms.Timestamp ), 
                                                       (sms.Mittente != null ? Utils.GetSQLCleanString( sms.Mittente.CompleteNumber ) : ""), 
                                                       sms.ID ) );
            m_logger.LogEvents( new LogDebugEvent( "Sms marcato come inviato. sms.ID=" + sms.ID, GetType() ) );
         }
         catch (Exception ex)
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore durante la marcatura come inviato del messaggio: " + sms, ex ) );
            throw ex;
         }
      }
      private void MarcaMessaggioInvioInCorso( EntitySms sms )
      {
         try
         {
            this.m_db.SecureExecuteSQL( m_sqluinvioincorso + sms.ID );
            m_logger.LogEvents( new LogDebugEvent( "Sms marcato come invioInCorso. sms.ID=" + sms.ID, GetType() ) );
         }
         catch (Exception ex)
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore durante la marcatura come invioInCorso del messaggio: " + sms, ex ) );
            throw ex;
         }
      }
      /// <summary>
      /// Clears the in-progress flag, sets the error flag and adds one to tentativi, then reads
      /// tentativi back to decide on the priority change.
      /// </summary>
      private void MarcaMessaggioFallito( EntitySms sms )
      {
         try
         {
            this.m_db.SecureExecuteSQL( m_sqluerroreinvio + sms.ID );
            int tentativi = (byte)m_db.GetScalar( this.m_sqlspriorita + sms.ID );
            // Priority drops by one only while tentativi is at most the limit, and never below
            // zero. Example with a limit of 3: after the first failure tentativi is 1, so priorita
            // goes from 2 to 1; once tentativi reaches 3, the polling queries, which need
            // tentativi < 3, stop selecting the row.
            if( !(tentativi > m_numeroTentativiInvio) )
            {
               this.m_db.SecureExecuteSQL( this.m_sqluprioritainvio + sms.ID );
            }            
            m_logger.LogEvents( new LogDebugEvent( "Sms marcato come invioFallito. sms.ID=" + sms.ID, GetType() ) );
         }
         catch ( Exception ex )
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore durante la marcatura come invioFallito del messaggio: " + sms, ex ) );
            throw ex;
         }
      }
      #endregion

      #region FUNZIONI SALVATAGGIO MESSAGGI RICEVUTI

      /// <summary>
      /// Stores an incoming message unless its sender appears in the blocked-number table. It then
      /// reads back the new row's ID by matching text, sender and date, and writes that ID into
      /// sms, which the caller sees through ref. A blocked sender is only logged, and sms.ID stays
      /// as it was. Mittente must not be null. Any error is logged and rethrown with its stack
      /// intact.
      /// </summary>
      public void SmsReceived( ref EntitySms sms )
      {
         m_logger.LogEvents( new LogDebugEvent( "Ricevuto nuovo messaggio. sms.ID:" + sms.ID, GetType() ) );
         
         try
         {
            if( Convert.ToInt32( m_db.GetScalar( string.Format( m_sqlqnumerinonautorizzati, Utils.GetSQLCleanString( sms.Mittente.CompleteNumber ) ) ) ) == 0 )
            {
                 this.m_db.SecureExecuteSQL( string.Format( this.m_sqliricevuti, 
                                                            sms.Destinatario != null ? Utils.GetSQLCleanString( sms.Destinatario.CompleteNumber ) : "",
                                                            Utils.GetSQLCleanString( sms.Testo ), 
                                                            Utils.GetSQLCleanString( sms.Mittente.CompleteNumber ), 
                                                            Utils.GetSQLDate( sms.Timestamp ) ) );
                                                            
                // The ID comes back as a boxed decimal, so it is unboxed to decimal before the
                // conversion to ulong.
                sms.ID = (ulong)(decimal)m_db.GetScalar( string.Format( m_sqlqnewid, 
                                                                        Utils.GetSQLCleanString( sms.Testo ), 
                                                                        Utils.GetSQLCleanString( sms.Mittente.CompleteNumber ), 
                                                                        Utils.GetSQLDate( sms.Timestamp ) ) );
                                                                        
                m_logger.LogEvents( new LogInformationEvent( "Nuovo sms ricevuto correttamente e salvato nel db. sms:"+sms ) );
            }
            else
            {
               m_logger.LogEvents( new LogInformationEvent( "Sms Non Autorizzato. sms:"+sms ) );
            }
         }
         catch ( Exception ex )
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore durante il salvataggio del messaggio: " + sms, ex ) );
            throw;
         }
      }

      #endregion

      #region IMPLEMENTAZIONE ICommander
      public byte Priority
      {
         get
         {
            return 1;
         }
      }
      public CommanderStatusValues Status
      {
         get { return m_status; }
      }
      /// <summary>
      /// Connects to the database before starting the timer, so a failed connection leaves the
      /// status Stopped and is logged and rethrown; a second call while Started does nothing.
      /// </summary>
      public void Start()
      {
         if( m_status == CommanderStatusValues.Started ) return;
         try
         {
            this.m_db.Connect();
            lock ( this.m_tmrCheckTable )
            {
               this.m_tmrCheckTable.Start();
               m_logger.LogEvents( new LogInformationEvent( "MySqlCommander avviato correttamente." ) );
               m_status = CommanderStatusValues.Started;
            }
         }
         catch ( Exception ex )
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore l'avvio del MySqlCommander", ex ) );
            throw ex;
         }
      }
      /// <summary>
      /// Stops polling under the same lock the tick handler takes before deciding whether to
      /// restart the timer. The status ends as Stopped even if stopping throws, and sends already
      /// running on their own threads are not interrupted.
      /// </summary>
      public void Stop()
      {
         if( m_status == CommanderStatusValues.Stopped ) return;
         try
         {
            lock ( this.m_tmrCheckTable )
            {
               this.m_tmrCheckTable.Stop();
               m_logger.LogEvents( new LogInformationEvent( "MySqlCommander arrestato correttamente." ) );
               m_status = CommanderStatusValues.Stopped;
            }
         }
         catch ( Exception ex )
         {
            m_logger.LogEvents( new LogFatalErrorEvent( "Errore l'arresto del MySqlCommander", ex ) );
            m_status = CommanderStatusValues.Stopped;
            throw ex;
         }
      }
      /// <summary>
      /// Only the timer is disposed; m_db is not closed here.
      /// </summary>
      public void Dispose()
      {
         this.m_tmrCheckTable.Dispose();
      }
      #endregion

      #region IMPLEMENTAZIONE LISTENER SMS
      public event SendSmsDelegate SendSms;

      /// <summary>
      /// Carries the subscriber and the message into the worker thread, since
      /// ParameterizedThreadStart passes a single object.
      /// </summary>
      private struct SmsSendParameters
      {
         public SendSmsDelegate smsDelegate;
         public EntitySms sms;
      }

      /// <summary>
      /// Each subscriber runs on its own new thread, so a slow subscriber blocks neither the
      /// polling tick nor the other subscribers, and an exception in one never returns to this
      /// method.
      /// </summary>
      private void RaiseSendSms( EntitySms sms )
      {
         if (SendSms == null) return;
         Delegate[] subscribers = SendSms.GetInvocationList();
         for (int i = 0; i < subscribers.Length; i++)
         {
            SendSmsDelegate svDelegate = (SendSmsDelegate)subscribers[i];

            Thread t = new Thread( new ParameterizedThreadStart(StartSmsSend) );
            SmsSendParameters o;
            o.sms = sms;
            o.smsDelegate = svDelegate;
            t.Start( o );
         }
      }
      private void StartSmsSend( object s )
      {
         SmsSendParameters o = (SmsSendParameters)s;
         o.smsDelegate( this, o.sms );
      }

      /// <summary>
      /// Entry point for reporting a finished send: the row is marked sent, and a database error is
      /// rethrown to the caller.
      /// </summary>
      public void SendComplete( EntitySms sms, int confirm )
      {
         m_logger.LogEvents( new LogDebugEvent( "Invio completato del messaggio: sms.ID:" + sms.ID, GetType() ) );
         MarcaMessaggioInviato( sms );
      }

      public void SendFailed( EntitySms sms, FailureCause cause )
      {
         SendFailed(sms, cause, null);
      }

      /// <summary>
      /// ex may be null, as it is from the two-argument overload, and it only goes into the log;
      /// the cause is logged as well, but the row update is the same for every cause.
      /// </summary>
      public void SendFailed( EntitySms sms, FailureCause cause, Exception ex )
      {
         m_logger.LogEvents( new LogDebugEvent( "Invio fallito del messaggio: sms.ID:" + sms.ID + " causa: " + cause.ToString(), GetType(), ex ) );
         MarcaMessaggioFallito( sms );
      }

      #endregion
   }
}
