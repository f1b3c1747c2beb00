/*
 * Builds a data-contract model of an operating-system record by copying properties from a
 * Torritix.Obviria.FrameworkCore.WMI.OperatingSystem instance, either every property or only a
 * list of named ones. The class serializes under the contract name Win32_OperatingSystemModel and
 * takes all its properties from that base type; it adds only two constructors and a private
 * tracing helper. Both constructors first set eight enum properties to fixed defaults, then copy
 * from the source. Each copy is guarded, so a throwing getter or setter is written to
 * System.Diagnostics.Trace and skipped rather than ending construction. Enum values are copied
 * only when Enum.IsDefined accepts them, and TraceLogger is the one sink for both caught
 * exceptions and rejected enum values.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
	/// <summary>
	/// Win32_OperatingSystemModelFinal. A modified model template for the Win32_OperatingSystemModel class.
	/// </summary>
	[Serializable]
	[DataContract(Name = "Win32_OperatingSystemModel")]
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	internal class Win32_OperatingSystemModelFinal : Win32_OperatingSystemModel
	{
		/// <summary>
		/// Writes the message, then the exception's Message, then its StackTrace, each as its own
		/// Trace line and each only when it is not blank. When ex is null, both conditionals yield
		/// null, IsNullOrWhiteSpace returns true and only the message is written; this is how the
		/// rejected-enum branches call it, with no exception at all. Where the lines end up depends
		/// entirely on the Trace listeners configured for the process.
		/// </summary>
		private void TraceLogger(string message, Exception ex = null)
		{
			Trace.WriteLine(message);
			if (!string.IsNullOrWhiteSpace((ex != null) ? ex.Message : null)) { Trace.WriteLine(ex.Message); }
			if (!string.IsNullOrWhiteSpace((ex != null) ? ex.StackTrace : null)) { Trace.WriteLine(ex.StackTrace); }
		}
		
		/// <summary>
		/// The default constructor for the Win32_OperatingSystemModelFinal class.
		/// </summary>
		public Win32_OperatingSystemModelFinal(Torritix.Obviria.FrameworkCore.WMI.OperatingSystem source)
		{
			/* Enum Values Workaround: *ALWAYS* initialize the values below to the first value of the Enum:
			 *
			 *		DataExecutionPrevention_SupportPolicyValues = 0,
			 *		EncryptionLevelValues = 0,
			 *		ForegroundApplicationBoostValues = 0,
			 *		LargeSystemCacheValues = 0,
			 *		OSProductSuiteValues = 1,
			 *		OSTypeValues = 0,
			 *		ProductTypeValues = 0,
			 *		SuiteMaskValues = 0,
			 * 
			 * Enums cannot simply be reset back to null during null checks. If a returned value
			 * is not a defined member of its enum, it is not copied and the enum keeps the
			 * default set below.
			 */
			this.DataExecutionPrevention_SupportPolicy = DataExecutionPrevention_SupportPolicyValues.Off;
			// Each default here is what a reader of the model sees whenever the matching copy
			// below is skipped, rejected or throws, so in the finished object it cannot be told
			// apart from a source that really reported this member.
			this.EncryptionLevel = EncryptionLevelValues._40bitEncryption;
			// These assignments must stay ahead of every copy below: the copies only overwrite and
			// never reset, so moving a default after its copy would replace a value already taken
			// from the source.
			this.ForegroundApplicationBoost = ForegroundApplicationBoostValues.None;
			this.LargeSystemCache = LargeSystemCacheValues.ApplicationsRunFaster;
			// The note records this enum's first member as 1 rather than 0, so the language
			// default of 0 for an unset enum field would not be that member; assigning it
			// explicitly keeps the fallback a named value.
			this.OSProductSuite = OSProductSuiteValues.No_additional_information_available;
			this.OSType = OSTypeValues.Unknown;
			this.ProductType = ProductTypeValues.Unknownproduct;
			// SuiteMask is the last enum given a default and also the last enum validated further
			// down, after Status.
			this.SuiteMask = SuiteMaskValues.Unknownsuitemask;
			/*		END. "Enum Values Workaround" NOTE, ABOVE */
			
			try { this.BootDevice = source.BootDevice; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.BootDevice", ex); }
			
			// Every plain copy from here on has its own try, so a throw, including the
			// NullReferenceException raised when source itself is null, is logged under that
			// property's name and the next block still runs. The failed property keeps whatever it
			// held before its line. With a null source every block logs once and only the enum
			// defaults above are set.
			try { this.BuildNumber = source.BuildNumber; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.BuildNumber", ex); }
			
			try { this.BuildType = source.BuildType; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.BuildType", ex); }
			
			try { this.Caption = source.Caption; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Caption", ex); }
			
			try { this.CodeSet = source.CodeSet; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CodeSet", ex); }
			
			try { this.CountryCode = source.CountryCode; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CountryCode", ex); }
			
			try { this.CreationClassName = source.CreationClassName; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CreationClassName", ex); }
			
			try { this.CSCreationClassName = source.CSCreationClassName; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CSCreationClassName", ex); }
			
			try { this.CSDVersion = source.CSDVersion; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CSDVersion", ex); }
			
			try { this.CSName = source.CSName; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CSName", ex); }
			
			// CurrentTimeZone and its IsCurrentTimeZoneNull flag, copied much later, sit in
			// separate try blocks, so either can succeed while the other fails; the same is true
			// for every value and its Is...Null partner in this constructor.
			try { this.CurrentTimeZone = source.CurrentTimeZone; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.CurrentTimeZone", ex); }
			
			try { this.DataExecutionPrevention_32BitApplications = source.DataExecutionPrevention_32BitApplications; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_32BitApplications", ex); }
			
			try { this.DataExecutionPrevention_Available = source.DataExecutionPrevention_Available; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_Available", ex); }
			
			try { this.DataExecutionPrevention_Drivers = source.DataExecutionPrevention_Drivers; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_Drivers", ex); }
			
			// Enum copies are validated: the source value is cast to int and checked with
			// Enum.IsDefined, so only a named member of
			// DataExecutionPrevention_SupportPolicyValues replaces the default Off. Any other
			// value is logged as "Invalid value:" with its ToString text in brackets, and the
			// default stays in place.
			try { 
				// If this enum's underlying type were not int, Enum.IsDefined would throw rather
				// than return false; the catch below would then log it under the plain property
				// name and Off would still stand.
				if (Enum.IsDefined(typeof(DataExecutionPrevention_SupportPolicyValues), (int)source.DataExecutionPrevention_SupportPolicy)) { this.DataExecutionPrevention_SupportPolicy = source.DataExecutionPrevention_SupportPolicy; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.DataExecutionPrevention_SupportPolicy [" + source.DataExecutionPrevention_SupportPolicy.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_SupportPolicy", ex); }
			
			// No range or sanity check is made on non-enum values in this constructor; Debug,
			// Description and Distributed are assigned straight from the source getters.
			try { this.Debug = source.Debug; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Debug", ex); }
			
			try { this.Description = source.Description; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Description", ex); }
			
			try { this.Distributed = source.Distributed; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Distributed", ex); }
			
			try { 
				// Same validation as above; a value with no named member in EncryptionLevelValues
				// leaves _40bitEncryption, set at the top, in place.
				if (Enum.IsDefined(typeof(EncryptionLevelValues), (int)source.EncryptionLevel)) { this.EncryptionLevel = source.EncryptionLevel; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.EncryptionLevel [" + source.EncryptionLevel.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.EncryptionLevel", ex); }
			
			try { 
				// Same validation; an unnamed value leaves ForegroundApplicationBoostValues.None
				// in place.
				if (Enum.IsDefined(typeof(ForegroundApplicationBoostValues), (int)source.ForegroundApplicationBoost)) { this.ForegroundApplicationBoost = source.ForegroundApplicationBoost; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.ForegroundApplicationBoost [" + source.ForegroundApplicationBoost.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.ForegroundApplicationBoost", ex); }
			
			// The memory figures are copied one by one with no conversion and no comparison
			// between them; for example, FreePhysicalMemory is not checked against
			// TotalVisibleMemorySize, which is copied near the end.
			try { this.FreePhysicalMemory = source.FreePhysicalMemory; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.FreePhysicalMemory", ex); }
			
			try { this.FreeSpaceInPagingFiles = source.FreeSpaceInPagingFiles; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.FreeSpaceInPagingFiles", ex); }
			
			try { this.FreeVirtualMemory = source.FreeVirtualMemory; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.FreeVirtualMemory", ex); }
			
			// InstallDate is copied here and its IsInstallDateNull flag is copied separately
			// further down, so a failure in one leaves the other unaffected.
			try { this.InstallDate = source.InstallDate; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.InstallDate", ex); }
			
			// Every Is...Null flag is copied in this one run, after the values they describe. No
			// code in this file reads these flags; they are only carried over from the source.
			try { this.IsCurrentTimeZoneNull = source.IsCurrentTimeZoneNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsCurrentTimeZoneNull", ex); }
			
			try { this.IsDataExecutionPrevention_32BitApplicationsNull = source.IsDataExecutionPrevention_32BitApplicationsNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_32BitApplicationsNull", ex); }
			
			try { this.IsDataExecutionPrevention_AvailableNull = source.IsDataExecutionPrevention_AvailableNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_AvailableNull", ex); }
			
			try { this.IsDataExecutionPrevention_DriversNull = source.IsDataExecutionPrevention_DriversNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_DriversNull", ex); }
			
			try { this.IsDataExecutionPrevention_SupportPolicyNull = source.IsDataExecutionPrevention_SupportPolicyNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_SupportPolicyNull", ex); }
			
			try { this.IsDebugNull = source.IsDebugNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDebugNull", ex); }
			
			try { this.IsDistributedNull = source.IsDistributedNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDistributedNull", ex); }
			
			try { this.IsEncryptionLevelNull = source.IsEncryptionLevelNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsEncryptionLevelNull", ex); }
			
			try { this.IsForegroundApplicationBoostNull = source.IsForegroundApplicationBoostNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsForegroundApplicationBoostNull", ex); }
			
			try { this.IsFreePhysicalMemoryNull = source.IsFreePhysicalMemoryNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsFreePhysicalMemoryNull", ex); }
			
			try { this.IsFreeSpaceInPagingFilesNull = source.IsFreeSpaceInPagingFilesNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsFreeSpaceInPagingFilesNull", ex); }
			
			try { this.IsFreeVirtualMemoryNull = source.IsFreeVirtualMemoryNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsFreeVirtualMemoryNull", ex); }
			
			try { this.IsInstallDateNull = source.IsInstallDateNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsInstallDateNull", ex); }
			
			try { this.IsLargeSystemCacheNull = source.IsLargeSystemCacheNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsLargeSystemCacheNull", ex); }
			
			try { this.IsLastBootUpTimeNull = source.IsLastBootUpTimeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsLastBootUpTimeNull", ex); }
			
			try { this.IsLocalDateTimeNull = source.IsLocalDateTimeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsLocalDateTimeNull", ex); }
			
			// The process-count and memory-size flags follow the same single-assignment pattern; a
			// failing flag getter logs its own name, not the name of the value it belongs to.
			try { this.IsMaxNumberOfProcessesNull = source.IsMaxNumberOfProcessesNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsMaxNumberOfProcessesNull", ex); }
			
			try { this.IsMaxProcessMemorySizeNull = source.IsMaxProcessMemorySizeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsMaxProcessMemorySizeNull", ex); }
			
			try { this.IsNumberOfLicensedUsersNull = source.IsNumberOfLicensedUsersNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsNumberOfLicensedUsersNull", ex); }
			
			try { this.IsNumberOfProcessesNull = source.IsNumberOfProcessesNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsNumberOfProcessesNull", ex); }
			
			try { this.IsNumberOfUsersNull = source.IsNumberOfUsersNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsNumberOfUsersNull", ex); }
			
			try { this.IsOperatingSystemSKUNull = source.IsOperatingSystemSKUNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOperatingSystemSKUNull", ex); }
			
			try { this.IsOSLanguageNull = source.IsOSLanguageNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOSLanguageNull", ex); }
			
			try { this.IsOSProductSuiteNull = source.IsOSProductSuiteNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOSProductSuiteNull", ex); }
			
			try { this.IsOSTypeNull = source.IsOSTypeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOSTypeNull", ex); }
			
			try { this.IsPAEEnabledNull = source.IsPAEEnabledNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsPAEEnabledNull", ex); }
			
			try { this.IsPortableOperatingSystemNull = source.IsPortableOperatingSystemNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsPortableOperatingSystemNull", ex); }
			
			try { this.IsPrimaryNull = source.IsPrimaryNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsPrimaryNull", ex); }
			
			try { this.IsProductTypeNull = source.IsProductTypeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsProductTypeNull", ex); }
			
			try { this.IsServicePackMajorVersionNull = source.IsServicePackMajorVersionNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsServicePackMajorVersionNull", ex); }
			
			try { this.IsServicePackMinorVersionNull = source.IsServicePackMinorVersionNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsServicePackMinorVersionNull", ex); }
			
			try { this.IsSizeStoredInPagingFilesNull = source.IsSizeStoredInPagingFilesNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsSizeStoredInPagingFilesNull", ex); }
			
			try { this.IsSuiteMaskNull = source.IsSuiteMaskNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsSuiteMaskNull", ex); }
			
			try { this.IsTotalSwapSpaceSizeNull = source.IsTotalSwapSpaceSizeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsTotalSwapSpaceSizeNull", ex); }
			
			try { this.IsTotalVirtualMemorySizeNull = source.IsTotalVirtualMemorySizeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsTotalVirtualMemorySizeNull", ex); }
			
			try { this.IsTotalVisibleMemorySizeNull = source.IsTotalVisibleMemorySizeNull; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsTotalVisibleMemorySizeNull", ex); }

			try { 
				// LargeSystemCache is validated like the other enums even though it sits among the
				// plain copies in alphabetical order; on rejection ApplicationsRunFaster stays.
				if (Enum.IsDefined(typeof(LargeSystemCacheValues), (int)source.LargeSystemCache)) { this.LargeSystemCache = source.LargeSystemCache; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.LargeSystemCache [" + source.LargeSystemCache.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.LargeSystemCache", ex); }
			
			// LastBootUpTime and LocalDateTime are taken exactly as the source exposes them; no
			// time-zone adjustment happens here, even though CurrentTimeZone was copied earlier.
			try { this.LastBootUpTime = source.LastBootUpTime; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.LastBootUpTime", ex); }
			
			try { this.LocalDateTime = source.LocalDateTime; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.LocalDateTime", ex); }
			
			try { this.Locale = source.Locale; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Locale", ex); }
			
			try { this.ManagementClassName = source.ManagementClassName; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.ManagementClassName", ex); }
			
			try { this.Manufacturer = source.Manufacturer; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Manufacturer", ex); }
			
			try { this.MaxNumberOfProcesses = source.MaxNumberOfProcesses; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.MaxNumberOfProcesses", ex); }
			
			try { this.MaxProcessMemorySize = source.MaxProcessMemorySize; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.MaxProcessMemorySize", ex); }
			
			try { this.MUILanguages = source.MUILanguages; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.MUILanguages", ex); }
			
			// Name, like the other text-like properties, is assigned with no null or empty check,
			// so whatever the getter returns, including null, reaches the model.
			try { this.Name = source.Name; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Name", ex); }
			
			try { this.NumberOfLicensedUsers = source.NumberOfLicensedUsers; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.NumberOfLicensedUsers", ex); }
			
			try { this.NumberOfProcesses = source.NumberOfProcesses; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.NumberOfProcesses", ex); }
			
			try { this.NumberOfUsers = source.NumberOfUsers; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.NumberOfUsers", ex); }
			
			try { this.OperatingSystemSKU = source.OperatingSystemSKU; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OperatingSystemSKU", ex); }
			
			try { this.Organization = source.Organization; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Organization", ex); }
			
			try { this.OriginatingNamespace = source.OriginatingNamespace; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OriginatingNamespace", ex); }
			
			try { this.OSArchitecture = source.OSArchitecture; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSArchitecture", ex); }
			
			try { this.OSLanguage = source.OSLanguage; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSLanguage", ex); }
			
			try { 
				// Same validation; on rejection OSProductSuite keeps
				// No_additional_information_available.
				if (Enum.IsDefined(typeof(OSProductSuiteValues), (int)source.OSProductSuite)) { this.OSProductSuite = source.OSProductSuite; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.OSProductSuite [" + source.OSProductSuite.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSProductSuite", ex); }
			
			try { 
				// Same validation; on rejection OSType keeps Unknown.
				if (Enum.IsDefined(typeof(OSTypeValues), (int)source.OSType)) { this.OSType = source.OSType; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.OSType [" + source.OSType.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSType", ex); }
			
			try { this.OtherTypeDescription = source.OtherTypeDescription; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.OtherTypeDescription", ex); }
			
			try { this.PAEEnabled = source.PAEEnabled; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.PAEEnabled", ex); }
			
			try { this.PlusProductID = source.PlusProductID; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.PlusProductID", ex); }
			
			try { this.PlusVersionNumber = source.PlusVersionNumber; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.PlusVersionNumber", ex); }
			
			try { this.PortableOperatingSystem = source.PortableOperatingSystem; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.PortableOperatingSystem", ex); }
			
			try { this.Primary = source.Primary; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Primary", ex); }
			
			try { 
				// Same validation; on rejection ProductType keeps Unknownproduct.
				if (Enum.IsDefined(typeof(ProductTypeValues), (int)source.ProductType)) { this.ProductType = source.ProductType; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.ProductType [" + source.ProductType.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.ProductType", ex); }
			
			try { this.RegisteredUser = source.RegisteredUser; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.RegisteredUser", ex); }
			
			try { this.SerialNumber = source.SerialNumber; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.SerialNumber", ex); }
			
			// ServicePackMajorVersion and ServicePackMinorVersion are copied independently, so one
			// can fail and be logged while the other still arrives.
			try { this.ServicePackMajorVersion = source.ServicePackMajorVersion; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.ServicePackMajorVersion", ex); }
			
			try { this.ServicePackMinorVersion = source.ServicePackMinorVersion; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.ServicePackMinorVersion", ex); }
			
			try { this.SizeStoredInPagingFiles = source.SizeStoredInPagingFiles; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.SizeStoredInPagingFiles", ex); }
			
			try { this.Status = source.Status; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Status", ex); }
			
			try { 
				// Same validation; on rejection SuiteMask keeps Unknownsuitemask.
				if (Enum.IsDefined(typeof(SuiteMaskValues), (int)source.SuiteMask)) { this.SuiteMask = source.SuiteMask; }
				else { TraceLogger("Invalid value: Win32_OperatingSystemModel.SuiteMask [" + source.SuiteMask.ToString() + "]"); }
			}
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.SuiteMask", ex); }
			
			try { this.SystemDevice = source.SystemDevice; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.SystemDevice", ex); }
			
			try { this.SystemDirectory = source.SystemDirectory; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.SystemDirectory", ex); }
			
			try { this.SystemDrive = source.SystemDrive; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.SystemDrive", ex); }
			
			try { this.TotalSwapSpaceSize = source.TotalSwapSpaceSize; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.TotalSwapSpaceSize", ex); }
			
			try { this.TotalVirtualMemorySize = source.TotalVirtualMemorySize; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.TotalVirtualMemorySize", ex); }
			
			try { this.TotalVisibleMemorySize = source.TotalVisibleMemorySize; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.TotalVisibleMemorySize", ex); }
			
			// Version is copied as whatever the source exposes, without being parsed into parts or
			// compared with BuildNumber.
			try { this.Version = source.Version; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.Version", ex); }

			// WindowsDirectory is the last copy; there is no validation pass afterwards, so the
			// object is finished as soon as this block either assigns or logs.
			try { this.WindowsDirectory = source.WindowsDirectory; }
			catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel.WindowsDirectory", ex); }
		}
		
		/// <summary>
		/// Copies only the properties named in selectedProperties, in the array's order. Names are
		/// matched by the switch's exact, case-sensitive comparison, so "caption" or any unknown
		/// name hits default and is skipped without a log line, and a name listed twice is copied
		/// twice. A null array is not caught: the foreach throws out of the constructor. An empty
		/// array leaves only the enum defaults set.
		/// </summary>
		public Win32_OperatingSystemModelFinal(Torritix.Obviria.FrameworkCore.WMI.OperatingSystem source, string[] selectedProperties)
		{
			/* Enum Values Workaround: *ALWAYS* initialize the values below to the first value of the Enum:
			 *
			 *		DataExecutionPrevention_SupportPolicyValues = 0,
			 *		EncryptionLevelValues = 0,
			 *		ForegroundApplicationBoostValues = 0,
			 *		LargeSystemCacheValues = 0,
			 *		OSProductSuiteValues = 1,
			 *		OSTypeValues = 0,
			 *		ProductTypeValues = 0,
			 *		SuiteMaskValues = 0,
			 * 
			 * Enums cannot simply be reset back to null during null checks. If a returned value
			 * is not a defined member of its enum, it is not copied and the enum keeps the
			 * default set below.
			 */
			this.DataExecutionPrevention_SupportPolicy = DataExecutionPrevention_SupportPolicyValues.Off;
			// Same defaults as the full-copy constructor, and here they matter more, since every
			// enum not named in selectedProperties keeps them.
			this.EncryptionLevel = EncryptionLevelValues._40bitEncryption;
			this.ForegroundApplicationBoost = ForegroundApplicationBoostValues.None;
			this.LargeSystemCache = LargeSystemCacheValues.ApplicationsRunFaster;
			this.OSProductSuite = OSProductSuiteValues.No_additional_information_available;
			this.OSType = OSTypeValues.Unknown;
			this.ProductType = ProductTypeValues.Unknownproduct;
			this.SuiteMask = SuiteMaskValues.Unknownsuitemask;
			/*		END. "Enum Values Workaround" NOTE, ABOVE */
			
			foreach (string selectedProperty in selectedProperties)
			{
				// One try per selected name: a throw in any case stops only that name's remaining
				// assignments, and the catch logs "Win32_OperatingSystemModel." followed by the
				// name exactly as given. With a null source, every matched name logs once.
				try
				{
					// A null element in the array matches no case and falls to default without
					// throwing.
					switch (selectedProperty)
					{
						// Properties that have no Is...Null partner are copied with a single
						// assignment, as here.
						case "BootDevice":
							this.BootDevice = source.BootDevice;
							break;
						case "BuildNumber":
							this.BuildNumber = source.BuildNumber;
							break;
						case "BuildType":
							this.BuildType = source.BuildType;
							break;
						case "Caption":
							this.Caption = source.Caption;
							break;
						case "CodeSet":
							this.CodeSet = source.CodeSet;
							break;
						case "CountryCode":
							this.CountryCode = source.CountryCode;
							break;
						case "CreationClassName":
							this.CreationClassName = source.CreationClassName;
							break;
						case "CSCreationClassName":
							this.CSCreationClassName = source.CSCreationClassName;
							break;
						case "CSDVersion":
							this.CSDVersion = source.CSDVersion;
							break;
						case "CSName":
							this.CSName = source.CSName;
							break;
						case "CurrentTimeZone":
							// Unlike in the full-copy constructor, the flag and the value share
							// one try and the flag is read first: if the flag's getter throws, the
							// value is not copied either, and one log line covers both.
							this.IsCurrentTimeZoneNull = source.IsCurrentTimeZoneNull;
							this.CurrentTimeZone = source.CurrentTimeZone;
							break;
						case "DataExecutionPrevention_32BitApplications":
							this.IsDataExecutionPrevention_32BitApplicationsNull = source.IsDataExecutionPrevention_32BitApplicationsNull;
							this.DataExecutionPrevention_32BitApplications = source.DataExecutionPrevention_32BitApplications;
							break;
						case "DataExecutionPrevention_Available":
							this.IsDataExecutionPrevention_AvailableNull = source.IsDataExecutionPrevention_AvailableNull;
							this.DataExecutionPrevention_Available = source.DataExecutionPrevention_Available;
							break;
						case "DataExecutionPrevention_Drivers":
							this.IsDataExecutionPrevention_DriversNull = source.IsDataExecutionPrevention_DriversNull;
							this.DataExecutionPrevention_Drivers = source.DataExecutionPrevention_Drivers;
							break;
						case "DataExecutionPrevention_SupportPolicy":
							this.IsDataExecutionPrevention_SupportPolicyNull = source.IsDataExecutionPrevention_SupportPolicyNull;
							// The flag is stored before validation, so a rejected value leaves
							// IsDataExecutionPrevention_SupportPolicyNull taken from the source
							// while the enum keeps Off. An exception from Enum.IsDefined goes to
							// the outer catch, not to the "Invalid value" branch.
							if (Enum.IsDefined(typeof(DataExecutionPrevention_SupportPolicyValues), (int)source.DataExecutionPrevention_SupportPolicy)) { this.DataExecutionPrevention_SupportPolicy = source.DataExecutionPrevention_SupportPolicy; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.DataExecutionPrevention_SupportPolicy [" + source.DataExecutionPrevention_SupportPolicy.ToString() + "]"); }
							break;
						case "Debug":
							this.IsDebugNull = source.IsDebugNull;
							this.Debug = source.Debug;
							break;
						// Description has no flag line, so only the value is copied; the same
						// holds for every case below that has a single assignment.
						case "Description":
							this.Description = source.Description;
							break;
						case "Distributed":
							this.IsDistributedNull = source.IsDistributedNull;
							this.Distributed = source.Distributed;
							break;
						case "EncryptionLevel":
							this.IsEncryptionLevelNull = source.IsEncryptionLevelNull;
							// EncryptionLevel follows the same flag-then-validate order; a
							// rejected value leaves _40bitEncryption while the flag reflects the
							// source.
							if (Enum.IsDefined(typeof(EncryptionLevelValues), (int)source.EncryptionLevel)) { this.EncryptionLevel = source.EncryptionLevel; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.EncryptionLevel [" + source.EncryptionLevel.ToString() + "]"); }
							break;
						case "ForegroundApplicationBoost":
							this.IsForegroundApplicationBoostNull = source.IsForegroundApplicationBoostNull;
							// Same order for ForegroundApplicationBoost; a rejected value leaves
							// None.
							if (Enum.IsDefined(typeof(ForegroundApplicationBoostValues), (int)source.ForegroundApplicationBoost)) { this.ForegroundApplicationBoost = source.ForegroundApplicationBoost; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.ForegroundApplicationBoost [" + source.ForegroundApplicationBoost.ToString() + "]"); }
							break;
						case "FreePhysicalMemory":
							this.IsFreePhysicalMemoryNull = source.IsFreePhysicalMemoryNull;
							this.FreePhysicalMemory = source.FreePhysicalMemory;
							break;
						case "FreeSpaceInPagingFiles":
							this.IsFreeSpaceInPagingFilesNull = source.IsFreeSpaceInPagingFilesNull;
							this.FreeSpaceInPagingFiles = source.FreeSpaceInPagingFiles;
							break;
						case "FreeVirtualMemory":
							this.IsFreeVirtualMemoryNull = source.IsFreeVirtualMemoryNull;
							this.FreeVirtualMemory = source.FreeVirtualMemory;
							break;
						case "InstallDate":
							// With the flag first, a selected InstallDate whose flag getter throws
							// arrives with neither its flag nor its value.
							this.IsInstallDateNull = source.IsInstallDateNull;
							this.InstallDate = source.InstallDate;
							break;
						case "LargeSystemCache":
							this.IsLargeSystemCacheNull = source.IsLargeSystemCacheNull;
							// Same order for LargeSystemCache; a rejected value leaves
							// ApplicationsRunFaster.
							if (Enum.IsDefined(typeof(LargeSystemCacheValues), (int)source.LargeSystemCache)) { this.LargeSystemCache = source.LargeSystemCache; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.LargeSystemCache [" + source.LargeSystemCache.ToString() + "]"); }
							break;
						case "LastBootUpTime":
							this.IsLastBootUpTimeNull = source.IsLastBootUpTimeNull;
							this.LastBootUpTime = source.LastBootUpTime;
							break;
						case "LocalDateTime":
							this.IsLocalDateTimeNull = source.IsLocalDateTimeNull;
							this.LocalDateTime = source.LocalDateTime;
							break;
						case "Locale":
							this.Locale = source.Locale;
							break;
						case "ManagementClassName":
							this.ManagementClassName = source.ManagementClassName;
							break;
						case "Manufacturer":
							this.Manufacturer = source.Manufacturer;
							break;
						case "MaxNumberOfProcesses":
							this.IsMaxNumberOfProcessesNull = source.IsMaxNumberOfProcessesNull;
							this.MaxNumberOfProcesses = source.MaxNumberOfProcesses;
							break;
						case "MaxProcessMemorySize":
							this.IsMaxProcessMemorySizeNull = source.IsMaxProcessMemorySizeNull;
							this.MaxProcessMemorySize = source.MaxProcessMemorySize;
							break;
						case "MUILanguages":
							// MUILanguages, Name and the other single-assignment cases below
							// behave just like their counterparts in the full-copy constructor.
							this.MUILanguages = source.MUILanguages;
							break;
						case "Name":
							this.Name = source.Name;
							break;
						case "NumberOfLicensedUsers":
							this.IsNumberOfLicensedUsersNull = source.IsNumberOfLicensedUsersNull;
							this.NumberOfLicensedUsers = source.NumberOfLicensedUsers;
							break;
						case "NumberOfProcesses":
							this.IsNumberOfProcessesNull = source.IsNumberOfProcessesNull;
							this.NumberOfProcesses = source.NumberOfProcesses;
							break;
						case "NumberOfUsers":
							this.IsNumberOfUsersNull = source.IsNumberOfUsersNull;
							this.NumberOfUsers = source.NumberOfUsers;
							break;
						case "OperatingSystemSKU":
							// OperatingSystemSKU is a plain value with a flag, not a validated
							// enum, so any number the source returns is stored.
							this.IsOperatingSystemSKUNull = source.IsOperatingSystemSKUNull;
							this.OperatingSystemSKU = source.OperatingSystemSKU;
							break;
						case "Organization":
							this.Organization = source.Organization;
							break;
						case "OriginatingNamespace":
							this.OriginatingNamespace = source.OriginatingNamespace;
							break;
						case "OSArchitecture":
							this.OSArchitecture = source.OSArchitecture;
							break;
						case "OSLanguage":
							this.IsOSLanguageNull = source.IsOSLanguageNull;
							this.OSLanguage = source.OSLanguage;
							break;
						case "OSProductSuite":
							this.IsOSProductSuiteNull = source.IsOSProductSuiteNull;
							// Same flag-then-validate order for OSProductSuite; a rejected value
							// leaves No_additional_information_available.
							if (Enum.IsDefined(typeof(OSProductSuiteValues), (int)source.OSProductSuite)) { this.OSProductSuite = source.OSProductSuite; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.OSProductSuite [" + source.OSProductSuite.ToString() + "]"); }
							break;
						case "OSType":
							this.IsOSTypeNull = source.IsOSTypeNull;
							// Same order for OSType; a rejected value leaves Unknown.
							if (Enum.IsDefined(typeof(OSTypeValues), (int)source.OSType)) { this.OSType = source.OSType; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.OSType [" + source.OSType.ToString() + "]"); }
							break;
						case "OtherTypeDescription":
							this.OtherTypeDescription = source.OtherTypeDescription;
							break;
						case "PAEEnabled":
							this.IsPAEEnabledNull = source.IsPAEEnabledNull;
							this.PAEEnabled = source.PAEEnabled;
							break;
						case "PlusProductID":
							this.PlusProductID = source.PlusProductID;
							break;
						case "PlusVersionNumber":
							this.PlusVersionNumber = source.PlusVersionNumber;
							break;
						case "PortableOperatingSystem":
							this.IsPortableOperatingSystemNull = source.IsPortableOperatingSystemNull;
							this.PortableOperatingSystem = source.PortableOperatingSystem;
							break;
						case "Primary":
							this.IsPrimaryNull = source.IsPrimaryNull;
							this.Primary = source.Primary;
							break;
						case "ProductType":
							this.IsProductTypeNull = source.IsProductTypeNull;
							// Same order for ProductType; a rejected value leaves Unknownproduct.
							if (Enum.IsDefined(typeof(ProductTypeValues), (int)source.ProductType)) { this.ProductType = source.ProductType; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.ProductType [" + source.ProductType.ToString() + "]"); }
							break;
						case "RegisteredUser":
							this.RegisteredUser = source.RegisteredUser;
							break;
						case "SerialNumber":
							this.SerialNumber = source.SerialNumber;
							break;
						case "ServicePackMajorVersion":
							this.IsServicePackMajorVersionNull = source.IsServicePackMajorVersionNull;
							this.ServicePackMajorVersion = source.ServicePackMajorVersion;
							break;
						case "ServicePackMinorVersion":
							this.IsServicePackMinorVersionNull = source.IsServicePackMinorVersionNull;
							this.ServicePackMinorVersion = source.ServicePackMinorVersion;
							break;
						case "SizeStoredInPagingFiles":
							this.IsSizeStoredInPagingFilesNull = source.IsSizeStoredInPagingFilesNull;
							this.SizeStoredInPagingFiles = source.SizeStoredInPagingFiles;
							break;
						case "Status":
							this.Status = source.Status;
							break;
						case "SuiteMask":
							this.IsSuiteMaskNull = source.IsSuiteMaskNull;
							// Same order for SuiteMask; a rejected value leaves Unknownsuitemask.
							if (Enum.IsDefined(typeof(SuiteMaskValues), (int)source.SuiteMask)) { this.SuiteMask = source.SuiteMask; }
							else { TraceLogger("Invalid value: Win32_OperatingSystemModel.SuiteMask [" + source.SuiteMask.ToString() + "]"); }
							break;
						case "SystemDevice":
							this.SystemDevice = source.SystemDevice;
							break;
						case "SystemDirectory":
							this.SystemDirectory = source.SystemDirectory;
							break;
						case "SystemDrive":
							this.SystemDrive = source.SystemDrive;
							break;
						case "TotalSwapSpaceSize":
							// Each of the three size totals is selected on its own; selecting one
							// does not bring in the others or their flags.
							this.IsTotalSwapSpaceSizeNull = source.IsTotalSwapSpaceSizeNull;
							this.TotalSwapSpaceSize = source.TotalSwapSpaceSize;
							break;
						case "TotalVirtualMemorySize":
							this.IsTotalVirtualMemorySizeNull = source.IsTotalVirtualMemorySizeNull;
							this.TotalVirtualMemorySize = source.TotalVirtualMemorySize;
							break;
						case "TotalVisibleMemorySize":
							this.IsTotalVisibleMemorySizeNull = source.IsTotalVisibleMemorySizeNull;
							this.TotalVisibleMemorySize = source.TotalVisibleMemorySize;
							break;
						case "Version":
							this.Version = source.Version;
							break;
						// WindowsDirectory is the last named case; every name after this point in
						// the switch is unmatched.
						case "WindowsDirectory":
							this.WindowsDirectory = source.WindowsDirectory;
							break;
						// Unmatched names end here without a log entry, so a misspelt property
						// name shows up only as that property being left untouched.
						default:
							break;
					}
				}
				catch (Exception ex) { TraceLogger("Win32_OperatingSystemModel." + selectedProperty + "", ex); }
			}
		}
	}
}
