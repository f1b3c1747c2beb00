/*
 * Base for writers that serialise configuration to a stream they own. Callers invoke Start, then
 * nested EnterScope with Add or AddDefault and a matching ExitScope, then Finish; Dispose closes
 * the stream.
 */
using System.IO;

namespace Torritix.Obviria.Configuration.Transform
{
    public abstract class ConfigExporter : System.IDisposable
    {
        public Stream Stream { get; private set; }

        internal ConfigExporter(Stream outStream)
        {            
            Stream = outStream;
        }

        ~ConfigExporter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the stream is disposed only through an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stream.Dispose();
            }
        }

        internal abstract void Start();

        internal abstract void EnterScope(string scopeName, string version = null);

        internal abstract void Add(string propertyName, System.Type propertyType, object propertyValue);

        internal abstract void AddDefault(string propertyName);

        internal abstract void ExitScope(string scopeName);

        internal abstract void Finish();
    }
}
