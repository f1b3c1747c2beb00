/*
 * Keeps one FileTransferManager per appID for the life of the process, so every caller with the
 * same appID shares its operations and BITS polling. Lookup and creation run under a static lock,
 * so each key's manager, and its BITS job cleanup, is constructed at most once.
 */
using Torritix.Obviria.FrameworkCore;
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Transfer
{
    public class FileTransferManagerFactory
    {
        public static IFileTransferManager GetTransferManager(string appID)
        {
            try
            {
   
                if (string.IsNullOrEmpty(appID))
                    throw new ArgumentNullException("Null or emtpy appId");

                lock (_lock)
                {
                    // Keys use the dictionary's default case-sensitive comparer, so IDs differing
                    // only in case get separate managers.
                    if (_managers.ContainsKey(appID))
                        return _managers[appID];

                    _managers.Add(appID, new FileTransferManager(appID));
                    return _managers[appID];
                }

                }
            catch (Exception)
            {
                throw;
            }
        }

        static readonly Dictionary<string, IFileTransferManager> _managers = new Dictionary<string, IFileTransferManager>();
        static object _lock = new object();

    }
}
