/*
 * Runs a program as a child process and reports how it ended. Start builds the start settings from
 * the options given at construction, launches the process, reads its standard output and error at
 * the same time while waiting for it to exit, then stores the combined text and the exit code in
 * properties. StartAsync runs the same Start on a thread-pool task. A launch failure is logged and
 * returns Error, and a nonzero exit code returns Failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Execution
{
    /// <summary>
    /// A program run as a child process.
    /// </summary>
    internal sealed class ProcessExecution : IExecutionOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProcessExecution));
        /// <summary>
        /// When the run does not wait for the end of its output, this is how long reading may
        /// continue after the process exits.
        /// </summary>
        private static readonly TimeSpan _OutputGracePeriod = TimeSpan.FromSeconds(2);

        private readonly bool _doHideWindow;
        private readonly bool _redirectOutput;
        private readonly string _runningPath;
        private readonly bool _shouldIncludeAdminParams;
        private readonly bool _shouldWaitForOutputBufferEOF;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessExecution"/> class.
        /// </summary>
        public ProcessExecution(string executableBinaryPath, string arguments, bool doHideWindow, bool redirectOutput, string runningPath,
                                bool shouldIncludeAdminParams, bool shouldWaitForOutputBufferEOF)
        {
            ExecutableBinaryPath = executableBinaryPath;
            Arguments = arguments ?? string.Empty;
            _doHideWindow = doHideWindow;
            _redirectOutput = redirectOutput;
            _runningPath = runningPath;
            _shouldIncludeAdminParams = shouldIncludeAdminParams;
            _shouldWaitForOutputBufferEOF = shouldWaitForOutputBufferEOF;
            // Stays -1 unless a run reaches the process's exit code, so it is still -1 after a
            // failed launch.
            ExitCode = -1;
            StandardExecutionOutput = string.Empty;
        }

        /// <inheritdoc/>
        public string ExecutableBinaryPath { get; }

        /// <inheritdoc/>
        public string Arguments { get; }

        /// <inheritdoc/>
        public int ExitCode { get; private set; }

        /// <inheritdoc/>
        public string StandardExecutionOutput { get; private set; }

        /// <inheritdoc/>
        public Task<ExecutionStatus> StartAsync()
        {
            return Task.Run(() => Start());
        }

        /// <inheritdoc/>
        public ExecutionStatus Start()
        {
            var startInfo = new ProcessStartInfo(ExecutableBinaryPath, Arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = _doHideWindow,
                RedirectStandardOutput = _redirectOutput,
                RedirectStandardError = _redirectOutput,
                WorkingDirectory = _runningPath ?? Path.GetDirectoryName(Path.GetFullPath(ExecutableBinaryPath)),
            };

            // Elevation uses the shell's "runas" verb, which needs UseShellExecute, and shell
            // execution cannot redirect streams; so it applies only without redirection and only
            // on Windows NT.
            if (_shouldIncludeAdminParams && !_redirectOutput && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
            }

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // Both reads start before WaitForExit, so a child that fills one pipe is still
                    // drained and does not block waiting for the parent.
                    Task<string> output = _redirectOutput ? process.StandardOutput.ReadToEndAsync() : Task.FromResult(string.Empty);
                    Task<string> error = _redirectOutput ? process.StandardError.ReadToEndAsync() : Task.FromResult(string.Empty);

                    process.WaitForExit();
                    if (_shouldWaitForOutputBufferEOF)
                    {
                        Task.WaitAll(output, error);
                    }
                    else
                    {
                        // After the grace period, any read still running is left unfinished, and
                        // the check below drops its text.
                        Task.WaitAll(new Task[] { output, error }, _OutputGracePeriod);
                    }

                    // Output and error are joined in that order, not interleaved, for example
                    // "done\n" then "warn\n".
                    StandardExecutionOutput = (output.IsCompleted ? output.Result : string.Empty) + (error.IsCompleted ? error.Result : string.Empty);
                    ExitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Unable to run [{ExecutableBinaryPath} {Arguments}]: {ex.Message}", ex);
                return ExecutionStatus.Error;
            }

            _Logger.Debug($"[{ExecutableBinaryPath} {Arguments}] exited with code {ExitCode}");
            // Only exit code 0 counts as Complete.
            return ExitCode == 0 ? ExecutionStatus.Complete : ExecutionStatus.Failed;
        }
    }
}
