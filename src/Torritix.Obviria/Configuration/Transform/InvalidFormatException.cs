/*
 * Sealed ConfigurationException raised when imported input does not follow the expected element
 * structure.
 */
using System;

namespace Torritix.Obviria.Configuration.Transform
{
    public sealed class InvalidFormatException : ConfigurationException
    {
        public InvalidFormatException()
        { }

        public InvalidFormatException(string message)
            : base(message)
        { }

        public InvalidFormatException(string message, Exception innerException)
            : base(message, innerException) 
        { }
    }
}
