using System;

namespace Torritix.RALTARIO.CLI.Arguments
{
    /// <summary>
    /// A command line that breaks a rule of the usage text; the message says which.
    /// </summary>
    public sealed class InvalidArgumentsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArgumentsException"/> class.
        /// </summary>
        /// <param name="message">Why the command line is refused.</param>
        public InvalidArgumentsException(string message)
            : base(message)
        {
        }
    }
}
