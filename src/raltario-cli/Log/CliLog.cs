using System;
using System.IO;
using Torritix.Obviria.Logger;

namespace Torritix.RALTARIO.CLI.Log
{
    /// <summary>
    /// The output of raltario-cli: status and progress messages go to the console (unless -silent) and to the file
    /// that -outputLog names; every message and the debug details also go to the client log.
    /// </summary>
    public static class CliLog
    {
        /// <summary>
        /// Singleton logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CliLog));

        /// <summary>
        /// Serializes the writes to the console (messages and the working indicator).
        /// </summary>
        internal static readonly object ConsoleLock = new object();

        /// <summary>
        /// Set only by Initialize. When true, LogInfo skips the console but still writes the client
        /// log and the -outputLog file.
        /// </summary>
        private static bool _Silent;

        /// <summary>
        /// Null or empty means no -outputLog file is written.
        /// </summary>
        private static string _OutputLogPath;

        /// <summary>
        /// Sets where the messages go.
        /// </summary>
        /// <param name="silent">True to keep the messages off the console (-silent).</param>
        /// <param name="outputLogPath">The file that receives the messages (-outputLog), or null.</param>
        public static void Initialize(bool silent, string outputLogPath)
        {
            _Silent = silent;
            _OutputLogPath = outputLogPath;
            if (!string.IsNullOrEmpty(outputLogPath))
            {
                // The folder is created here, once, so that File.AppendAllText in LogInfo does not
                // fail on a missing directory. A bare file name has no folder part, so nothing is
                // created and the file goes in the working directory.
                string folder = Path.GetDirectoryName(outputLogPath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
        }

        /// <summary>
        /// Writes a status message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="isRawData">True to write the message as it is; false to prefix the -outputLog line with the time.</param>
        /// <param name="addNewLine">True to end the message with a new line.</param>
        public static void LogInfo(string message, bool isRawData, bool addNewLine)
        {
            // The client log gets every message, whatever -silent or -outputLog say.
            _Logger.Info(message);
            string ending = addNewLine ? Environment.NewLine : string.Empty;

            // One lock covers both the console and the file, so a message is never split by the
            // working indicator or by a message from another thread.
            lock (ConsoleLock)
            {
                if (!_Silent)
                {
                    Console.Write(message + ending);
                }

                if (!string.IsNullOrEmpty(_OutputLogPath))
                {
                    try
                    {
                        // Local time in the form "[yyyy-MM-dd HH:mm:ss] : ". Raw data such as
                        // error texts and package lists is written without it.
                        string prefix = isRawData ? string.Empty : $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] : ";
                        File.AppendAllText(_OutputLogPath, prefix + message + ending);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        // An output log that cannot be written never stops the command. The
                        // failure only reaches the client log, and later messages try the file
                        // again.
                        _Logger.Debug("Unable to write to the output log " + _OutputLogPath, e);
                    }
                }
            }
        }

        /// <summary>
        /// Writes a detail to the client log only.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception it is about, or null.</param>
        public static void LogDebug(string message, Exception exception = null)
        {
            _Logger.Debug(message, exception);
        }
    }
}
