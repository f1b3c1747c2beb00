namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// The outcome of running a program.
    /// </summary>
    public enum ExecutionStatus
    {
        /// <summary>The program has not been started.</summary>
        NotStarted,

        /// <summary>The program ran and exited with code 0.</summary>
        Complete,

        /// <summary>The program ran and exited with another code.</summary>
        Failed,

        /// <summary>The program could not be started.</summary>
        Error,
    }
}
