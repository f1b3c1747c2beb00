using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The view model for apply updates on Schedule page
    /// </summary>
    public class ScheduleTabViewModelBase : ViewModel, IScheduleTabViewModel
    {

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public ScheduleTabViewModelBase() { }
        #endregion Constructor
        #region Properties
        /// <summary>
        /// Gets the list of time options available for selection
        /// </summary>
        public List<string> TimeOptions
        {
            // Each read builds a new list, so a binding that reads this twice gets two different
            // instances.
            get
            {
                var timeOptions = new List<string>();
                // The list holds 24 hours times 4 quarter-hours, which is 96 entries from midnight
                // to 23:45 in 15-minute steps.
                for (var i = 0; i < 24; i++)
                {
                    for (var j = 0; j < 60; j += 15)
                    {
                        // The text follows the current culture's short time format, so the same
                        // slot may read "1:45 PM" or "13:45". The date part of DateTime.Today is
                        // added only to allow formatting and never shows in the result.
                        timeOptions.Add((DateTime.Today.Add(new TimeSpan(i, j, 0))).ToShortTimeString());
                    }
                }
                return timeOptions;
            }
        }
        
        /// <summary>
        /// Gets the list of day of week options available for selection
        /// </summary>
        public List<DayOfWeek> DayOfWeekOptions
        {
            // The list runs Sunday through Saturday because DayOfWeek.Sunday is 0.
            get { return (EnumToList<DayOfWeek>()); }
        }
                
        /// <summary>
        /// Gets the list of day of month options available for selection
        /// </summary>
        public List<string> DayOfMonthOptions
        {
            get
            {
                var monthDayList = new List<string>();
                // Every month offers 1 through 31, stored as strings to match the string-typed
                // DayOfMonth setting.
                for (var i = 1; i <= 31; i++)
                {
                    monthDayList.Add(i.ToString());
                }                
                return monthDayList;
            }
        }
       
        /// <summary>
        /// Gets the list of schedule options available for selection
        /// </summary>
        public List<ScheduleModeOption> ScheduleModeOptions
        {
            // Built fresh from the enum on each read, in underlying-value order.
            get { return (EnumToList<ScheduleModeOption>()); }
        }

        /// <summary>
        /// Gets or sets the Time for schedule.
        /// </summary>
        public DateTime Time
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (DateTime) Settings.Schedule.Time;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.Schedule.Time = (ConfigValue<DateTime>)value);
        }
        
        /// <summary>
        /// Gets or sets the Day of week for schedule.
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (DayOfWeek) Settings.Schedule.DayOfWeek;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.Schedule.DayOfWeek = (ConfigValue<DayOfWeek>)value);
        }
        
        /// <summary>
        /// Gets or sets the Day of month for schedule.
        /// </summary>
        public string DayOfMonth
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (string) Settings.Schedule.DayOfMonth;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.Schedule.DayOfMonth = (ConfigValue<string>)value);
        }
        
        /// <summary>
        /// Gets or sets the schedule mode for automation of update operations.
        /// </summary>
        public ScheduleModeOption ScheduleMode
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (ScheduleModeOption) Settings.Schedule.ScheduleMode;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.Schedule.ScheduleMode = (ConfigValue<ScheduleModeOption>)value);
        }

        /// <summary>
        /// Gets if the schedule mode command is enabled
        /// </summary>
        public bool IsScheduleModeEnabled
        {
            // All the enabled flags below make this same call, so they are always enabled or
            // disabled together.
            get { return (Extensions.Common.IsControlEnabled()); }
        }
        
        /// <summary>
        /// Gets if the reboot option is enabled
        /// </summary>
        public bool IsRebootWaitEnabled
        {
            get { return (Extensions.Common.IsControlEnabled()); }
        }
        
        /// <summary>
        /// Gets if the Automation mode is enabled
        /// </summary>
        public bool IsAutomationModeEnabled
        {
            get { return (Extensions.Common.IsControlEnabled()); }
        }
        
        /// <summary>
        /// Gets if the time option is enabled
        /// </summary>
        public bool TimeIsEnabled
        {
            get { return (Extensions.Common.IsControlEnabled()); }
        }
        
        /// <summary>
        /// Gets if the DayOfWeek option is enabled
        /// </summary>
        public bool DayOfWeekIsEnabled
        {
            get { return (Extensions.Common.IsControlEnabled()); }
        }
        
        /// <summary>
        /// Gets if the DayOfMonth option is enabled
        /// </summary>
        public bool DayOfMonthIsEnabled
        {
            get { return (Extensions.Common.IsControlEnabled()); }
        }
        
        /// <summary>
        /// Gets the list of reboot wait options available for selection
        /// </summary>
        public List<RebootWaitOption> RebootWaitOptions
        {
            // Only these four values are offered, in this order, not every value of the enum.
            get { return new List<RebootWaitOption>{ RebootWaitOption.Five, RebootWaitOption.Fifteen,
                    RebootWaitOption.Thirty, RebootWaitOption.Sixty}; }
        }
        
        /// <summary>
        /// Gets or sets the Reboot after Wait for Updates.
        /// </summary>
        public RebootWaitOption RebootWait
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (RebootWaitOption) Settings.Schedule.RebootWait;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.Schedule.RebootWait = (ConfigValue<RebootWaitOption>)value);
        }

        /// <summary>
        /// Gets or sets the mode for automation of update operations.
        /// </summary>
        public AutomationModes AutomationMode
        {
            // ReSharper disable once PossibleInvalidCastException
            get => (AutomationModes) Settings.Schedule.AutomationMode;
            // ReSharper disable once PossibleInvalidCastException
            set => UpdateViewSetting(() => Settings.Schedule.AutomationMode = (ConfigValue<AutomationModes>)value);
        }

        #endregion Properties

        #region Delegate Commands
        private DelegateCommand<AutomationModes> _automationModeCommand;
        public ICommand AutomationModeCommand
        {
            get
            {
                // The command is created on first access, and the same instance is returned on
                // every later read.
                if (_automationModeCommand == null)
                {
                    _automationModeCommand = new DelegateCommand<AutomationModes>(DoAutomationModeUpdate);
                }
                return _automationModeCommand;
            }
        }
        #endregion Delegate Commands

        #region Methods

        /// <summary>
        /// Set Automation Mode based on option selected in the view
        /// </summary>
        /// <param name="mode">Selected Automation Mode</param>
        private void DoAutomationModeUpdate(AutomationModes mode)
        {
            // Choosing the mode that is already set skips the setter, so UpdateViewSetting runs
            // only on a real change.
            if (mode != AutomationMode)
            {
                AutomationMode = mode;
            }
        }        

        /// <summary>
        /// Convert enum to list
        /// </summary>
        /// <typeparam name="T">The enumeration</typeparam>
        /// <returns>A list of the enumeration values as the type of the enumeration</returns>
        private List<T> EnumToList<T>()
        {
            // A non-enum type gives an empty list here instead of reaching Enum.GetValues, which
            // throws ArgumentException for it.
            if (!typeof(T).IsEnum)
            {
                return (new List<T>());
            }
            // Enum.GetValues orders the values by their underlying number, not by declaration
            // order.
            return Enum.GetValues(typeof (T)).Cast<T>().ToList();
        }

        #endregion Methods
    }
}
