using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The first-run setup: use the recommended automatic update schedule, or turn the scheduler off
    /// (Settings.Schedule).
    /// </summary>
    public class SetupViewModelBase : ViewModel, ISetupViewModel
    {
        /// <summary>
        /// True if the schedule is the recommended one (automatic updates, downloaded and then notified).
        /// Setting it applies the recommended schedule.
        /// </summary>
        public bool UseReccomendedScheduleDefaults
        {
            get
            {
                return Settings.Schedule.ScheduleMode == ScheduleModeOption.Auto
                    && Settings.Schedule.AutomationMode == AutomationModes.DownloadAndNotify;
            }
            set
            {
                if (!value)
                {
                    return;
                }
                UpdateViewSetting(() =>
                {
                    Settings.Schedule.ScheduleMode = ScheduleModeOption.Auto;
                    Settings.Schedule.AutomationMode = AutomationModes.DownloadAndNotify;
                }, "UseReccomendedScheduleDefaults");
            }
        }

        /// <summary>
        /// True if updates are only checked manually. Setting it turns the scheduler off.
        /// </summary>
        public bool SchedulerOff
        {
            get { return Settings.Schedule.ScheduleMode == ScheduleModeOption.ManualUpdates; }
            set
            {
                if (!value)
                {
                    return;
                }
                UpdateViewSetting(() => { Settings.Schedule.ScheduleMode = ScheduleModeOption.ManualUpdates; }, "SchedulerOff");
            }
        }
    }
}
