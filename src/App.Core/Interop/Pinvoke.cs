/*
 * Reads the Windows power status through GetSystemPowerStatus and reports whether the machine is
 * on AC power, logging the raw line status on each call.
 */
using System;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;

namespace Torritix.App.Core.Interop
{
    public class PInvoke
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PInvoke));

        [DllImport("kernel32.dll", EntryPoint = "GetSystemPowerStatus", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SystemPowerStatus sps);

        private enum ACLineStatus : byte
        {
            Offline = 0,
            Online = 1,
            Unknown = 255
        }

        private enum BatteryFlag : byte
        {
            High = 1,
            Low = 2,
            Critical = 4,
            Charging = 8,
            NoSystemBattery = 128,
            Unknown = 255
        }

        /// <summary>
        /// Field order and sizes follow the native SYSTEM_POWER_STATUS layout: four bytes, then two
        /// 32-bit integers. Reordering or resizing the fields would misread the native data.
        /// </summary>
        private struct SystemPowerStatus
        {
            public ACLineStatus LineStatus;
            public BatteryFlag flgBattery;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public Int32 BatteryLifeTime;
            public Int32 BatteryFullLifeTime;
        }

        public static bool IsSystemPluggedIn()
        {
            SystemPowerStatus sps = new SystemPowerStatus();
            GetSystemPowerStatus(out sps);
            // Only Online (1) counts as plugged in; Offline (0) and Unknown (255) both give false.
            var isSystemPlugginIn = sps.LineStatus == PInvoke.ACLineStatus.Online ? true : false;
            _Logger.Info($"Power adapter Status [{sps.LineStatus}]");
            return isSystemPlugginIn;
        }
    }
}
