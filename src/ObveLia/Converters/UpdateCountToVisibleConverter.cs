/*
 * Shows an element only when it is bound to a non-empty list of update view models. Because it is
 * a MarkupExtension, XAML can create it inline. The Visible and Collapsed properties can be set in
 * markup to change which Visibility values it returns.
 */
namespace Torritix.RALTARIO.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using ViewModels.Base;

    // Custom converter used by the Update - Available list to determine when to show (Hide) 
    // a TextBox element showing the number of updates available for install

    [ValueConversion(typeof(string), typeof(Visibility))]
    public class UpdateCountToVisibleConverter : MarkupExtension, IValueConverter
    {
        #region Construction

        public UpdateCountToVisibleConverter()
            : base()
        {
            // These are the defaults. Setting Collapsed to Visibility.Hidden in XAML would keep
            // the element's layout space while hiding it.
            Collapsed = Visibility.Collapsed;
            Visible = Visibility.Visible;
        }

        #endregion

        #region Public Properties

        public Visibility Visible { get; set; }
        public Visibility Collapsed { get; set; }

        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Only a List<UpdateComponentViewModel> passes this cast. Null, other collection
                // types or other element types all give Collapsed.
                List<UpdateComponentViewModel> sortedUpdates = value as List<UpdateComponentViewModel>;

                if ( sortedUpdates != null &&
                    sortedUpdates.Count > 0)
                {
                    // Visible is returned for one or more updates, and Collapsed for an empty
                    // list.
                    return Visible;
                }

                return Collapsed;
            }
            catch
            {
                return Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns this instance, so the converter that XAML created, along with its property
        /// settings, is the one used in the binding.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion
        #endregion
    }
}
