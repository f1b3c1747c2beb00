using System;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// The arguments of a <see cref="SingleInstanceEventHandler"/>: the command line arguments an instance of the
    /// application was started with, and whether that instance is the first one.
    /// </summary>
    public class SingleInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleInstanceEventArgs"/> class.
        /// </summary>
        /// <param name="isInFirstRun">True when the arguments reach the first instance at its own start.</param>
        /// <param name="arguments">The command line arguments.</param>
        public SingleInstanceEventArgs(bool isInFirstRun, string[] arguments)
        {
            IsInFirstRun = isInFirstRun;
            Arguments = arguments ?? new string[0];
        }

        /// <summary>
        /// Gets a value indicating whether the arguments reach the first instance at its own start.
        /// </summary>
        public bool IsInFirstRun { get; }

        /// <summary>
        /// Gets the command line arguments.
        /// </summary>
        public string[] Arguments { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the handler asks the application to end.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
