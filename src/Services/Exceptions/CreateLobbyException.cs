/*
 * Declares a separate exception type that callers can catch on its own; each constructor only
 * forwards its arguments to Exception.
 */
using System;

namespace Elbevo.Services.Exceptions
{
    public class CreateLobbyException : Exception
    {
        public CreateLobbyException() : base()
        {
        }

        public CreateLobbyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying cause reachable through InnerException.
        /// </summary>
        public CreateLobbyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
