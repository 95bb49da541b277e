/*
 * Wraps the underlying failure from building a gateway under a fixed message; GetGateway throws it
 * for errors not classed as syntax errors.
 */
using System;

namespace SmsServer.Configuration.Exceptions
{
    [Serializable()]
    public class GatewayGenerationException : ConfigurationException
    {
        public GatewayGenerationException(Exception inner)
            : base("Un errore è avvenuto durante la creazione di un gateway", inner)
        { }

    }
}
