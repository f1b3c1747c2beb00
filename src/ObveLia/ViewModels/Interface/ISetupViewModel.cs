/*
 * Declares the setup view model contract, which exposes two settable flags for recommended
 * schedule defaults and for turning the scheduler off.
 */
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface ISetupViewModel : IViewModel
    {
        bool UseReccomendedScheduleDefaults { get; set; }
        bool SchedulerOff { get; set; }
    }
}
