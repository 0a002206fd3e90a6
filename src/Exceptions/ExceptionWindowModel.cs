/*
 * Immutable view data for an exception window: the exception, its full type name and an optional
 * prefix.
 */
using System;

namespace Torteza.Exceptions
{
    internal class ExceptionWindowModel
    {
        public string Prefix { get; }
        public Exception Exception { get; }
        public string ExceptionType { get; }

        public ExceptionWindowModel(Exception exc, string prefix = null)
        {
            Exception = exc;
            ExceptionType = exc.GetType().FullName;
            Prefix = prefix;
        }
    }
}
