/*
 * Builds the ComputerSystemModel data contract from one WMI computer-system record, copying each
 * property together with its Is…Null flag where the model has one. The first constructor walks all
 * 64 properties by index, and the second copies only the names a caller lists. Each property is
 * copied inside its own try block, so one that throws is traced and skipped while the others are
 * still filled in. When the service configuration's demo mode is on, Manufacturer and Model are
 * replaced with fixed demo values before the model leaves this class. Failures go to
 * System.Diagnostics.Trace through TraceLogger, not to the service logger.
 */
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.ServiceShell.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The contract name is the base type's, so instances serialize and reach clients as
    /// ComputerSystemModel.
    /// </summary>
    [Serializable]
    [DataContract (Name="ComputerSystemModel")]
    internal sealed class ComputerSystemModelFinal : ComputerSystemModel 
    {
        /// <summary>
        /// Writes the message, then the exception's message and stack trace as separate lines,
        /// skipping any part that is missing or blank.
        /// </summary>
        private void TraceLogger(string message, Exception ex = null)
        {
            // Output goes to the System.Diagnostics.Trace listeners, not to the ILog logger used
            // by ComputerSystem, so these lines appear only where a trace listener is configured.
            System.Diagnostics.Trace.WriteLine(message);

            // ex?.Message is null when ex is null, and IsNullOrWhiteSpace treats that as blank, so
            // a call without an exception writes just the message.
            if (!string.IsNullOrWhiteSpace(ex?.Message))
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            // The stack trace is written after the message so a failing getter shows where inside
            // the WMI wrapper it threw.
            if (!string.IsNullOrWhiteSpace(ex?.StackTrace))
            {
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the full property set; ComputerSystem uses this for Get() and for
        /// GetManufacturer, which reads Manufacturer and OEMStringArray from the result.
        /// </summary>
        public ComputerSystemModelFinal(FrameworkCore.WMI.ComputerSystem source)
        {
            // The bound 64 covers cases 0 through 63, one property per index; adding a property
            // means adding a case and raising the bound, or the new case is never reached.
            for (int index = 0; index < 64;  index++)
            {
                // The try sits inside the loop, so an exception from one property's getter ends
                // only that iteration and the loop moves on to the next index.
                try
                {
                    // Each index selects exactly one property, so reordering the cases changes
                    // only the order of copying and of any failure traces.
                    switch (index)
                    {
                    // The null flag is copied before the value, so if reading the value throws,
                    // the model still records whether WMI reported it as null, and the value is
                    // left unassigned.
                    case 0:
                        IsAdminPasswordStatusNull = source.IsAdminPasswordStatusNull;
                        AdminPasswordStatus = source.AdminPasswordStatus;
                        break;
                    case 1:
                        IsAutomaticManagedPagefileNull = source.IsAutomaticManagedPagefileNull;
                        AutomaticManagedPagefile = source.AutomaticManagedPagefile;
                        break;
                    case 2:
                        IsAutomaticResetBootOptionNull = source.IsAutomaticResetBootOptionNull;
                        AutomaticResetBootOption = source.AutomaticResetBootOption;
                        break;
                    case 3:
                        IsAutomaticResetCapabilityNull = source.IsAutomaticResetCapabilityNull;
                        AutomaticResetCapability = source.AutomaticResetCapability;
                        break;
                    case 4:
                        IsBootOptionOnLimitNull = source.IsBootOptionOnLimitNull;
                        BootOptionOnLimit = source.BootOptionOnLimit;
                        break;
                    case 5:
                        IsBootOptionOnWatchDogNull = source.IsBootOptionOnWatchDogNull;
                        BootOptionOnWatchDog = source.BootOptionOnWatchDog;
                        break;
                    case 6:
                        IsBootROMSupportedNull = source.IsBootROMSupportedNull;
                        BootROMSupported = source.BootROMSupported;
                        break;
                    case 7:
                        // Properties without an Is…Null counterpart, like this one, are copied
                        // with a single assignment.
                        BootStatus = source.BootStatus;
                        break;
                    case 8:
                        BootupState = source.BootupState;
                        break;
                    case 9:
                        Caption = source.Caption;
                        break;
                    case 10:
                        IsChassisBootupStateNull = source.IsChassisBootupStateNull;
                        ChassisBootupState = source.ChassisBootupState;
                        break;
                    case 11:
                        ChassisSKUNumber = source.ChassisSKUNumber;
                        break;
                    case 12:
                        CreationClassName = source.CreationClassName;
                        break;
                    case 13:
                        IsCurrentTimeZoneNull = source.IsCurrentTimeZoneNull;
                        CurrentTimeZone = source.CurrentTimeZone;
                        break;
                    case 14:
                        IsDaylightInEffectNull = source.IsDaylightInEffectNull;
                        DaylightInEffect = source.DaylightInEffect;
                        break;
                    case 15:
                        Description = source.Description;
                        break;
                    case 16:
                        DNSHostName = source.DNSHostName;
                        break;
                    case 17:
                        Domain = source.Domain;
                        break;
                    case 18:
                        IsDomainRoleNull = source.IsDomainRoleNull;
                        DomainRole = source.DomainRole;
                        break;
                    case 19:
                        IsEnableDaylightSavingsTimeNull = source.IsEnableDaylightSavingsTimeNull;
                        EnableDaylightSavingsTime = source.EnableDaylightSavingsTime;
                        break;
                    case 20:
                        IsFrontPanelResetStatusNull = source.IsFrontPanelResetStatusNull;
                        FrontPanelResetStatus = source.FrontPanelResetStatus;
                        break;
                    case 21:
                        IsHypervisorPresentNull = source.IsHypervisorPresentNull;
                        HypervisorPresent = source.HypervisorPresent;
                        break;
                    case 22:
                        IsInfraredSupportedNull = source.IsInfraredSupportedNull;
                        InfraredSupported = source.InfraredSupported;
                        break;
                    case 23:
                        InitialLoadInfo = source.InitialLoadInfo;
                        break;
                    case 24:
                        IsInstallDateNull = source.IsInstallDateNull;
                        InstallDate = source.InstallDate;
                        break;
                    case 25:
                        IsKeyboardPasswordStatusNull = source.IsKeyboardPasswordStatusNull;
                        KeyboardPasswordStatus = source.KeyboardPasswordStatus;
                        break;
                    case 26:
                        LastLoadInfo = source.LastLoadInfo;
                        break;
                    case 27:
                        // The raw manufacturer is traced before any demo override, so the trace
                        // shows what WMI reported.
                        Manufacturer = source.Manufacturer;
                        TraceLogger("Manufacturer: " + Manufacturer);

                        // In demo mode, force the manufacturer value
                        if (ServiceCfg.DemoMode.IsEnabled && Manufacturer.IndexOf("torritix", StringComparison.CurrentCultureIgnoreCase) == -1 && Manufacturer.IndexOf("cyberel", StringComparison.CurrentCultureIgnoreCase) == -1)
                        {
                            // The override runs only in demo mode and only when the value contains
                            // neither 'torritix' nor 'cyberel', compared case-insensitively under
                            // the current culture. For example, a value such as 'XYZ Corp' becomes
                            // the demo name, while 'TORRITIX Ltd' is kept. If Manufacturer is null
                            // in demo mode, IndexOf throws, the catch traces index 27, and
                            // Manufacturer stays null.
                            Manufacturer = "Torritix Inc.";
                            // Both the new value and the WMI original are traced so the
                            // substitution can be seen in trace output.
                            TraceLogger($"Demo Mode: Overriding the 'Manufacturer' value to be '{Manufacturer}' rather than '{source.Manufacturer}'");
                        }
                        break;
                    case 28:
                        Model = source.Model;
                        TraceLogger("Model: " + Model);

                        // In demo mode, force the model value
                        if (ServiceCfg.DemoMode.IsEnabled)
                        {
                            // Unlike Manufacturer, Model is replaced whenever demo mode is on,
                            // with no check on what WMI returned, so a null Model does not throw
                            // here.
                            Model = "Demo System";
                            TraceLogger($"Demo Mode: Overriding the 'Model' value to be '{Model}' rather than '{source.Model}'");
                        }
                        break;
                    case 29:
                        Name = source.Name;
                        break;
                    case 30:
                        NameFormat = source.NameFormat;
                        break;
                    case 31:
                        IsNetworkServerModeEnabledNull = source.IsNetworkServerModeEnabledNull;
                        NetworkServerModeEnabled = source.NetworkServerModeEnabled;
                        break;
                    case 32:
                        IsNumberOfLogicalProcessorsNull = source.IsNumberOfLogicalProcessorsNull;
                        NumberOfLogicalProcessors = source.NumberOfLogicalProcessors;
                        break;
                    case 33:
                        IsNumberOfProcessorsNull = source.IsNumberOfProcessorsNull;
                        NumberOfProcessors = source.NumberOfProcessors;
                        break;
                    case 34:
                        OEMLogoBitmap = source.OEMLogoBitmap;
                        break;
                    case 35:
                        // GetManufacturer passes this array along with Manufacturer to the
                        // manufacturer mapping, so this field matters beyond plain reporting.
                        OEMStringArray = source.OEMStringArray;
                        break;
                    case 36:
                        IsPartOfDomainNull = source.IsPartOfDomainNull;
                        PartOfDomain = source.PartOfDomain;
                        break;
                    case 37:
                        IsPauseAfterResetNull = source.IsPauseAfterResetNull;
                        PauseAfterReset = source.PauseAfterReset;
                        break;
                    case 38:
                        IsPCSystemTypeNull = source.IsPCSystemTypeNull;
                        PCSystemType = source.PCSystemType;
                        break;
                    case 39:
                        IsPCSystemTypeExNull = source.IsPCSystemTypeExNull;
                        PCSystemTypeEx = source.PCSystemTypeEx;
                        break;
                    case 40:
                        // The capabilities come from a method rather than a property. A null
                        // result stays null; otherwise each element is cast to
                        // PowerManagementCapabilitiesValues. An element that cannot be cast throws
                        // inside ToArray, which the catch traces as index 40, leaving the property
                        // unassigned.
                        var pmCaps = source.GetPowerManagementCapabilities();
                        PowerManagementCapabilities = pmCaps == null ? null : pmCaps.Cast<PowerManagementCapabilitiesValues>().ToArray();
                        break;
                    case 41:
                        IsPowerManagementSupportedNull = source.IsPowerManagementSupportedNull;
                        PowerManagementSupported = source.PowerManagementSupported;
                        break;
                    case 42:
                        IsPowerOnPasswordStatusNull = source.IsPowerOnPasswordStatusNull;
                        PowerOnPasswordStatus = source.PowerOnPasswordStatus;
                        break;
                    case 43:
                        IsPowerStateNull = source.IsPowerStateNull;
                        PowerState = source.PowerState;
                        break;
                    case 44:
                        IsPowerSupplyStateNull = source.IsPowerSupplyStateNull;
                        PowerSupplyState = source.PowerSupplyState;
                        break;
                    case 45:
                        PrimaryOwnerContact = source.PrimaryOwnerContact;
                        break;
                    case 46:
                        PrimaryOwnerName = source.PrimaryOwnerName;
                        break;
                    case 47:
                        IsResetCapabilityNull = source.IsResetCapabilityNull;
                        ResetCapability = source.ResetCapability;
                        break;
                    case 48:
                        IsResetCountNull = source.IsResetCountNull;
                        ResetCount = source.ResetCount;
                        break;
                    case 49:
                        IsResetLimitNull = source.IsResetLimitNull;
                        ResetLimit = source.ResetLimit;
                        break;
                    case 50:
                        Roles = source.Roles;
                        break;
                    case 51:
                        Status = source.Status;
                        break;
                    case 52:
                        SupportContactDescription = source.SupportContactDescription;
                        break;
                    case 53:
                        SystemFamily = source.SystemFamily;
                        break;
                    case 54:
                        SystemSKUNumber = source.SystemSKUNumber;
                        break;
                    case 55:
                        IsSystemStartupDelayNull = source.IsSystemStartupDelayNull;
                        SystemStartupDelay = source.SystemStartupDelay;
                        break;
                    case 56:
                        SystemStartupOptions = source.SystemStartupOptions;
                        break;
                    case 57:
                        IsSystemStartupSettingNull = source.IsSystemStartupSettingNull;
                        SystemStartupSetting = source.SystemStartupSetting;
                        break;
                    case 58:
                        SystemType = source.SystemType;
                        break;
                    case 59:
                        IsThermalStateNull = source.IsThermalStateNull;
                        ThermalState = source.ThermalState;
                        break;
                    case 60:
                        IsTotalPhysicalMemoryNull = source.IsTotalPhysicalMemoryNull;
                        TotalPhysicalMemory = source.TotalPhysicalMemory;
                        break;
                    case 61:
                        UserName = source.UserName;
                        break;
                    case 62:
                        IsWakeUpTypeNull = source.IsWakeUpTypeNull;
                        WakeUpType = source.WakeUpType;
                        break;
                    case 63:
                        // This is the last index and must stay one below the loop bound.
                        Workgroup = source.Workgroup;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // For example, if reading TotalPhysicalMemory throws, the trace shows 'Unable
                    // to assign property index 60' followed by the exception message and stack
                    // trace, and construction continues with index 61.
                    TraceLogger($"Unable to assign property index {index}", ex);
                    // Property doesn't exists or is not supported
                    // Make sure evaluator is resilient to the exception being thrown
                }
            }
        }

        /// <summary>
        /// Copies only the properties named in selectedProperties, in the order given, and leaves
        /// the rest unassigned. ComputerSystem.Get(string[]) passes the same list it used for the
        /// WMI query, so the names here should match the properties that query fetched.
        /// </summary>
        public ComputerSystemModelFinal(FrameworkCore.WMI.ComputerSystem source, string[] selectedProperties)
        {
            // A null list makes the foreach throw outside every try block, so the exception leaves
            // the constructor. An empty list yields a model with nothing copied.
            foreach (var selected in selectedProperties)
            {
                // Each selected name gets its own try, so one failing property does not stop the
                // remaining names.
                try
                {
                    // The switch compares names ordinally and case-sensitively: 'Model' matches,
                    // while 'model' matches no case and is skipped without any trace. A name
                    // listed twice is simply copied twice with the same result.
                    switch (selected)
                    {
                    // As in the indexed constructor, selecting a property that has an Is…Null flag
                    // copies the flag too, flag first.
                    case "AdminPasswordStatus":
                        IsAdminPasswordStatusNull = source.IsAdminPasswordStatusNull;
                        AdminPasswordStatus = source.AdminPasswordStatus;
                        break;
                    case "AutomaticManagedPagefile":
                        IsAutomaticManagedPagefileNull = source.IsAutomaticManagedPagefileNull;
                        AutomaticManagedPagefile = source.AutomaticManagedPagefile;
                        break;
                    case "AutomaticResetBootOption":
                        IsAutomaticResetBootOptionNull = source.IsAutomaticResetBootOptionNull;
                        AutomaticResetBootOption = source.AutomaticResetBootOption;
                        break;
                    case "AutomaticResetCapability":
                        IsAutomaticResetCapabilityNull = source.IsAutomaticResetCapabilityNull;
                        AutomaticResetCapability = source.AutomaticResetCapability;
                        break;
                    case "BootOptionOnLimit":
                        IsBootOptionOnLimitNull = source.IsBootOptionOnLimitNull;
                        BootOptionOnLimit = source.BootOptionOnLimit;
                        break;
                    case "BootOptionOnWatchDog":
                        IsBootOptionOnWatchDogNull = source.IsBootOptionOnWatchDogNull;
                        BootOptionOnWatchDog = source.BootOptionOnWatchDog;
                        break;
                    case "BootROMSupported":
                        IsBootROMSupportedNull = source.IsBootROMSupportedNull;
                        BootROMSupported = source.BootROMSupported;
                        break;
                    case "BootStatus":
                        BootStatus = source.BootStatus;
                        break;
                    case "BootupState":
                        BootupState = source.BootupState;
                        break;
                    case "Caption":
                        Caption = source.Caption;
                        break;
                    case "ChassisBootupState":
                        IsChassisBootupStateNull = source.IsChassisBootupStateNull;
                        ChassisBootupState = source.ChassisBootupState;
                        break;
                    case "ChassisSKUNumber":
                        ChassisSKUNumber = source.ChassisSKUNumber;
                        break;
                    case "CreationClassName":
                        CreationClassName = source.CreationClassName;
                        break;
                    case "CurrentTimeZone":
                        IsCurrentTimeZoneNull = source.IsCurrentTimeZoneNull;
                        CurrentTimeZone = source.CurrentTimeZone;
                        break;
                    case "DaylightInEffect":
                        IsDaylightInEffectNull = source.IsDaylightInEffectNull;
                        DaylightInEffect = source.DaylightInEffect;
                        break;
                    case "Description":
                        Description = source.Description;
                        break;
                    case "DNSHostName":
                        DNSHostName = source.DNSHostName;
                        break;
                    case "Domain":
                        Domain = source.Domain;
                        break;
                    case "DomainRole":
                        IsDomainRoleNull = source.IsDomainRoleNull;
                        DomainRole = source.DomainRole;
                        break;
                    case "EnableDaylightSavingsTime":
                        IsEnableDaylightSavingsTimeNull = source.IsEnableDaylightSavingsTimeNull;
                        EnableDaylightSavingsTime = source.EnableDaylightSavingsTime;
                        break;
                    case "FrontPanelResetStatus":
                        IsFrontPanelResetStatusNull = source.IsFrontPanelResetStatusNull;
                        FrontPanelResetStatus = source.FrontPanelResetStatus;
                        break;
                    case "HypervisorPresent":
                        IsHypervisorPresentNull = source.IsHypervisorPresentNull;
                        HypervisorPresent = source.HypervisorPresent;
                        break;
                    case "InfraredSupported":
                        IsInfraredSupportedNull = source.IsInfraredSupportedNull;
                        InfraredSupported = source.InfraredSupported;
                        break;
                    case "InitialLoadInfo":
                        InitialLoadInfo = source.InitialLoadInfo;
                        break;
                    case "InstallDate":
                        IsInstallDateNull = source.IsInstallDateNull;
                        InstallDate = source.InstallDate;
                        break;
                    case "KeyboardPasswordStatus":
                        IsKeyboardPasswordStatusNull = source.IsKeyboardPasswordStatusNull;
                        KeyboardPasswordStatus = source.KeyboardPasswordStatus;
                        break;
                    case "LastLoadInfo":
                        LastLoadInfo = source.LastLoadInfo;
                        break;
                    case "Manufacturer":
                        // In this constructor the raw value is not traced; only an actual demo
                        // override produces a trace line.
                        Manufacturer = source.Manufacturer;

                        // In demo mode, force the manufacturer value
                        if (ServiceCfg.DemoMode.IsEnabled && Manufacturer.IndexOf("torritix", StringComparison.CurrentCultureIgnoreCase) == -1 && Manufacturer.IndexOf("cyberel", StringComparison.CurrentCultureIgnoreCase) == -1)
                        {
                            // The same rule as the indexed constructor applies: the value is
                            // replaced only in demo mode when neither substring is present. A null
                            // value in demo mode throws inside IndexOf and is traced as 'Unable to
                            // assign property name Manufacturer'.
                            Manufacturer = "Torritix Inc.";
                            TraceLogger($"Demo Mode: Overriding the 'Manufacturer' value to be '{Manufacturer}' rather than '{source.Manufacturer}'");
                        }
                        break;
                    case "Model":
                        Model = source.Model;

                        // In demo mode, force the model value
                        if (ServiceCfg.DemoMode.IsEnabled)
                        {
                            // Replaced whenever demo mode is on, whatever WMI returned.
                            Model = "Demo System";
                            TraceLogger($"Demo Mode: Overriding the 'Model' value to be '{Model}' rather than '{source.Model}'");
                        }
                        break;
                    case "Name":
                        Name = source.Name;
                        break;
                    case "NameFormat":
                        NameFormat = source.NameFormat;
                        break;
                    case "NetworkServerModeEnabled":
                        IsNetworkServerModeEnabledNull = source.IsNetworkServerModeEnabledNull;
                        NetworkServerModeEnabled = source.NetworkServerModeEnabled;
                        break;
                    case "NumberOfLogicalProcessors":
                        IsNumberOfLogicalProcessorsNull = source.IsNumberOfLogicalProcessorsNull;
                        NumberOfLogicalProcessors = source.NumberOfLogicalProcessors;
                        break;
                    case "NumberOfProcessors":
                        IsNumberOfProcessorsNull = source.IsNumberOfProcessorsNull;
                        NumberOfProcessors = source.NumberOfProcessors;
                        break;
                    case "OEMLogoBitmap":
                        OEMLogoBitmap = source.OEMLogoBitmap;
                        break;
                    case "OEMStringArray":
                        OEMStringArray = source.OEMStringArray;
                        break;
                    case "PartOfDomain":
                        IsPartOfDomainNull = source.IsPartOfDomainNull;
                        PartOfDomain = source.PartOfDomain;
                        break;
                    case "PauseAfterReset":
                        IsPauseAfterResetNull = source.IsPauseAfterResetNull;
                        PauseAfterReset = source.PauseAfterReset;
                        break;
                    case "PCSystemType":
                        IsPCSystemTypeNull = source.IsPCSystemTypeNull;
                        PCSystemType = source.PCSystemType;
                        break;
                    case "PCSystemTypeEx":
                        IsPCSystemTypeExNull = source.IsPCSystemTypeExNull;
                        PCSystemTypeEx = source.PCSystemTypeEx;
                        break;
                    case "PowerManagementCapabilities":
                        // Uses the same null-preserving conversion as index 40; a cast failure is
                        // traced as 'Unable to assign property name PowerManagementCapabilities'.
                        var pmCaps = source.GetPowerManagementCapabilities();
                        PowerManagementCapabilities = pmCaps == null ? null : pmCaps.Cast<PowerManagementCapabilitiesValues>().ToArray();
                        break;
                    case "PowerManagementSupported":
                        IsPowerManagementSupportedNull = source.IsPowerManagementSupportedNull;
                        PowerManagementSupported = source.PowerManagementSupported;
                        break;
                    case "PowerOnPasswordStatus":
                        IsPowerOnPasswordStatusNull = source.IsPowerOnPasswordStatusNull;
                        PowerOnPasswordStatus = source.PowerOnPasswordStatus;
                        break;
                    case "PowerState":
                        IsPowerStateNull = source.IsPowerStateNull;
                        PowerState = source.PowerState;
                        break;
                    case "PowerSupplyState":
                        IsPowerSupplyStateNull = source.IsPowerSupplyStateNull;
                        PowerSupplyState = source.PowerSupplyState;
                        break;
                    case "PrimaryOwnerContact":
                        PrimaryOwnerContact = source.PrimaryOwnerContact;
                        break;
                    case "PrimaryOwnerName":
                        PrimaryOwnerName = source.PrimaryOwnerName;
                        break;
                    case "ResetCapability":
                        IsResetCapabilityNull = source.IsResetCapabilityNull;
                        ResetCapability = source.ResetCapability;
                        break;
                    case "ResetCount":
                        IsResetCountNull = source.IsResetCountNull;
                        ResetCount = source.ResetCount;
                        break;
                    case "ResetLimit":
                        IsResetLimitNull = source.IsResetLimitNull;
                        ResetLimit = source.ResetLimit;
                        break;
                    case "Roles":
                        Roles = source.Roles;
                        break;
                    case "Status":
                        Status = source.Status;
                        break;
                    case "SupportContactDescription":
                        SupportContactDescription = source.SupportContactDescription;
                        break;
                    case "SystemFamily":
                        SystemFamily = source.SystemFamily;
                        break;
                    case "SystemSKUNumber":
                        SystemSKUNumber = source.SystemSKUNumber;
                        break;
                    case "SystemStartupDelay":
                        IsSystemStartupDelayNull = source.IsSystemStartupDelayNull;
                        SystemStartupDelay = source.SystemStartupDelay;
                        break;
                    case "SystemStartupOptions":
                        SystemStartupOptions = source.SystemStartupOptions;
                        break;
                    case "SystemStartupSetting":
                        IsSystemStartupSettingNull = source.IsSystemStartupSettingNull;
                        SystemStartupSetting = source.SystemStartupSetting;
                        break;
                    case "SystemType":
                        SystemType = source.SystemType;
                        break;
                    case "ThermalState":
                        IsThermalStateNull = source.IsThermalStateNull;
                        ThermalState = source.ThermalState;
                        break;
                    case "TotalPhysicalMemory":
                        IsTotalPhysicalMemoryNull = source.IsTotalPhysicalMemoryNull;
                        TotalPhysicalMemory = source.TotalPhysicalMemory;
                        break;
                    case "UserName":
                        UserName = source.UserName;
                        break;
                    case "WakeUpType":
                        IsWakeUpTypeNull = source.IsWakeUpTypeNull;
                        WakeUpType = source.WakeUpType;
                        break;
                    case "Workgroup":
                        Workgroup = source.Workgroup;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // The trace names the requested property rather than an index, which makes
                    // failures easier to match to the caller's list.
                    TraceLogger($"Unable to assign property name {selected}", ex);
                    // Property doesn't exists or is not supported
                    // Make sure evaluator is resilient to the exception being thrown
                }
            }
        }
    }
}
