/*
 * Chooses the image resource for a device's SystemType. Tablet, Embedded and Server get the
 * desktop image, while Convertible and every other value get the laptop image. If the cast or the
 * lookup throws, the laptop image is fetched with TryFindResource, which returns null instead of
 * throwing when the resource is absent.
 */
namespace Torritix.RALTARIO.Converters
{
    using GUI.Core.Constants;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    [ValueConversion(typeof(SystemType), typeof(BitmapImage))]
    public class SystemTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage image = null;

            try
            {
                SystemType systemType = (SystemType)value;
                string tag = string.Empty;

                switch (systemType)
                {
                    case SystemType.Tablet:
                    case SystemType.Embedded:
                    case SystemType.Server:
                        tag = @"ImageTorritixDesktop";
                        break;
                    // Convertible shares the default branch, so it ends up with the same laptop
                    // image as any unlisted type.
                    case SystemType.Convertible:
                    default:
                        tag = @"ImageTorritixLaptop";
                        break;
                }

                // The `as` cast yields null without throwing when the resource is not a
                // BitmapImage, so the fallback in the catch does not run in that case.
                image = Application.Current.FindResource(tag) as BitmapImage;
            }
            catch (Exception)
            {
                image = Application.Current.TryFindResource(@"ImageTorritixLaptop") as BitmapImage;
            }

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
