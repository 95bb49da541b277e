using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Xsl;
using System.Xml.XPath;
using LoggingLib;
using SmsServer.Communication;
using SmsServer.Utility.Web;

namespace SmsServer.Commander.Web
{
	// Commander TCP-IP (http) per l'invio di SMS
	public class WebCommanderSender : ICommanderSender
	{
		// Timeout della web request sir sisconnessione del modem
		public int Timeout { get { return m_timeout; } set { m_timeout = value; } }
		public LoggingLib.ILogger Logger { get { return m_logger; } set { m_logger = value; } }
		///////////////////////////////////////////////////////////////////////////////

		private WebServer server;

		// URI dove l'ascoltatore è in ascolto
		private Uri m_urlListen;

		/// <summary>
		/// Milliseconds. Zero (the default), negative values and int.MaxValue start no timer, so a
		/// blocking request waits until SendComplete or SendFailed.
		/// </summary>
		private int m_timeout;

		// Dato l'id del sms tiene traccia se l'sms ha fatto una richiesta.
		// Non si può tenere un hashtable di HttpListenerResponse perché considera due dati uguali se hanno lo
		// stesso hascode (casuale), occorre quindi tenere un mapping da case sensitive string -> HttpListenerResponse
		// vedi l'implementazione di Object.GetHashCode().
		// Mapping stringa dell'id dell'sms -> (HttpListenerResponse, Timer)
		private Hashtable m_sms_request_hash;
		/// <summary>
		/// Guards m_sms_request_hash across listener threads, timer callbacks and
		/// SendComplete/SendFailed callers.
		/// </summary>
		private Mutex m_sms_request_hash_mutex;

		private LoggingLib.ILogger m_logger;

		public WebCommanderSender(Uri urlWhereListen)
		{
			m_urlListen = urlWhereListen;
			// A default logger keeps m_logger non-null, so later calls need no null checks unless
			// null is assigned.
			Logger = new LoggingLib.Dummy.DummyLogger();
		}
		public WebCommanderSender(Uri urlWhereListen, int timeout) : this(urlWhereListen) { Timeout = timeout; }
		public WebCommanderSender(Uri urlWhereListen, int timeout, LoggingLib.ILogger logger) : this (urlWhereListen, timeout)
		{
			Logger = logger;
		}

		// Metodo chiamato da HttpRequest. Se alla request manca un header, la request la scartiamo
		// qui invece abbiamo la request e la response per fare il return (fare un response.Close
		// in HttpRequest.Complete() aveva anche causato problemi, non veniva distrutta fino in fondo).
		// Metodo può essere chiamato da più thread.
		private void server_IncomingRequest(object sender, HttpRequestEventArgs e)
		{
			HttpListenerRequest request = e.RequestContext.Request;
			HttpListenerResponse response = e.RequestContext.Response;

			// Key lookups are case-sensitive string matches. A missing field, an invalid number or
			// a text over 160 characters gets a 400 reply and no sms.
			ArrayList Header_Keys = new ArrayList(request.QueryString.Keys);

			// Se non abbiamo i campi
			if (!Header_Keys.Contains("numero") || !Header_Keys.Contains("testo") ||
				((PhoneNumber.isValidNumber(request.QueryString["numero"])) == false) || request.QueryString["testo"].Length > 160)
			{
				// Inviamo un responso http
				SendHttpResponse(response, HttpStatusCode.BadRequest, "Errore nei parametri", m_logger);
			} else {
				m_logger.LogEvents(new LogInformationEvent("Ricevuta una richiesta di invio messaggio da " + request.RemoteEndPoint));

				// Se non è una richiesta bloccante
				if (!(Header_Keys.Contains("blocking") && request.QueryString["blocking"] == "1"))
				{
					// A non-blocking request gets 200 right after dispatch, before the send
					// outcome is known.
					EntitySms sms = new EntitySms(request.QueryString["testo"], DateTime.Now,
						SmsServer.Communication.PhoneNumber.NoNumber,
						new SmsServer.Communication.PhoneNumber(request.QueryString["numero"]),
						100, 
						EntitySms.TipoSms.In_Uscita);
					this.raiseSMSSend(sms);

					this.SendHttpResponse(response, HttpStatusCode.OK);
				} else {	// Se è una richiesta bloccante
					// A blocking request keeps the response open. It is answered by SendComplete,
					// SendFailed or SendTimeout, whichever first removes its entry.
					this.raiseSMSSend(
						new EntitySms(
							request.QueryString["testo"],
							DateTime.Now,
							SmsServer.Communication.PhoneNumber.NoNumber,
							new SmsServer.Communication.PhoneNumber(request.QueryString["numero"]),
							100,
							EntitySms.TipoSms.In_Uscita),
						response);
				}
			}
		}

		// Invia un http senza descrizione
		private void SendHttpResponse(HttpListenerResponse response, HttpStatusCode code)
		{
			SendHttpResponse(response, code, "", m_logger);
		}
		// Invia un http loggando gli eventuali errori
		private static void SendHttpResponse(HttpListenerResponse response, HttpStatusCode code, string description, LoggingLib.ILogger logger)
		{
			try
			{
				// Body example: "14:05:09 - 400 Bad Request: Errore nei parametri". The time
				// format follows the current culture.
				response.StatusCode = (int)code;

				// Scrive la risposta sullo stream
				byte[] bufferOut = System.Text.Encoding.UTF8.GetBytes(
					DateTime.Now.ToLongTimeString() + " - " + response.StatusCode + " " + response.StatusDescription + (
						description == "" ? "" : ": " + description));

				// Set before the first write, because the headers are sent with it.
				response.ContentLength64 = bufferOut.Length;
				response.ContentEncoding = System.Text.Encoding.UTF8;

				response.OutputStream.Write(bufferOut, 0, bufferOut.Length);

				// Chiude la risposta
				response.OutputStream.Close();
				response.Close();
			} catch (Exception e) {
				// La risposta non scritta viene comunque chiusa
				response.Abort();
				// The logger may be null here because this method is static and takes it as an
				// argument.
				if (logger != null) logger.LogEvents(new LogWarningEvent("WebCommanderSender: Impossibile inviare il responso http. StatusCode=" + response.StatusCode.ToString(), e));
			}
		}
		private void raiseSMSSend(EntitySms entitySms)
		{
			raiseSMSSend(entitySms, null);
		}
		private void raiseSMSSend(EntitySms entitySms, HttpListenerResponse response)
		{
			if (SendSms != null)
			{
				// Solo se l'http request comporta una risposta (è bloccante): una sola voce per
				// sms, qualunque sia il numero dei destinatari dell'evento
				if (response != null)
				{
					// A one-shot timer: the period is Infinite. Holding it in the table keeps it
					// reachable until the entry is removed.
					Timer t = null;
					// Se il timeout è minore di infinito ed è > 0 aggiunge un timer per la cancellazione
					if (Timeout > 0 && Timeout < int.MaxValue)
					{
						// SendTimeout reads this array by position: the sms at index 0, the
						// response at index 1.
						t = new Timer(new TimerCallback(SendTimeout), new object[]{entitySms, response}, Timeout, System.Threading.Timeout.Infinite);
					}

					// One entry per sms, keyed by ObjectGuid. Hashtable.Add throws if that guid is
					// already pending.
					m_sms_request_hash_mutex.WaitOne();
					m_sms_request_hash.Add(
						entitySms.ObjectGuid,		// Id sms inviato
						new object[] {
							response,	// Oggetto risposta http da inviare quando arriva conferma da SendComplete o SendFailed
							t			// Timer del timeout di risposta
						});
					
					m_sms_request_hash_mutex.ReleaseMutex();
				}

				// Singolo broadcast
				foreach (SendSmsDelegate d in SendSms.GetInvocationList())
				{
					// Chiama tutti, è di tipo fire and forget
					d.BeginInvoke(this, entitySms, null, null);
				}
			}
		}

		// Se il sender non risponde con la complete entro timeout
		private void SendTimeout(object state)
		{
			object[] o = state as object[];
			EntitySms sms = o[0] as EntitySms;
			HttpListenerResponse response = o[1] as HttpListenerResponse;

			// Whoever removes the entry under the mutex owns the response. This makes timeout,
			// completion and failure reply at most once.
			m_sms_request_hash_mutex.WaitOne();
			// Verifica che siamo noi i responsabili ad inviare la risposta e se possiamo farlo
			// lo toglie d'ora in avanti da hashtable.
			bool found = m_sms_request_hash.ContainsKey(sms.ObjectGuid);
			if (found) m_sms_request_hash.Remove(sms.ObjectGuid);
			m_sms_request_hash_mutex.ReleaseMutex();
			// Siamo stati noi a inviare la risposta?
			if (found)
			{
				SendHttpResponse(response, HttpStatusCode.InternalServerError, "errore invio sms: timeout di risposta dal gateway.", m_logger);
				m_logger.LogEvents(new LogErrorEvent("Timeout di risposta dal gateway.", new TimeoutException("Timeout di risposta dal gateway."), DateTime.Now, LogEventType.Error));
			}
		}

		public event SendSmsDelegate SendSms;

		// Viene chiamato quando l'sms viene inviato corretamente
		public void SendComplete(EntitySms sms, int confirm)
		{
			// No entry means the request was non-blocking or already answered by the timeout, so
			// nothing is sent.
			HttpListenerResponse response = null;
			Timer t = null;

			// Ricupera info sulla richiesta di invio in base all'id dell'sms
			m_sms_request_hash_mutex.WaitOne();
			if (m_sms_request_hash.ContainsKey(sms.ObjectGuid))
			{
				object[] req_info = (object[]) m_sms_request_hash[sms.ObjectGuid];
				response = (HttpListenerResponse) req_info[0];	// Ricupera la response http
				t = (Timer) req_info[1];
				
				// Elimina l'id dell'sms inviato
				m_sms_request_hash.Remove(sms.ObjectGuid);
			}
			m_sms_request_hash_mutex.ReleaseMutex();

			// Finito di inviare l'sms, continua le response http
			if (response != null)
			{
				// Se la richiesta ha un timeout
				if (t != null) t.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);	// Disattiva il timer
				// The timer is stopped before replying. A callback already running finds no entry
				// and stays silent.
				SendHttpResponse(response, HttpStatusCode.OK, "sms inviato con id=" + sms.SentSimID, m_logger);
			}
		}

		// Viene chiamato quando l'sms non viene inviato
		public void SendFailed(EntitySms sms, FailureCause cause) { SendFailed(sms, cause, null); }
		public void SendFailed(EntitySms sms, FailureCause cause, Exception ex)
		{
			HttpListenerResponse response = null;
			Timer t = null;

			// Ricupera info sulla richiesta di invio in base all'id dell'sms
			m_sms_request_hash_mutex.WaitOne();
			if (m_sms_request_hash.ContainsKey(sms.ObjectGuid))
			{
				object[] req_info = (object[]) m_sms_request_hash[sms.ObjectGuid];
				response = (HttpListenerResponse) req_info[0];	// Ricupera la response http
				t = (Timer) req_info[1];

				// Elimina l'id dell'sms inviato
				m_sms_request_hash.Remove(sms.ObjectGuid);
			}
			m_sms_request_hash_mutex.ReleaseMutex();

			// Finito di inviare l'sms, continua le response http
			if (response != null)
			{
				if (t != null) t.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);	// Disattiva il timer
				// The error text is empty when sms.Error is null.
				string err = "";
				if (sms.Error != null) err = sms.Error.ToString();
				SendHttpResponse(response, HttpStatusCode.InternalServerError, "errore invio sms " + err, m_logger);

				m_logger.LogEvents(new LogErrorEvent("Errore nell'invio dell'sms.", sms.Error, DateTime.Now, LogEventType.Error));

				// Errore generatositra gli errori da segnalare dopo aver inviato la risposta http
				if (ex != null) m_logger.LogEvents(new LogErrorEvent("Errore nell'invio dell'sms.", ex, DateTime.Now, LogEventType.Error));
			}
		}

		// Il commander web sender lavora su http, non su porta seriale
		public byte Priority { get { return 100; } }

		/// <summary>
		/// Starting counts as Started. A null server, before Start or after Stop, reports Stopped.
		/// </summary>
		public CommanderStatusValues Status
		{
			get
			{
				switch (server == null ? WebServer.State.Stopped : server.RunState)
				{
					case WebServer.State.Stopped:
					case WebServer.State.Stopping:
						return CommanderStatusValues.Stopped;
					case WebServer.State.Starting:
					case WebServer.State.Started:
						return CommanderStatusValues.Started;
					default:
						return CommanderStatusValues.Stopped;
				}
			}
		} // Stato commander

		/// <summary>
		/// Must run before any request or SendComplete/SendFailed, since it creates the table and
		/// mutex. Calling it again replaces the table and drops pending entries.
		/// </summary>
		public void Start()
		{
			// Crea hashtable per i sms in attesa di risposta
			m_sms_request_hash = new Hashtable();
			m_sms_request_hash_mutex = new Mutex();

			server = new WebServer(m_urlListen);
			// Aggiunge l'event handler
			server.IncomingRequest += new EventHandler<HttpRequestEventArgs>(server_IncomingRequest);

			server.Start();
		}

		/// <summary>
		/// Requires a prior Start; afterwards server is null, so Dispose does nothing.
		/// </summary>
		public void Stop()
		{
			server.Stop();
			// A new delegate with the same target and method equals the subscribed one, so this
			// removes it.
			server.IncomingRequest -= new EventHandler<HttpRequestEventArgs>(server_IncomingRequest);
			server = null;
		}

		public void Dispose()
		{
			if (server != null)
				server.Dispose();
		}
	}
}
