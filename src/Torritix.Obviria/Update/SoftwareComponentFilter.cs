using System;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The view of an update that filter expressions (<c>Expression&lt;Predicate&lt;SoftwareComponentFilter&gt;&gt;</c>)
    /// test: criticality, component type code and category code. Clients build the expressions; the service
    /// evaluates them against each update it found.
    /// </summary>
    public sealed class SoftwareComponentFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareComponentFilter"/> class.
        /// </summary>
        /// <param name="updatePackageInfo">The update to filter.</param>
        public SoftwareComponentFilter(TorritixUpdatePackageInfo updatePackageInfo)
        {
            if (updatePackageInfo == null)
            {
                throw new ArgumentNullException(nameof(updatePackageInfo));
            }

            Criticality = updatePackageInfo.Criticality;
            ComponentType = (string)updatePackageInfo.ComponentType?.Value ?? string.Empty;
            Category = (string)updatePackageInfo.Category?.Value ?? string.Empty;
            IsIsvLocked = updatePackageInfo.IsIsvLocked;
        }

        /// <summary>Gets the criticality.</summary>
        public Criticality Criticality { get; }

        /// <summary>Gets the component type code (e.g. "DRVR").</summary>
        public string ComponentType { get; }

        /// <summary>Gets the category code (e.g. "NI").</summary>
        public string Category { get; }

        /// <summary>Gets whether the update is locked by an ISV lock.</summary>
        public bool IsIsvLocked { get; }
    }
}
