/*
 * Exception type with only a message and an optional inner exception; its three constructors pass
 * straight to the matching base Exception constructors and add no state.
 */
using System;
using System.Net.Http;
using System.Windows.Threading;

namespace Torteza.Exceptions
{
    [Serializable]
    class DispatcherConnectionException : Exception
    {
        public DispatcherConnectionException()
        {
        }

        public DispatcherConnectionException(string message)
            : base(message)
        {
        }

        public DispatcherConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
