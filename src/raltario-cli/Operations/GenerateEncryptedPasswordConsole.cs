using System;
using System.IO;
using Torritix.Obviria.FrameworkCore.Cryptography;
using Torritix.RALTARIO.CLI.Arguments;
using Torritix.RALTARIO.CLI.Log;
using O = Torritix.RALTARIO.CLI.Arguments.CommandLine.Options;

namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// /generateEncryptedPassword: encrypts -password with -encryptionKey (<see cref="PasswordEncryption"/>) and writes
    /// the encrypted password to a file in the folder of -outputPath, or to the console without it. /applyUpdates reads
    /// it back with -encryptedPassword or -encryptedPasswordFile and the same key.
    /// </summary>
    public class GenerateEncryptedPasswordConsole : IConsoleProcess
    {
        private readonly string _Password;
        private readonly string _EncryptionKey;
        private readonly string _OutputPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateEncryptedPasswordConsole"/> class.
        /// </summary>
        /// <param name="commandLine">The validated command line.</param>
        public GenerateEncryptedPasswordConsole(CommandLine commandLine)
        {
            _Password = commandLine[O.Password];
            _EncryptionKey = commandLine[O.EncryptionKey];
            _OutputPath = ArgumentValidator.GetFullPath(commandLine, O.OutputPath);
        }

        /// <summary>
        /// Gets a value indicating whether the command is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Encrypts the password and writes it.
        /// </summary>
        public void Run()
        {
            IsRunning = true;
            try
            {
                string encryptedPassword = PasswordEncryption.Encrypt(_Password, _EncryptionKey);
                if (_OutputPath == null)
                {
                    CliLog.LogInfo("Encrypted password: " + encryptedPassword, true, true);
                }
                else
                {
                    Directory.CreateDirectory(_OutputPath);
                    string file = Path.Combine(_OutputPath, Constants.ENCRYPTED_PASSWORD_FILE_NAME);
                    File.WriteAllText(file, encryptedPassword);
                    CliLog.LogInfo("The encrypted password was saved to " + file, false, true);
                }

                Program.ReturnCode = ReturnCodes.Normal;
            }
            catch (Exception e)
            {
                CliLog.LogDebug("Unable to generate the encrypted password.", e);
                CliLog.LogInfo("An error occurred while generating the encrypted password: " + e.Message, true, true);
                Program.ReturnCode = ReturnCodes.EncryptPasswordError;
            }
            finally
            {
                IsRunning = false;
            }
        }
    }
}
