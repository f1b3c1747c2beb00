using System.Windows;
using Torritix.Obviria.Logger;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// Acts on the result of the single-instance start-up: an instance that handed its command line to the first
    /// instance, or could not start, ends.
    /// </summary>
    public static class AppHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppHandler));

        /// <summary>
        /// Exit code of an instance that ends because another instance runs (App.ExitCode.AlreadyRunning).
        /// </summary>
        private const int EXIT_ALREADY_RUNNING = 2;

        /// <summary>
        /// Exit code of an instance that could not start (App.ExitCode.InvalidSystem, the code of the start-up errors).
        /// </summary>
        private const int EXIT_STARTUP_ERROR = 3;

        /// <summary>
        /// Ends the application unless the start-up may go on.
        /// </summary>
        /// <param name="result">The result of the single-instance start-up.</param>
        /// <param name="app">The application.</param>
        public static void StartUpEventHandler(StartupResult result, Application app)
        {
            switch (result)
            {
                case StartupResult.ContinueStartup:
                case StartupResult.BecameFirstInstance:
                    _Logger.Debug("Start-up continues: " + result);
                    return;
                case StartupResult.FirstInstanceActivated:
                    _Logger.Debug("The running instance took the command line");
                    app.Shutdown(EXIT_ALREADY_RUNNING);
                    return;
                case StartupResult.FirstInstanceMismatch:
                    _Logger.Error("Another version of the application is running");
                    app.Shutdown(EXIT_ALREADY_RUNNING);
                    return;
                case StartupResult.FailedActivateFirstInstance:
                    _Logger.Error("The running instance could not be reached");
                    app.Shutdown(EXIT_ALREADY_RUNNING);
                    return;
                default:
                    _Logger.Error("The application could not start");
                    app.Shutdown(EXIT_STARTUP_ERROR);
                    return;
            }
        }
    }
}
