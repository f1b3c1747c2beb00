using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A component locked by an ISV lock (its updates are no longer offered).
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ISVComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ISVComponent"/> class.
        /// </summary>
        /// <param name="id">The component ID.</param>
        /// <param name="description">The component description.</param>
        public ISVComponent(string id, string description)
        {
            Id = id;
            Description = description;
        }

        /// <summary>Gets the component ID.</summary>
        [DataMember] public string Id { get; private set; }

        /// <summary>Gets the component description.</summary>
        [DataMember] public string Description { get; private set; }

        /// <inheritdoc />
        public override string ToString() => $"{Description}-{Id}";
    }
}
