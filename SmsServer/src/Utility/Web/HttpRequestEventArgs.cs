using System;
using System.Net;

namespace SmsServer.Utility.Web
{
    /// <summary>
    /// Una richiesta http ricevuta dal WebServer, con la sua risposta ancora da inviare.
    /// </summary>
    public class HttpRequestEventArgs : EventArgs
    {
        private HttpListenerContext m_requestContext;

        public HttpListenerContext RequestContext
        {
            get { return m_requestContext; }
        }

        public HttpRequestEventArgs(HttpListenerContext requestContext)
        {
            m_requestContext = requestContext;
        }
    }
}
