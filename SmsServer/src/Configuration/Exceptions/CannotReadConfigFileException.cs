/*
 * Configuration exception that keeps a caller-supplied message and the underlying inner exception.
 */
using System;

namespace SmsServer.Configuration.Exceptions
{
	[Serializable]
	public class CannotReadConfigFileException : ConfigurationException
	{
		public CannotReadConfigFileException(string message, Exception inner) : base(message, inner) { }
	}
}
