/*
 * Exception with only a message and an optional inner exception; every constructor forwards to the
 * matching base constructor.
 */
using System;

namespace Torteza.Exceptions
{
    [Serializable]
    internal class NullValueException : Exception
    {
        public NullValueException()
        {
        }

        public NullValueException(string message)
            : base(message)
        {
        }

        public NullValueException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
