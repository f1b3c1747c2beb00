namespace Torritix.Obviria.Configuration.Storage
{
    using System;

    /// <summary>
    /// Exception that indicates an error with the data as it is returned from the storage.
    /// </summary>
    public class StorageIntegrityException : ConfigurationException
    {
        /// <summary>
        /// Constructs a new instance of an exception
        /// </summary>
        public StorageIntegrityException() : base()
        {
        }

        /// <summary>
        /// Constructs a new instance of an exception
        /// </summary>
        public StorageIntegrityException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructs a new instance of an exception
        /// </summary>
        public StorageIntegrityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
