/*
 * Sealed concrete view model that adds no members to SourceLocationSettingsViewModelBase.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SourceLocationSettingsViewModel : SourceLocationSettingsViewModelBase
    {
    }
}
