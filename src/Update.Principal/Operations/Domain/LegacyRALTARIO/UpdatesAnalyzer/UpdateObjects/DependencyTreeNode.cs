using System.Collections.Generic;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.UpdatesAnalyzer.UpdateObjects
{
    /// <summary>
    /// The place of a catalog component in the dependency graph of the applicable updates. Each node's
    /// <see cref="ComponentID"/> is the component's identifier (a GUID as text).
    /// </summary>
    public class DependencyTreeNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyTreeNode"/> class.
        /// </summary>
        /// <param name="componentId">The component's identifier.</param>
        public DependencyTreeNode(string componentId)
        {
            ComponentID = componentId;
        }

        /// <summary>Gets the component's identifier (GUID text).</summary>
        public string ComponentID { get; }

        /// <summary>Gets the roots of the graphs this component belongs to (components no other component requires).</summary>
        public List<DependencyTreeNode> RootComponentNode { get; } = new List<DependencyTreeNode>();

        /// <summary>Gets the components that require this component.</summary>
        public List<DependencyTreeNode> ParentDependencyComponent { get; } = new List<DependencyTreeNode>();

        /// <summary>Gets the components this component requires.</summary>
        public List<DependencyTreeNode> ChildDependencyComponents { get; } = new List<DependencyTreeNode>();
    }
}
