/*
 * Declares another separate exception type whose constructors pass their arguments unchanged to
 * the Exception base class.
 */
using System;

namespace Elbevo.Services.Exceptions
{
    public class JoinLobbyException : Exception
    {
        public JoinLobbyException() : base()
        {
        }

        public JoinLobbyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Wraps a lower-level failure while keeping it as InnerException.
        /// </summary>
        public JoinLobbyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
