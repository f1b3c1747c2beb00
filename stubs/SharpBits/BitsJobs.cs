// Stand-in for SharpBITS.Base's BitsJobs (IEnumBackgroundCopyJobs): the jobs of the current user by id.
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
    /// <summary>
    /// The BITS jobs of the current user, by job id.
    /// </summary>
    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }
}
