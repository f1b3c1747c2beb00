using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Torritix.Obviria.Logger;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// Loads the GUI's localized resources (strings, images) into the application and looks them up.
    /// </summary>
    /// <remarks>
    /// The application ships its resource dictionaries as XAML pages in its own assembly:
    /// <c>Resources/Strings/Strings.xaml</c> holds every key in the default language and
    /// <c>Resources/Strings/Strings.&lt;culture&gt;.xaml</c> (e.g. Strings.de-DE.xaml or Strings.de.xaml) the
    /// keys translated for a UI culture, which override the default ones.
    /// </remarks>
    public static class ResourceLookUps
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ResourceLookUps));

        /// <summary>
        /// Folder and base name of the string dictionaries inside the application's assembly.
        /// </summary>
        private const string STRINGS_DICTIONARY = "Resources/Strings/Strings";

        /// <summary>
        /// Merges the application's string dictionaries into the given resources, once each.
        /// </summary>
        /// <param name="resources">The resources to merge the dictionaries into (the application's resources).</param>
        /// <param name="app">The application whose assembly holds the dictionaries.</param>
        /// <param name="defaultLanguageOnly">
        /// True to merge only the default-language dictionary (early in the start-up, before the configuration is read);
        /// false to merge also the dictionary of the current UI culture, if the application has one.
        /// </param>
        public static void SetupLocalization(ResourceDictionary resources, Application app, bool defaultLanguageOnly)
        {
            if (resources == null || app == null)
            {
                throw new ArgumentNullException(resources == null ? "resources" : "app");
            }

            string assemblyName = app.GetType().Assembly.GetName().Name;
            MergeDictionary(resources, assemblyName, STRINGS_DICTIONARY + ".xaml");

            if (defaultLanguageOnly)
            {
                return;
            }

            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            if (!MergeDictionary(resources, assemblyName, STRINGS_DICTIONARY + "." + culture.Name + ".xaml")
                && !string.IsNullOrEmpty(culture.TwoLetterISOLanguageName))
            {
                MergeDictionary(resources, assemblyName, STRINGS_DICTIONARY + "." + culture.TwoLetterISOLanguageName + ".xaml");
            }
        }

        /// <summary>
        /// Looks up a resource of the application by its key.
        /// </summary>
        /// <typeparam name="T">The type of the resource.</typeparam>
        /// <param name="key">The resource key.</param>
        /// <param name="app">The application whose resources hold the key.</param>
        /// <returns>The resource.</returns>
        /// <exception cref="ResourceReferenceKeyNotFoundException">No resource has this key.</exception>
        public static T LoadResource<T>(string key, Application app)
        {
            if (!app.Dispatcher.CheckAccess())
            {
                return app.Dispatcher.Invoke(() => LoadResource<T>(key, app));
            }

            return (T)app.FindResource(key);
        }

        /// <summary>
        /// Merges one dictionary of the application's assembly into the resources unless it is there already.
        /// </summary>
        /// <returns>True if the dictionary is (now) merged; false if the assembly has no such dictionary.</returns>
        private static bool MergeDictionary(ResourceDictionary resources, string assemblyName, string path)
        {
            var source = new Uri("pack://application:,,,/" + assemblyName + ";component/" + path, UriKind.Absolute);
            foreach (ResourceDictionary merged in resources.MergedDictionaries)
            {
                if (merged.Source == source)
                {
                    return true;
                }
            }

            try
            {
                resources.MergedDictionaries.Add(new ResourceDictionary { Source = source });
                _Logger.Debug("Merged resource dictionary " + source);
                return true;
            }
            catch (IOException)
            {
                // The application has no dictionary for this culture: the default one stays in use.
                _Logger.Debug("No resource dictionary " + source);
                return false;
            }
        }
    }
}
