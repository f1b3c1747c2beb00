namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// The GUI's copy of an update package as the service describes it (the service's TorritixUpdatePackageInfo
    /// mapped by the update view model), shown and selected through <see cref="ComponentInfo"/>.
    /// </summary>
    public class SoftwareComponent
    {
        /// <summary>
        /// The unique identifier of the package (a GUID as text).
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// The release ID of the package.
        /// </summary>
        public string ReleaseID { get; set; }

        /// <summary>
        /// The display name.
        /// </summary>
        public DisplayString Name { get; set; }

        /// <summary>
        /// The vendor's version of the package.
        /// </summary>
        public string VendorVersion { get; set; }

        /// <summary>
        /// Torritix's version of the package.
        /// </summary>
        public string TorritixVersion { get; set; }

        /// <summary>
        /// The release date.
        /// </summary>
        public string ReleaseDate { get; set; }

        /// <summary>
        /// The criticality: Value is the numeric criticality, Display its name.
        /// </summary>
        public ComponentValue Criticality { get; set; }

        /// <summary>
        /// The component type: Value is the type code (e.g. BIOS, DRVR), Display its name.
        /// </summary>
        public ComponentValue ComponentType { get; set; }

        /// <summary>
        /// The category: Value is the category code, Display its name.
        /// </summary>
        public ComponentValue Category { get; set; }

        /// <summary>
        /// The path of the package file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The size of the package file in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The description.
        /// </summary>
        public DisplayString Description { get; set; }
    }

    /// <summary>
    /// A text shown to the user.
    /// </summary>
    public class DisplayString
    {
        /// <summary>
        /// The text.
        /// </summary>
        public CDataString Display { get; set; }

        /// <inheritdoc />
        public override string ToString() => (string)Display;
    }

    /// <summary>
    /// A coded value with its display text.
    /// </summary>
    public class ComponentValue
    {
        /// <summary>
        /// The display text.
        /// </summary>
        public CDataString Display { get; set; }

        /// <summary>
        /// The code.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// A text that the catalog holds as character data; converts to and from string.
    /// </summary>
    public class CDataString
    {
        /// <summary>
        /// The text.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Wraps a text.
        /// </summary>
        public static explicit operator CDataString(string value) => value == null ? null : new CDataString { Value = value };

        /// <summary>
        /// Unwraps the text.
        /// </summary>
        public static implicit operator string(CDataString value) => value?.Value;

        /// <inheritdoc />
        public override string ToString() => Value;
    }
}
