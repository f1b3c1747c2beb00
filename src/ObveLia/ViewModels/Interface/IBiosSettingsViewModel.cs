/*
 * Declares the BIOS settings view model contract: a credential flag, BitLocker suspension and its
 * enabled state, a plain-text toggle, and a password-clearing command.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    public interface IBIOSSettingsViewModel : IViewModel, INotifyPropertyChanged
    {
        bool IsBIOSCredentialEnabled { get; }

        bool SuspendBitLocker { get; set; }

        bool IsSuspendBitLockerEnabled { get; }

        void EnableOrDisableShowPlainText(bool enable);

        bool ShowPlainTextIsEnabled { get; set; }

        ICommand ClearPasswordCommand { get; }
    }
}
