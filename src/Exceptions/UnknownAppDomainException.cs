/*
 * Exception that wraps an AppDomain exception object that is not an Exception.
 */
using System;

namespace Torteza.Exceptions
{
    internal class UnknownAppDomainException : Exception
    {
        public UnknownAppDomainException(string msg) : base(msg)
        {
        }
    }
}
