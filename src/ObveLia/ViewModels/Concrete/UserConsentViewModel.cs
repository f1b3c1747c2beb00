/*
 * Sealed user consent view model that adds nothing to UserConsentViewModelBase; its constructor
 * only calls the base constructor.
 */
using System.Windows;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Configuration.Transform;
using Torritix.Obviria.FrameworkCore.Utility;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class UserConsentViewModel : UserConsentViewModelBase
    {
        public UserConsentViewModel()
            : base()
        {
            //Do Nothing
        }
    }
}
