/*
 * Defines a serializable CommunicationException subtype for the no-SIM case, with the usual
 * exception constructors passing their arguments to the matching base ones.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SmsServer.Communication.CommunicationExceptions
{
    /// <summary>
    /// The exception that is thrown when there is no SIM inserted.
    /// </summary>
    [Serializable]
    public class NoSimInsertedException : CommunicationException
    {
        #region Constructors

        public NoSimInsertedException()
        {

        }

        public NoSimInsertedException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Keeps the triggering exception as InnerException.
        /// </summary>
        public NoSimInsertedException(string message, Exception inner)
            : base(message, inner)
        {

        }

        /// <summary>
        /// The serialization runtime uses this constructor to rebuild the exception. The class adds
        /// no fields, so the base class restores all state.
        /// </summary>
        protected NoSimInsertedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        #endregion
    }
}
