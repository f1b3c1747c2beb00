/*
 * Converts one WMI System Restore record into the SystemRestoreModel data contract returned by the
 * service. The full constructor copies every property in its own try block, so a property that
 * throws is logged under 'SystemRestoreModel.<name>' and left unassigned while the rest are still
 * copied. The second constructor copies only the names listed in selectedProperties.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The contract name matches the base class, so serialized instances appear to clients as
    /// SystemRestoreModel.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SystemRestoreModel")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class SystemRestoreModelFinal : SystemRestoreModel
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemRestoreModelFinal));

        public SystemRestoreModelFinal(FrameworkCore.WMI.SystemRestore source)
        {
            try
            {
                CreationTime = source.CreationTime;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.CreationTime", ex);
            }

            try
            {
                Description = source.Description;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.Description", ex);
            }

            // EventType is read before its null flag here; if reading it throws, IsEventTypeNull
            // is still set by the next block.
            try
            {
                EventType = source.EventType;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.EventType", ex);
            }

            try
            {
                IsEventTypeNull = source.IsEventTypeNull;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.IsEventTypeNull", ex);
            }

            try
            {
                IsRestorePointTypeNull = source.IsRestorePointTypeNull;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.IsRestorePointTypeNull", ex);
            }

            try
            {
                IsSequenceNumberNull = source.IsSequenceNumberNull;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.IsSequenceNumberNull", ex);
            }

            try
            {
                ManagementClassName = source.ManagementClassName;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.ManagementClassName", ex);
            }

            try
            {
                OriginatingNamespace = source.OriginatingNamespace;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.OriginatingNamespace", ex);
            }

            try
            {
                RestorePointType = source.RestorePointType;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.RestorePointType", ex);
            }

            try
            {
                SequenceNumber = source.SequenceNumber;
            }
            catch (Exception ex)
            {
                _Logger.Error("SystemRestoreModel.SequenceNumber", ex);
            }
        }

        /// <summary>
        /// If selectedProperties is null, the foreach throws before any try block, so the exception
        /// leaves the constructor and SystemRestore returns an empty array.
        /// </summary>
        public SystemRestoreModelFinal(FrameworkCore.WMI.SystemRestore source, string[] selectedProperties)
        {
            // Names are matched case-sensitively. A name matching no case is skipped without
            // logging, and a repeated name just copies the same value again.
            foreach (var selected in selectedProperties)
            {

                try
                {
                    switch (selected)
                    {
                    case "CreationTime":
                        CreationTime = source.CreationTime;
                        break;
                    case "Description":
                        Description = source.Description;
                        break;
                    // Choosing EventType, RestorePointType or SequenceNumber also copies its null
                    // flag, which has no name of its own in this switch.
                    case "EventType":
                        IsEventTypeNull = source.IsEventTypeNull;
                        EventType = source.EventType;
                        break;
                    case "ManagementClassName":
                        ManagementClassName = source.ManagementClassName;
                        break;
                    case "OriginatingNamespace":
                        OriginatingNamespace = source.OriginatingNamespace;
                        break;
                    case "RestorePointType":
                        IsRestorePointTypeNull = source.IsRestorePointTypeNull;
                        RestorePointType = source.RestorePointType;
                        break;
                    case "SequenceNumber":
                        IsSequenceNumberNull = source.IsSequenceNumberNull;
                        SequenceNumber = source.SequenceNumber;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // The log key carries the requested name: a failing 'CreationTime' logs as
                    // 'SystemRestoreModel.CreationTime', the same key the full constructor uses.
                    _Logger.Error("SystemRestoreModel." + selected, ex);
                }
            }
        }
    }
}
