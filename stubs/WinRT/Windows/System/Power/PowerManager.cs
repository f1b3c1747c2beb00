// Stand-in for WinRT Windows.System.Power.PowerManager (Windows.winmd): the power supply status of the device.
// Only the members the GUI names: PowerSupplyStatus and the PowerSupplyStatusChanged event. The status is read from
// the Windows Forms power status (AC line), and the event is raised on Microsoft.Win32.SystemEvents.PowerModeChanged.
using System;
using Microsoft.Win32;
using SystemInformation = System.Windows.Forms.SystemInformation;
using PowerLineStatus = System.Windows.Forms.PowerLineStatus;

namespace Windows.System.Power
{
    /// <summary>
    /// Provides information about the power supply of the device.
    /// </summary>
    public static class PowerManager
    {
        private static EventHandler<object> _PowerSupplyStatusChanged;

        /// <summary>
        /// The status of the power supply: adequate when the device runs on the AC line.
        /// </summary>
        public static PowerSupplyStatus PowerSupplyStatus
        {
            get
            {
                switch (SystemInformation.PowerStatus.PowerLineStatus)
                {
                    case PowerLineStatus.Online:
                        return PowerSupplyStatus.Adequate;
                    case PowerLineStatus.Offline:
                        return PowerSupplyStatus.NotPresent;
                    default:
                        return PowerSupplyStatus.Inadequate;
                }
            }
        }

        /// <summary>
        /// Raised when the status of the power supply changes.
        /// </summary>
        public static event EventHandler<object> PowerSupplyStatusChanged
        {
            add
            {
                if (_PowerSupplyStatusChanged == null)
                {
                    SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                }
                _PowerSupplyStatusChanged += value;
            }
            remove
            {
                _PowerSupplyStatusChanged -= value;
                if (_PowerSupplyStatusChanged == null)
                {
                    SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                }
            }
        }

        private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.StatusChange)
            {
                _PowerSupplyStatusChanged?.Invoke(null, null);
            }
        }
    }
}
