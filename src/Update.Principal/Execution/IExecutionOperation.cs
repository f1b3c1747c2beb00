using System.Threading.Tasks;

namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// A program run: its command line, how it ended and what it wrote.
    /// </summary>
    public interface IExecutionOperation
    {
        /// <summary>Gets the program file.</summary>
        string ExecutableBinaryPath { get; }

        /// <summary>Gets the command-line arguments.</summary>
        string Arguments { get; }

        /// <summary>Gets the exit code once the program has ended.</summary>
        int ExitCode { get; }

        /// <summary>Gets what the program wrote to its standard output and error (when redirected).</summary>
        string StandardExecutionOutput { get; }

        /// <summary>
        /// Runs the program and waits for it to end.
        /// </summary>
        /// <returns>How it ended.</returns>
        ExecutionStatus Start();

        /// <summary>
        /// Runs the program on a worker thread.
        /// </summary>
        /// <returns>A task that completes with how it ended.</returns>
        Task<ExecutionStatus> StartAsync();
    }
}
