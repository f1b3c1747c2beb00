using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// Identifies a client application that calls the update service.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ApplicationInfo : IEquatable<ApplicationInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationInfo"/> class.
        /// </summary>
        /// <param name="name">The application name.</param>
        /// <param name="version">The application version.</param>
        /// <param name="telemetryConsent">Whether the user consented to telemetry (null when unknown).</param>
        public ApplicationInfo(string name, string version, bool? telemetryConsent = null)
        {
            Name = name;
            Version = version;
            TelemetryConsent = telemetryConsent;
        }

        /// <summary>Gets the application name; it also names the owner of a service operation.</summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>Gets the application version.</summary>
        [DataMember]
        public string Version { get; private set; }

        /// <summary>Gets whether the user consented to telemetry (null when unknown).</summary>
        [DataMember]
        public bool? TelemetryConsent { get; private set; }

        /// <summary>Two application infos are equal when name and version are equal.</summary>
        /// <param name="other">The other application info.</param>
        /// <returns>true when equal.</returns>
        public bool Equals(ApplicationInfo other)
        {
            return other != null
                && string.Equals(Name, other.Name, StringComparison.Ordinal)
                && string.Equals(Version, other.Version, StringComparison.Ordinal);
        }

        /// <inheritdoc />
        public override bool Equals(object obj) => Equals(obj as ApplicationInfo);

        /// <inheritdoc />
        public override int GetHashCode() => ((Name ?? string.Empty) + "|" + (Version ?? string.Empty)).GetHashCode();

        /// <inheritdoc />
        public override string ToString() => Name + " " + Version;
    }
}
