namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// A command of raltario-cli: <see cref="Run"/> returns when the command has finished and has set
    /// <see cref="Program.ReturnCode"/>.
    /// </summary>
    public interface IConsoleProcess
    {
        /// <summary>
        /// Gets a value indicating whether the command is still running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Runs the command until it has finished.
        /// </summary>
        void Run();
    }
}
