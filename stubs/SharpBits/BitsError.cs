// Stand-in for SharpBITS.Base's BitsError (IBackgroundCopyError): the error that put a job in its error state.
namespace SharpBits.Base
{
    /// <summary>
    /// The error of a BITS job.
    /// </summary>
    public class BitsError
    {
        internal BitsError(string description, int errorCode)
        {
            Description = description;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the description of the error.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the HRESULT of the error (0x80190000 + the status code for an HTTP error, as BITS reports them).
        /// </summary>
        public int ErrorCode { get; }
    }
}
