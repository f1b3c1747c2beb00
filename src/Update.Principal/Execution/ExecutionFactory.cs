namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// Creates program runs.
    /// </summary>
    public static class ExecutionFactory
    {
        /// <summary>
        /// Creates a run of a program without a window, with its output collected, in the program's folder.
        /// </summary>
        /// <param name="executableBinaryPath">The program file.</param>
        /// <param name="arguments">The command-line arguments.</param>
        /// <returns>The run (not started).</returns>
        public static IExecutionOperation CreateExecution(string executableBinaryPath, string arguments)
        {
            return CreateExecution(executableBinaryPath, arguments, doHideWindow: true, redirectOutput: true, runningPath: null);
        }

        /// <summary>
        /// Creates a run of a program.
        /// </summary>
        /// <param name="executableBinaryPath">The program file.</param>
        /// <param name="arguments">The command-line arguments.</param>
        /// <param name="doHideWindow">true to run it without a window.</param>
        /// <param name="redirectOutput">true to collect its standard output and error.</param>
        /// <param name="runningPath">The working folder; null for the program's folder.</param>
        /// <returns>The run (not started).</returns>
        public static IExecutionOperation CreateExecution(string executableBinaryPath, string arguments, bool doHideWindow, bool redirectOutput, string runningPath)
        {
            return CreateExecution(executableBinaryPath, arguments, doHideWindow, redirectOutput, runningPath, shouldIncludeAdminParams: false, shouldWaitForOutputBufferEOF: true);
        }

        /// <summary>
        /// Creates a run of a program.
        /// </summary>
        /// <param name="executableBinaryPath">The program file.</param>
        /// <param name="arguments">The command-line arguments.</param>
        /// <param name="doHideWindow">true to run it without a window.</param>
        /// <param name="redirectOutput">true to collect its standard output and error.</param>
        /// <param name="runningPath">The working folder; null for the program's folder.</param>
        /// <param name="shouldIncludeAdminParams">true to ask Windows to run it elevated (only without redirected output, which elevation cannot have).</param>
        /// <param name="shouldWaitForOutputBufferEOF">true to wait until its output ends; false to stop reading when it exits (children it left running may hold the output open).</param>
        /// <returns>The run (not started).</returns>
        public static IExecutionOperation CreateExecution(string executableBinaryPath, string arguments, bool doHideWindow, bool redirectOutput, string runningPath,
                                                          bool shouldIncludeAdminParams, bool shouldWaitForOutputBufferEOF)
        {
            return new ProcessExecution(executableBinaryPath, arguments, doHideWindow, redirectOutput, runningPath, shouldIncludeAdminParams, shouldWaitForOutputBufferEOF);
        }
    }
}
