/*
 * Configuration exception that wraps an inner exception under a fixed message saying commander
 * creation failed.
 */
using System;
namespace SmsServer.Configuration.Exceptions
{
	/// <summary>
	/// Generata dall'XmlConfigurator nelle funzioni ConfigureCommander().
	/// </summary>
	[Serializable]
	public class CommanderGenerationException : ConfigurationException
	{
		/// <summary>
		/// Callers supply only the cause; the message text never changes.
		/// </summary>
		public CommanderGenerationException(Exception inner) : base("Un errore è avvenuto durante la creazione di un commander", inner) { }
	}
}
