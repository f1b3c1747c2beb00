/*
 * Marks the start, end or empty form of a group during import, with an optional version; it is
 * always valid.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    internal sealed class ScopeItem : ImportItem
    {
        public string Name { get; private set; }
        public string Version { get; private set; }
        public ScopeOccurence Occurence { get; private set; }

        public override bool IsValid
        {
            get { return true; }
        }

        public ScopeItem(string name, ScopeOccurence occurence, string version = null)
        {
            Name = name;
            // A null version becomes an empty string, so readers of Version never see null.
            Version = version == null ? string.Empty : version;
            Occurence = occurence;
        }
    }
}
