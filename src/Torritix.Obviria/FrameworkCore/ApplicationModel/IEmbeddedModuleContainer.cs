using System;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// The half of a module container that lives in the module's own application domain and loads the module there.
    /// </summary>
    public interface IEmbeddedModuleContainer
    {
        /// <summary>The full path of the loaded module file.</summary>
        string ModulePathName { get; }

        /// <summary>The module's GUID, from its <c>[assembly: Guid]</c>.</summary>
        Guid ModuleGuid { get; }

        /// <summary>Loads the module.</summary>
        /// <param name="modulePathName">The module file.</param>
        /// <returns>True when the module is loaded.</returns>
        bool Load(string modulePathName);

        /// <summary>Unloads the module and releases the container.</summary>
        /// <param name="unloadReason">Why the module is unloaded.</param>
        void Unload(ModuleUnloadReason unloadReason);
    }
}
