/*
 * Mock schedule tab view model whose two mode flags are fixed at true, so bound views show both
 * schedule and automation as enabled.
 */
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ScheduleTabViewModel : ScheduleTabViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the ScheduleTabViewModel class.
        /// </summary>
        public ScheduleTabViewModel( )
        {
        }

        /// <summary>
        /// This getter returns a constant and has no setter or change notification, so the value
        /// never changes.
        /// </summary>
        public bool IsScheduleModeEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsAutomationModeEnabled
        {
            get
            {
                return true;
            }
        }
    }
}
