// Stand-in for the Platinum P1 MessageClient SDK's own log: a text file in the store's "Logs" folder, rolled over
// at SDKLogs.FileSizeLimitInBytes, with SDKLogs.RetainedFileCountLimit files kept, lines below SDKLogs.LogLevel
// left out.
using System;
using System.IO;

namespace Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient
{
    internal sealed class SdkLog
    {
        private static readonly string[] LevelNames = { "DEBUG", "INFO", "WARN", "ERROR" };

        private static readonly object _Lock = new object();

        private readonly string _Folder;

        private readonly SDKLogs _Settings;

        public SdkLog(string folder, SDKLogs settings)
        {
            _Folder = folder;
            _Settings = settings ?? new SDKLogs();
        }

        public void Write(int level, string message)
        {
            if (level < _Settings.LogLevel)
            {
                return;
            }

            try
            {
                lock (_Lock)
                {
                    Directory.CreateDirectory(_Folder);
                    string file = Path.Combine(_Folder, "MessageClient.log");
                    if (File.Exists(file) && new FileInfo(file).Length >= _Settings.FileSizeLimitInBytes)
                    {
                        RollOver(file);
                    }

                    File.AppendAllText(file, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {LevelNames[Math.Min(level, 3)]} {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
                // The log never stops the client.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>MessageClient.log becomes MessageClient.1.log, .1 becomes .2, ..., and the oldest kept one goes.</summary>
        private void RollOver(string file)
        {
            int kept = Math.Max(1, _Settings.RetainedFileCountLimit);
            string Numbered(int number) => Path.Combine(_Folder, $"MessageClient.{number}.log");
            File.Delete(Numbered(kept - 1));
            for (int number = kept - 2; number >= 1; number--)
            {
                if (File.Exists(Numbered(number)))
                {
                    File.Move(Numbered(number), Numbered(number + 1));
                }
            }

            if (kept > 1)
            {
                File.Move(file, Numbered(1));
            }
            else
            {
                File.Delete(file);
            }
        }
    }
}
