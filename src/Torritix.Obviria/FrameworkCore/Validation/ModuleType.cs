namespace Torritix.Obviria.FrameworkCore.Validation
{
    /// <summary>
    /// The kind of a DLL found in the service shell's module folder; it decides whether and in which order the DLL
    /// is registered (libraries first, then stubs, then the principal services).
    /// </summary>
    public enum ModuleType
    {
        /// <summary>Not a .NET assembly, or not readable.</summary>
        None = 0,

        /// <summary>A .NET assembly that does not declare a module (no <c>[assembly: Guid]</c>).</summary>
        Unknown,

        /// <summary>A module without services: a library that other modules depend on.</summary>
        DLibrary,

        /// <summary>A module with services that is not a principal.</summary>
        ServiceStub,

        /// <summary>A principal service module (its name ends with ".Principal").</summary>
        ServiceCore,
    }
}
