/*
 * Common base for the items an importer returns, each reporting whether it is complete.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    internal abstract class ImportItem 
    {
        public abstract bool IsValid { get; }
    }
}
