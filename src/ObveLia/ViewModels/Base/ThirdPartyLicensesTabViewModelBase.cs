using System;
using System.IO;
using Torritix.Clarity.MVVM;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The third-party licences tab: the licence texts of the outside components, from the file that ships beside
    /// the program.
    /// </summary>
    public class ThirdPartyLicensesTabViewModelBase : ViewModel, IThirdPartyLicensesTabViewModel
    {
        /// <summary>
        /// The file of licence texts, in the program's folder.
        /// </summary>
        public const string LICENSES_FILE_NAME = "ThirdPartyLicenses.txt";

        private readonly ILog _logger = LogManager.GetLogger(typeof(ThirdPartyLicensesTabViewModelBase));
        private string _licenseText;

        /// <summary>
        /// The licence texts (empty if the file is missing).
        /// </summary>
        public string LicenseText
        {
            get
            {
                if (_licenseText == null)
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LICENSES_FILE_NAME);
                    try
                    {
                        _licenseText = File.ReadAllText(path);
                    }
                    catch (IOException e)
                    {
                        _logger.Error("Unable to read the third-party licences " + path, e);
                        _licenseText = string.Empty;
                    }
                }
                return _licenseText;
            }
        }
    }
}
