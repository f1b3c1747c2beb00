/*
 * Builds the serializable Win32_TpmModel data contract from a Tpm source, either copying every
 * property or only those the caller names. Each copy is isolated, so a property whose read throws
 * is logged under "Win32_TpmModel.<name>" and left unset while the rest still copy. The
 * DataContract name makes instances travel under the base model's contract name, so callers see a
 * Win32_TpmModel rather than this subclass.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The data object for transferring data contracts.
    /// </summary>
    [SerializableAttribute]
    [DataContractAttribute(Name = "Win32_TpmModel")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class Win32_TpmModelFinal : Win32_TpmModel
    {
        /// <summary>
        /// Both constructors use this logger: a failed property read is logged here instead of
        /// rethrown, so one bad property does not stop construction.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_TpmModelFinal));

        /// <summary>
        /// Constructor
        /// </summary>
        public Win32_TpmModelFinal(Tpm source)
        {
            // Every property gets its own try block; with a single block around all of them, the
            // first getter that throws would skip every property after it.
            try
            {
                // The value and its null flag are copied in separate blocks, so one can succeed
                // while the other fails. For example, if reading IsActivated_InitialValue throws,
                // IsIsActivated_InitialValueNull is still copied further down.
                this.IsActivated_InitialValue = source.IsActivated_InitialValue;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsActivated_InitialValue", exception);
            }
            try
            {
                this.IsEnabled_InitialValue = source.IsEnabled_InitialValue;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsEnabled_InitialValue", exception);
            }
            try
            {
                this.IsIsActivated_InitialValueNull = source.IsIsActivated_InitialValueNull;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsIsActivated_InitialValueNull", exception);
            }
            try
            {
                this.IsIsEnabled_InitialValueNull = source.IsIsEnabled_InitialValueNull;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsIsEnabled_InitialValueNull", exception);
            }
            try
            {
                this.IsIsOwned_InitialValueNull = source.IsIsOwned_InitialValueNull;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsIsOwned_InitialValueNull", exception);
            }
            try
            {
                this.IsManufacturerIdNull = source.IsManufacturerIdNull;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsManufacturerIdNull", exception);
            }
            try
            {
                this.IsOwned_InitialValue = source.IsOwned_InitialValue;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.IsOwned_InitialValue", exception);
            }
            // ManagementClassName, ManufacturerVersion, ManufacturerVersionInfo,
            // OriginatingNamespace, PhysicalPresenceVersionInfo and SpecVersion have no null flag
            // copied alongside them.
            try
            {
                this.ManagementClassName = source.ManagementClassName;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.ManagementClassName", exception);
            }
            try
            {
                this.ManufacturerId = source.ManufacturerId;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.ManufacturerId", exception);
            }
            try
            {
                this.ManufacturerVersion = source.ManufacturerVersion;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.ManufacturerVersion", exception);
            }
            try
            {
                this.ManufacturerVersionInfo = source.ManufacturerVersionInfo;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.ManufacturerVersionInfo", exception);
            }
            try
            {
                this.OriginatingNamespace = source.OriginatingNamespace;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.OriginatingNamespace", exception);
            }
            try
            {
                this.PhysicalPresenceVersionInfo = source.PhysicalPresenceVersionInfo;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.PhysicalPresenceVersionInfo", exception);
            }
            try
            {
                this.SpecVersion = source.SpecVersion;
            }
            catch (Exception exception)
            {
                _Logger.Error(@"Win32_TpmModel.SpecVersion", exception);
            }
        }

        /// <summary>
        /// Constructor with selected properties.
        /// </summary>
        /// <param name="source">The data source.</param>
        /// <param name="selectedProperties">The selected properties list.</param>
        public Win32_TpmModelFinal(Tpm source, string[] selectedProperties)
        {
            // Only names that match a case label exactly are copied, since string switch matching
            // is ordinal and case-sensitive. Every other property keeps whatever value the base
            // model starts with. The array itself must not be null: the foreach sits outside the
            // try, so it would throw out of the constructor.
            foreach (string propertyName in selectedProperties)
            {
                // There is one try per requested name, so a failing getter loses only that name's
                // values and the loop moves on to the next name.
                try
                {
                    // Null entries are skipped before the switch, so they are neither matched nor
                    // logged.
                    if (propertyName == null)
                    {
                        continue;
                    }
                    // Unknown or misspelled names, such as "specversion" in lower case, match no
                    // case and are ignored without a log entry. A name listed twice is simply
                    // copied again.
                    switch (propertyName)
                    {
                        case @"IsActivated_InitialValue":
                            {
                                // The null flag is copied before the value, so if reading
                                // IsActivated_InitialValue throws, the flag has already been set
                                // and the value keeps its previous content.
                                this.IsIsActivated_InitialValueNull = source.IsIsActivated_InitialValueNull;
                                this.IsActivated_InitialValue = source.IsActivated_InitialValue;
                                break;
                            }

                        case @"IsEnabled_InitialValue":
                            {
                                this.IsIsEnabled_InitialValueNull = source.IsIsEnabled_InitialValueNull;
                                this.IsEnabled_InitialValue = source.IsEnabled_InitialValue;
                                break;
                            }

                        case @"IsOwned_InitialValue":
                            {
                                this.IsIsOwned_InitialValueNull = source.IsIsOwned_InitialValueNull;
                                this.IsOwned_InitialValue = source.IsOwned_InitialValue;
                                break;
                            }

                        // The remaining names each copy a single property, except ManufacturerId,
                        // which also brings its IsManufacturerIdNull flag.
                        case @"ManagementClassName":
                            {
                                this.ManagementClassName = source.ManagementClassName;
                                break;
                            }

                        case @"ManufacturerId":
                            {
                                this.IsManufacturerIdNull = source.IsManufacturerIdNull;
                                this.ManufacturerId = source.ManufacturerId;
                                break;
                            }

                        case @"ManufacturerVersion":
                            {
                                this.ManufacturerVersion = source.ManufacturerVersion;
                                break;
                            }

                        case @"ManufacturerVersionInfo":
                            {
                                this.ManufacturerVersionInfo = source.ManufacturerVersionInfo;
                                break;
                            }

                        case @"OriginatingNamespace":
                            {
                                this.OriginatingNamespace = source.OriginatingNamespace;
                                break;
                            }

                        case @"PhysicalPresenceVersionInfo":
                            {
                                this.PhysicalPresenceVersionInfo = source.PhysicalPresenceVersionInfo;
                                break;
                            }

                        case @"SpecVersion":
                            {
                                this.SpecVersion = source.SpecVersion;
                                break;
                            }
                    }
                }
                catch (Exception exception)
                {
                    // The log key is built from the requested name and matches the keys the full
                    // constructor uses, e.g. "Win32_TpmModel.SpecVersion".
                    _Logger.Error(@"Win32_TpmModel." + propertyName, exception);
                }
            }
        }
    }
}
