using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torritix.Obviria.Logger;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// The GUI's command line: <c>ObveLia.exe [/Command] [/Option ...]</c>. Each argument is a name with a leading
    /// '/' or '-' (a value after '=' is ignored); the first one is the command (e.g. Automation, OutOfBoxExperience),
    /// and every one is an option (e.g. NewUpdatesToDownload, Shutdown). Names ignore case.
    /// </summary>
    public static class Arguments
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Arguments));

        private static HashSet<string> _Options = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The command of the last parsed command line (its first argument), or empty.
        /// </summary>
        public static string commandLineResult = string.Empty;

        /// <summary>
        /// Parses a command line.
        /// </summary>
        /// <param name="args">The arguments, without the program.</param>
        /// <param name="app">The application the command line is for.</param>
        public static void ParseCommandLine(string[] args, Application app)
        {
            string[] names = (args ?? new string[0]).Select(Name).Where(name => name.Length > 0).ToArray();
            _Options = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
            commandLineResult = names.FirstOrDefault() ?? string.Empty;
            _Logger.Info($"Command line of {app?.GetType().Name}: command '{commandLineResult}', options {string.Join(", ", names)}");
        }

        /// <summary>
        /// True if the last parsed command line has an option.
        /// </summary>
        /// <param name="option">The option name, without '/' or '-'.</param>
        /// <returns>True if the option was given.</returns>
        public static bool CheckOption(string option)
        {
            return _Options.Contains(option);
        }

        private static string Name(string argument)
        {
            string name = (argument ?? string.Empty).Trim().TrimStart('/', '-');
            int equals = name.IndexOf('=');
            return equals < 0 ? name : name.Substring(0, equals);
        }
    }
}
