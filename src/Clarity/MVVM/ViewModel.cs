using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// Base class of the view models: raises <see cref="PropertyChanged"/> when a property changes and is told
    /// when the user starts a new session of an application that is already running.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModel"/> class.
        /// </summary>
        protected ViewModel()
        {
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Called when the user launches the application again while a session is already running, so that the
        /// view model refreshes its fields. The base implementation has nothing to refresh.
        /// </summary>
        public virtual void OnNewSession()
        {
        }

        /// <summary>
        /// Stores a new value in a backing field and raises <see cref="PropertyChanged"/> for the calling property
        /// (or the given name) when the value differs from the stored one.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="storage">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">Name of the property; the calling member when omitted.</param>
        /// <returns><c>true</c> if the value changed; otherwise <c>false</c>.</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, new[] { propertyName });
        }

        /// <summary>
        /// Stores a new value in a backing field and raises <see cref="PropertyChanged"/> once for each given
        /// property name when the value differs from the stored one.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="storage">The backing field.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyNames">Names of the properties whose value depends on the field.</param>
        /// <returns><c>true</c> if the value changed; otherwise <c>false</c>.</returns>
        protected bool SetProperty<T>(ref T storage, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            foreach (string propertyName in propertyNames)
            {
                RaisePropertyChanged(propertyName);
            }

            return true;
        }

        /// <summary>
        /// Applies a change to a setting that a property shows (the setting itself is the property's storage)
        /// and raises <see cref="PropertyChanged"/> for that property.
        /// </summary>
        /// <param name="applySetting">Writes the new value into the setting.</param>
        /// <param name="propertyName">Name of the property; the calling member when omitted.</param>
        protected void UpdateViewSetting(Action applySetting, [CallerMemberName] string propertyName = null)
        {
            applySetting();
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for one property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
