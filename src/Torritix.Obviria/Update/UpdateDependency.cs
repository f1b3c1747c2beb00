using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The dependencies of an update within a bundle, by component identifier.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class UpdateDependency
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateDependency"/> class.
        /// </summary>
        /// <param name="requires">The components this one requires (its children in the dependency tree).</param>
        /// <param name="requiredBy">The components that require this one (its parents).</param>
        /// <param name="composedBy">The root components of the bundle.</param>
        public UpdateDependency(List<Guid> requires, List<Guid> requiredBy, List<Guid> composedBy)
        {
            Requires = requires ?? new List<Guid>();
            RequiredBy = requiredBy ?? new List<Guid>();
            ComposedBy = composedBy ?? new List<Guid>();
        }

        /// <summary>Gets the components this one requires.</summary>
        [DataMember] public List<Guid> Requires { get; private set; }

        /// <summary>Gets the components that require this one.</summary>
        [DataMember] public List<Guid> RequiredBy { get; private set; }

        /// <summary>Gets the root components of the bundle.</summary>
        [DataMember] public List<Guid> ComposedBy { get; private set; }
    }
}
