/*
 * Carries a transfer failure message with a numeric code, such as an FTP or HTTP status code taken
 * from a server response.
 */
namespace Torritix.Obviria.Transfer
{
    using System;

    public class TransferException : Exception
    {
        public TransferException(string message, int errorCode)
            : base(message)
        {
            this.ErrorCode = errorCode;
            this.Description = message;
        }

        public string Description { get; private set; }

        public int ErrorCode { get; private set; }
    }
}
