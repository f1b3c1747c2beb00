/*
 * Mock sidebar view model whose constructor fills its properties with fixed sample values, so
 * bindings and tests have data without querying the system.
 */
namespace Torritix.RALTARIO.ViewModels.Mock
{
    using System;
    using System.Threading;
    using Base;
    using Interface;
    using Torritix.App.Core.Configuration;

    public sealed class SideBarViewModel : SideBarViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the SideBarViewModel class.
        /// </summary>
        public SideBarViewModel( )
        {
            ModelName = "Precision 7510";
            ServiceTag = "7W35N62";
            LastCheckForUpdates = DateTime.Now;
            LastInstallUpdates = DateTime.Now;
            AppLanguageId = 1;
            IsAppIdle = false;

            /*Set default values for making SideBarViewModel tests easier to write*/
            Version = "versioTest";
            ModelValue = "Test";
            // Svctag copies ServiceTag once, at construction time.
            Svctag = ServiceTag;
            Bios = "bios";
            OsInfo = "osInfo";
            // This is the only live value: the name of the current thread's UI culture.
            OsLanguageSetting = Thread.CurrentThread.CurrentUICulture.Name;
            // The configured template is filled with values that are read at this point, so every
            // property it uses must be assigned above this line.
            FeedbackLinkUrl = string.Format(RALTARIOCfg.FeedbackURL, AppLanguageId, Version, ModelName, ServiceTag, Bios, OsInfo, OsLanguageSetting);
        }
    }

}
