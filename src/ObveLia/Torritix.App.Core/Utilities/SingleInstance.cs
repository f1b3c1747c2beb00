using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using Torritix.Obviria.Logger;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// Keeps one GUI instance per user session. The first instance owns a session mutex and listens on a named pipe;
    /// a later instance hands its command line to the first one over the pipe and stops. The first instance raises
    /// <see cref="ValidateArguments"/> and, unless cancelled, <see cref="ProcessArguments"/> for each command line it
    /// receives (on the listener's thread).
    /// </summary>
    public sealed class SingleInstance : IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SingleInstance));

        /// <summary>
        /// The process name of the command line client.
        /// </summary>
        private const string CLI_PROCESS_NAME = "raltario-cli";

        private const string INSTANCE_NAME = "Torritix.RALTARIO.ObveLia.SingleInstance";

        private const string REPLY_OK = "OK";
        private const string REPLY_MISMATCH = "MISMATCH";

        /// <summary>
        /// How long a later instance tries to reach the first one.
        /// </summary>
        private const int CONNECT_TIMEOUT_MS = 5000;

        private readonly Mutex _Mutex;
        private readonly string _PipeName;
        private readonly string _Version;
        private CancellationTokenSource _ListenerCancellation;
        private bool _OwnsMutex;

        /// <summary>
        /// Creates the instance arbitration: this instance is the first one if it could take the session mutex.
        /// </summary>
        public SingleInstance()
        {
            int sessionId = Process.GetCurrentProcess().SessionId;
            _PipeName = INSTANCE_NAME + "." + sessionId;
            _Version = typeof(SingleInstance).Assembly.GetName().Version.ToString();

            bool createdNew;
            _Mutex = new Mutex(true, @"Local\" + INSTANCE_NAME, out createdNew);
            _OwnsMutex = createdNew;
            IsFirstInstance = createdNew;
        }

        /// <summary>
        /// Raised to validate a command line (the instance's own, or one a later instance handed over).
        /// </summary>
        public event SingleInstanceEventHandler ValidateArguments;

        /// <summary>
        /// Raised to process a valid command line that a later instance handed over.
        /// </summary>
        public event SingleInstanceEventHandler ProcessArguments;

        /// <summary>
        /// True if this is the first instance of the session.
        /// </summary>
        public bool IsFirstInstance { get; private set; }

        /// <summary>
        /// True if the command line client runs in a process of its own.
        /// </summary>
        /// <returns>True if raltario-cli runs.</returns>
        public static bool CliIsRunningAsAnotherProcess()
        {
            Process[] processes = Process.GetProcessesByName(CLI_PROCESS_NAME);
            foreach (Process process in processes)
            {
                process.Dispose();
            }
            return processes.Length > 0;
        }

        /// <summary>
        /// Raises <see cref="ValidateArguments"/>.
        /// </summary>
        /// <param name="e">The command line and the validation result.</param>
        public void OnValidateArguments(SingleInstanceEventArgs e)
        {
            ValidateArguments?.Invoke(this, e);
        }

        /// <summary>
        /// Starts the instance: the first instance starts listening for the command lines of later instances; a later
        /// instance becomes the first one if that has ended, otherwise it hands its command line over.
        /// </summary>
        /// <param name="args">The command line of this instance.</param>
        /// <returns>
        /// <see cref="StartupResult.ContinueStartup"/> for the first instance; <see cref="StartupResult.BecameFirstInstance"/>
        /// if the first instance had ended; <see cref="StartupResult.FirstInstanceActivated"/> if the first instance took the
        /// command line; <see cref="StartupResult.FirstInstanceMismatch"/> if the first instance is another version;
        /// <see cref="StartupResult.FailedActivateFirstInstance"/> if it could not be reached.
        /// </returns>
        public StartupResult Startup(string[] args)
        {
            if (!IsFirstInstance)
            {
                if (TryTakeMutex())
                {
                    IsFirstInstance = true;
                    StartListener();
                    return StartupResult.BecameFirstInstance;
                }

                return HandOver(args ?? new string[0]);
            }

            StartListener();
            return StartupResult.ContinueStartup;
        }

        /// <summary>
        /// Stops listening and releases the session mutex.
        /// </summary>
        public void Dispose()
        {
            _ListenerCancellation?.Cancel();
            if (_OwnsMutex)
            {
                _Mutex.ReleaseMutex();
                _OwnsMutex = false;
            }
            _Mutex.Dispose();
        }

        private bool TryTakeMutex()
        {
            try
            {
                _OwnsMutex = _Mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                // The first instance ended without releasing it: the mutex is ours now.
                _OwnsMutex = true;
            }
            return _OwnsMutex;
        }

        private StartupResult HandOver(string[] args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _PipeName, PipeDirection.InOut))
                {
                    pipe.Connect(CONNECT_TIMEOUT_MS);
                    var writer = new BinaryWriter(pipe);
                    var reader = new BinaryReader(pipe);
                    writer.Write(_Version);
                    writer.Write(args.Length);
                    foreach (string arg in args)
                    {
                        writer.Write(arg ?? string.Empty);
                    }
                    writer.Flush();

                    string reply = reader.ReadString();
                    _Logger.Debug("The first instance replied " + reply);
                    return reply == REPLY_MISMATCH ? StartupResult.FirstInstanceMismatch : StartupResult.FirstInstanceActivated;
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException || e is UnauthorizedAccessException)
            {
                _Logger.Error("Unable to hand the command line to the first instance", e);
                return StartupResult.FailedActivateFirstInstance;
            }
        }

        private void StartListener()
        {
            if (_ListenerCancellation != null)
            {
                return;
            }

            _ListenerCancellation = new CancellationTokenSource();
            CancellationToken token = _ListenerCancellation.Token;
            var listener = new Thread(() => Listen(token)) { IsBackground = true, Name = "SingleInstance listener" };
            listener.Start();
        }

        private void Listen(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(_PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        pipe.WaitForConnectionAsync(token).Wait(token);
                        var reader = new BinaryReader(pipe);
                        var writer = new BinaryWriter(pipe);

                        string version = reader.ReadString();
                        var args = new string[reader.ReadInt32()];
                        for (int i = 0; i < args.Length; i++)
                        {
                            args[i] = reader.ReadString();
                        }

                        if (version != _Version)
                        {
                            _Logger.Warn($"An instance of version {version} tried to start beside version {_Version}");
                            writer.Write(REPLY_MISMATCH);
                            writer.Flush();
                            continue;
                        }

                        writer.Write(REPLY_OK);
                        writer.Flush();
                        ProcessHandedOver(args);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    _Logger.Error("The single instance listener failed on a command line", e);
                }
            }
        }

        private void ProcessHandedOver(string[] args)
        {
            _Logger.Debug("Command line handed over: " + string.Join(" ", args));
            var e = new SingleInstanceEventArgs(false, args);
            OnValidateArguments(e);
            if (!e.Cancel)
            {
                ProcessArguments?.Invoke(this, e);
            }
        }
    }
}
