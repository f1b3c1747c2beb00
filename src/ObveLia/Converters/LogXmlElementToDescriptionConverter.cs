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
        private static Dictionary<string, string> __mapping;
        #endregion

        #region Construct
        static LogXmlElementToDescriptionConverter()
        {
            try
            {
                if (__mapping == null)
                {
                    __mapping = new Dictionary<string, string>();

                    __mapping.Add("Category", "localFieldCategory");
                    __mapping.Add("Criticality", "localFieldCriticality");
                    __mapping.Add("Data", "localFieldData");
                    __mapping.Add("Date", "localFieldDate");
                    __mapping.Add("Description", "localFieldDescription");
                    __mapping.Add("Error", "localFieldError");
                    __mapping.Add("ErrorCode", "localFieldErrorCode");
                    __mapping.Add("ExitCode", "localFieldExitCode");
                    __mapping.Add("Framework", "localFieldFramework");
                    __mapping.Add("Name", "localFieldName");
                    __mapping.Add("Process", "localFieldProcess");
                    __mapping.Add("Reboot", "localFieldReboot");
                    __mapping.Add("ReleaseID", "localFieldReleaseId");
                    __mapping.Add("Size", "localFieldSize");
                    __mapping.Add("Status", "localFieldStatus");
                    __mapping.Add("Type", "localFieldType");
                    __mapping.Add("UpdateType", "localFieldUpdateType");
                    __mapping.Add("VendorVersion", "localFieldVersion");

                    __mapping.Add("Download", "localInfoTypeDownload");
                    __mapping.Add("Hidden", "localInfoTypeHidden");
                    __mapping.Add("Install", "localInfoTypeInstall");
                    __mapping.Add("Log", "localInfoTypeLog");

                    __mapping.Add(LogDataStatus.Success.ToString(), "localInfoStatusSuccess");
                    __mapping.Add(LogDataStatus.Failed.ToString(), "localInfoStatusFailed");

                    __mapping.Add(LogDataYesNo.Yes.ToString(), "localInfoYes");
                    __mapping.Add(LogDataYesNo.No.ToString(), "localInfoNo");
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
                        value = __mapping[value];
                        return (string)Application.Current.FindResource(value);
                }
                catch
                {
                    return key;
                }
            }
            return key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
