/*
 * Holds one process-wide inventory file path that defaults to Inventory.xml in the temporary
 * folder.
 */
using System.IO;
using Torritix.Obviria.FrameworkCore.Utility;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    internal class InventoryCatalog
    {
        #region Fields

        private const string _IcXml = "Inventory.xml";

        private static string _filePath = string.Empty;
        #endregion

        #region Properties

        public static string FilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_filePath))
                {
                    return Path.Combine(FilePathUtility.TempPath, _IcXml);
                }
                else
                {
                    return _filePath;
                }
            }
            set
            {
                // A null or empty assignment stores the default path itself, so the getter's
                // fallback only applies before any assignment.
                if (!string.IsNullOrEmpty(value))
                {
                    _filePath = value;
                }
                else
                {
                    _filePath = Path.Combine(FilePathUtility.TempPath, _IcXml);
                }
            }
        }


        #endregion
    }
}
