using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Interface for IViewModel which has the definition of OnNewSession function, which is invoked when user launches RALTARIO again 
    /// when there is already a session running in the background
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Interface method to refresh the fields in the viewmodel
        /// </summary>
        void OnNewSession();
    }
}
