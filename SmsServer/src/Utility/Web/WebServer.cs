using System;
using System.Net;

namespace SmsServer.Utility.Web
{
    /// <summary>
    /// Server http su HttpListener: ogni richiesta all'uri dato scatena IncomingRequest su un thread
    /// del pool, e chi gestisce l'evento chiude la risposta.
    /// </summary>
    public class WebServer : IDisposable
    {
        public enum State
        {
            Stopped, Stopping, Starting, Started
        }

        public event EventHandler<HttpRequestEventArgs> IncomingRequest;

        private HttpListener m_listener;
        private volatile State m_runState;

        public State RunState
        {
            get { return m_runState; }
        }

        /// <summary>
        /// L'uri deve terminare con "/", come vuole HttpListener.
        /// </summary>
        public WebServer(Uri listenUri)
        {
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(listenUri.ToString());
            m_runState = State.Stopped;
        }

        public void Start()
        {
            m_runState = State.Starting;
            m_listener.Start();
            m_runState = State.Started;
            m_listener.BeginGetContext(RequestReceived, null);
        }

        private void RequestReceived(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = m_listener.EndGetContext(result);
                // Si rimette in ascolto prima di gestire la richiesta, così più richieste sono
                // servite insieme.
                m_listener.BeginGetContext(RequestReceived, null);
            }
            catch (Exception)
            {
                // Il listener è stato arrestato
                return;
            }
            if (IncomingRequest != null)
                IncomingRequest(this, new HttpRequestEventArgs(context));
        }

        public void Stop()
        {
            m_runState = State.Stopping;
            m_listener.Stop();
            m_runState = State.Stopped;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
