/*
 * Exception type with the three standard Exception constructors.
 */
using System;

namespace Torritix.Obviria.Configuration
{
    public class ConfigurationException : Exception
    {
        public ConfigurationException()
        {
        }

        public ConfigurationException(string message)
            : base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
