/*
 * Base for readers that pull configuration items one at a time from a stream they own. Read
 * returns the next ImportItem, and Dispose closes the stream only when called explicitly, not from
 * the finalizer.
 */
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    public abstract class ConfigImporter
    {
        public Stream Stream { get; private set; }

        internal ConfigImporter(Stream inStream)
        {            
            Stream = inStream;
        }

        ~ConfigImporter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream.Dispose();
            }
        }
        
        internal abstract ImportItem Read();
    }
}
