/*
 * Exception for a file change that timed out. It can carry a Dispatcher from the Data namespace,
 * but only the message-and-dispatcher constructor sets one.
 */
using System;
using Torteza.Data;

namespace Torteza.Exceptions
{
    [Serializable]
    internal class FileChangeTimeoutException : Exception
    {
        public FileChangeTimeoutException()
        {
        }

        public FileChangeTimeoutException(string message)
            : base(message)
        {
        }

        public FileChangeTimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public FileChangeTimeoutException(string message, Dispatcher dispatcher)
             : base(message)
        {
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// Stays null unless it is set through that constructor or through this setter.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }
    }
}
