// Stand-in for SharpBITS.Base's BitsFiles and BitsFile (IEnumBackgroundCopyFiles, IBackgroundCopyFile): the
// files of a job.
using System.Collections.Generic;

namespace SharpBits.Base
{
    /// <summary>
    /// A file of a BITS job.
    /// </summary>
    public class BitsFile
    {
        internal BitsFile(string remoteName, string localName)
        {
            RemoteName = remoteName;
            LocalName = localName;
        }

        /// <summary>
        /// Gets the URL or path the file is transferred from.
        /// </summary>
        public string RemoteName { get; }

        /// <summary>
        /// Gets the local path the file is transferred to.
        /// </summary>
        public string LocalName { get; }
    }

    /// <summary>
    /// The files of a BITS job, in the order they were added.
    /// </summary>
    public class BitsFiles : List<BitsFile>
    {
    }
}
