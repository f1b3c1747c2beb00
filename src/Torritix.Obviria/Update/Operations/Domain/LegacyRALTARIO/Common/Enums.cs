using System;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyRALTARIO.Common
{
    #region Update Operation

    /// <summary>
    /// This describes the types of catalogs that are used by the client.
    /// </summary>
    [Flags]
    public enum ClientCatalogType
    {
        /// <summary>
        /// This defines the usage of the primary catalog type, typically obtained from Torritix.
        /// </summary>
        Pdk = 0x01,
        /// <summary>
        /// This defines the usage of the custom PDK, typically configured by an IT 
        /// administrator internally using the Torritix Custom Catalog Generator.
        /// </summary>
        CustomPdk = 0x02,
        /// <summary>
        /// This defines the usage of the secondary catalog type, which is typically used
        /// when <see cref="Pdk"/> and <see cref="CustomPdk"/> do not contain the software
        /// being searched for.  This is also typically provided by Torritix.
        /// </summary>
        Isv = 0x04,
    }

    #endregion

    #region Driver Loader
    //
    // The order of these enums is important as the lower value indicates a higher priority
    //

    /// <summary>
    /// The results for determining if a given driver library is valid for the current system.
    /// </summary>
    public enum VerifyDriverLibraryResult
    {
        ///
        /// The driver library is valid for the system
        /// 
        ValidForSystem = 0x00000000,     // OS and Model IDs match system

        ///
        /// The driver library does not match the current system model ID.  This driver library cannot be used
        /// for the current system.
        /// 
        ModelMismatch,

        ///
        /// The driver library does not match the current system's operating system.  This driver library cannot be 
        /// used for the current system.
        /// 
        OsMismatch,

        ///
        /// The hash file could not be found, so it cannot be determined what model or operating system the driver 
        /// library applies to.
        /// 
        NoDriverDataFound
    }

    

    /// <summary>
    /// The results of attempting to find a driver library on the system.
    /// </summary>
    public enum DetermineSystemDriverLibraryResult
    {
        ///
        /// The driver library to use for the system was successfully determined.  Returned with GotDriverLibraryForSystem.
        /// 
        Success = 0x00000000,

        ///
        /// No matching model ID was found for this system.  It is assumed that the driver library directory is 
        /// incorrect or has been tampered with.
        /// 
        ModelNotFound,

        ///
        /// The operating system could not be determined.  This error cannot occur on a legitamate copy of Windows,
        /// so is it assumed that the perpetrator has altered the OS version number.
        /// 
        OsNotFound,

        /// <summary>
        /// The current system model is not currently supported by Torritix.Asimov Update but 
        /// can still be updated using other operations like the other support model.
        /// </summary>
        ModelNotSupported
    }

    /// <summary>
    /// Flags that describe the sources for blocklist, iiant and hiddenlist beliefs for individual updates
    /// </summary>
    /// <remarks>
    /// A zero value also has meaning that the lists were ineffective.
    /// </remarks>
    [Flags]
    public enum PrecedenceFlags
    {
        /// <summary>
        /// A black- or hiddenlisted flag was found, meaning that the item can be ignored by the client, according
        /// to precedence rules.
        /// </summary>
        Ignore = 1,
        /// <summary>
        /// The update was blocklisted.
        /// </summary>
        Blocklist = 2,
        /// <summary>
        /// A whitelist or greenlist was applied to this update.
        /// </summary>
        Greenlist = 4,
        /// <summary>
        /// A hiddenlist was applied to this update.
        /// </summary>
        Hiddenlist = 8

    }

    #endregion
}
