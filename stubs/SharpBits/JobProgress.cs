// Stand-in for SharpBITS.Base's JobProgress (BG_JOB_PROGRESS): the byte counts of a job.
namespace SharpBits.Base
{
    /// <summary>
    /// The progress of a BITS job at the time it was read.
    /// </summary>
    public class JobProgress
    {
        internal JobProgress(ulong bytesTotal, ulong bytesTransferred)
        {
            BytesTotal = bytesTotal;
            BytesTransferred = bytesTransferred;
        }

        /// <summary>
        /// Gets the number of bytes to transfer; <see cref="ulong.MaxValue"/> while a file's size is not known yet.
        /// </summary>
        public ulong BytesTotal { get; }

        /// <summary>
        /// Gets the number of bytes transferred.
        /// </summary>
        public ulong BytesTransferred { get; }
    }
}
