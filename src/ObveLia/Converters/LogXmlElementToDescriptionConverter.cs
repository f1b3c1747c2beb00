/*
 * Maps raw log names and values to localized text. These cover field names, info types, status
 * values and yes/no values. A static table from name to resource key is built once by the static
 * constructor. Convert looks up the input's string form in that table and fetches the matching
 * application resource. When the name is not in the table or the resource is missing, the input
 * comes back unchanged.
 */
namespace Torritix.RALTARIO.Converters
{
    using GUI.Core.Constants;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(string), typeof(string))]
    public class LogXmlElementToDescriptionConverter : IValueConverter
    {
        #region Private Members
        /// <summary>
        /// Keys use the dictionary's default case-sensitive comparer, so "status" does not match
        /// "Status".
        /// </summary>
        private static Dictionary<string, string> _resourceKeyByName;
        #endregion

        #region Construct
        static LogXmlElementToDescriptionConverter()
        {
            // If any Add throws, for example on a duplicate key, the empty catch swallows it. The
            // table then keeps only the entries added before that point, and the later names fall
            // back to raw text.
            try
            {
                if (_resourceKeyByName == null)
                {
                    _resourceKeyByName = new Dictionary<string, string>();

                    _resourceKeyByName.Add("Category", "localFieldCategory");
                    _resourceKeyByName.Add("Criticality", "localFieldCriticality");
                    _resourceKeyByName.Add("Data", "localFieldData");
                    _resourceKeyByName.Add("Date", "localFieldDate");
                    _resourceKeyByName.Add("Description", "localFieldDescription");
                    _resourceKeyByName.Add("Error", "localFieldError");
                    _resourceKeyByName.Add("ErrorCode", "localFieldErrorCode");
                    _resourceKeyByName.Add("ExitCode", "localFieldExitCode");
                    _resourceKeyByName.Add("Framework", "localFieldFramework");
                    _resourceKeyByName.Add("Name", "localFieldName");
                    _resourceKeyByName.Add("Process", "localFieldProcess");
                    _resourceKeyByName.Add("Reboot", "localFieldReboot");
                    _resourceKeyByName.Add("ReleaseID", "localFieldReleaseId");
                    _resourceKeyByName.Add("Size", "localFieldSize");
                    _resourceKeyByName.Add("Status", "localFieldStatus");
                    _resourceKeyByName.Add("Type", "localFieldType");
                    _resourceKeyByName.Add("UpdateType", "localFieldUpdateType");
                    _resourceKeyByName.Add("VendorVersion", "localFieldVersion");

                    _resourceKeyByName.Add("Download", "localInfoTypeDownload");
                    _resourceKeyByName.Add("Hidden", "localInfoTypeHidden");
                    _resourceKeyByName.Add("Install", "localInfoTypeInstall");
                    _resourceKeyByName.Add("Log", "localInfoTypeLog");

                    // Enum member names are the keys, so status and yes/no values must arrive
                    // spelled exactly like the LogDataStatus and LogDataYesNo members.
                    _resourceKeyByName.Add(LogDataStatus.Success.ToString(), "localInfoStatusSuccess");
                    _resourceKeyByName.Add(LogDataStatus.Failed.ToString(), "localInfoStatusFailed");

                    _resourceKeyByName.Add(LogDataYesNo.Yes.ToString(), "localInfoYes");
                    _resourceKeyByName.Add(LogDataYesNo.No.ToString(), "localInfoNo");
                }
            }
            catch
            {
            }
        }
        #endregion

        #region IValueConverter
        public object Convert(object key, Type targetType, object parameter, CultureInfo culture)
        {
            string value = key.ToString();

            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                        // An unlisted name throws KeyNotFoundException here, and a missing
                        // resource makes FindResource throw. Both are caught and the original
                        // input is returned, so "Pending" would display as "Pending".
                        value = _resourceKeyByName[value];
                        return (string)Application.Current.FindResource(value);
                }
                catch
                {
                    return key;
                }
            }
            // An empty string skips the lookup and is returned as given.
            return key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
