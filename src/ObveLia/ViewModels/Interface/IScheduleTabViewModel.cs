using System;
using System.Collections.Generic;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for the ScheduleTabViewModel class
    /// </summary>
    public interface IScheduleTabViewModel : IViewModel
    {
        /// <summary>
        /// Returns all possible choices for Schedule Mode
        /// </summary>
        List<ScheduleModeOption> ScheduleModeOptions { get; }

        /// <summary>
        /// returns or sets the time to execute scheduled updates
        /// </summary>
        DateTime Time { get; set; }

        /// <summary>
        /// returns or sets the days of a week to execute scheduled updates
        /// </summary>
        DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// returns or sets the days of a month to execute the updates
        /// </summary>
        string DayOfMonth { get; set; }

        /// <summary>
        /// returns or sets the Schedule Mode value
        /// </summary>
        ScheduleModeOption ScheduleMode { get; set; }

        /// <summary>
        /// returns whether the Schedule Mode Items are enabled or not
        /// </summary>
        bool IsScheduleModeEnabled { get; }

        /// <summary>
        /// Determines whether the wait after reboot enabled/disabled [Only when automatic update selected]
        /// </summary>
        bool IsRebootWaitEnabled { get; }

        /// <summary>
        /// Determines whether show notification or perform automatic update combo-box enabled/disabled
        /// </summary>
        bool IsAutomationModeEnabled { get; }

        /// <summary>
        /// returns or sets the Automation Mode value
        /// </summary>
        AutomationModes AutomationMode { get; set; }

        /// <summary>
        /// returns or sets the reboot wait value
        /// </summary>
        RebootWaitOption RebootWait { get; set; }
    }
}
