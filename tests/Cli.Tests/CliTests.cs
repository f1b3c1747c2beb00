/*
 * Runs raltario-cli against a CliRunner whose TCP base port has no service listening, so only
 * commands that finish without the service succeed, and any command that gets as far as the
 * service returns ServiceIsStopped. xUnit builds a new instance of the class for each test, so
 * each test gets its own temporary registry and data folder, and Dispose deletes them. Settings
 * are checked by exporting them through the CLI and reading single values with CliRunner.Value.
 */
using System.IO;
using Torritix.Obviria.FrameworkCore.Cryptography;
using Torritix.Obviria.Protection;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// raltario-cli as it runs: the commands that need no service (/help, /version, /configure,
    /// /generateEncryptedPassword) and the rules of its command line.
    /// </summary>
    public sealed class CliTests : System.IDisposable
    {
        /// <summary>
        /// These are the CLI exit codes the tests expect: a refused command line, an encrypted
        /// password whose key does not match, and no running service.
        /// </summary>
        private const int InvalidArguments = 100;
        private const int EncryptedPasswordMismatch = 151;
        private const int ServiceIsStopped = 160;

        /// <summary>
        /// The parameterless runner uses a fresh temporary root and the unused base port, so no
        /// service from the service tests can answer these runs.
        /// </summary>
        private readonly CliRunner _Cli = new CliRunner();

        public void Dispose() => this._Cli.Dispose();

        [Theory]
        [InlineData("/version", "Command Line Interface Version 1.0.0.0")]
        [InlineData("/help", "/generateEncryptedPassword - Generates an encrypted BIOS password.")]
        public void Version_and_help_print(string command, string expected)
        {
            var result = this._Cli.Run(command);

            Assert.Equal(0, result.ExitCode);
            Assert.Contains(expected, result.Output);
        }

        /// <summary>
        /// The cases cover an unknown option, an option the command does not accept, a bad enum
        /// value, a port above 65535, options that exclude each other, a missing proxy host, and an
        /// encrypted password given without its key.
        /// </summary>
        [Theory]
        [InlineData("The option '-foo' is not valid", "/scan", "-foo")]
        [InlineData("The option -reboot is not supported by the /scan command", "/scan", "-reboot=enable")]
        [InlineData("The value 'sometimes' of -scheduleAction is not valid", "/configure", "-scheduleAction=sometimes")]
        [InlineData("The value '70000' of -proxyPort is not valid", "/configure", "-userConsent=enable", "-proxyPort=70000")]
        [InlineData("-scheduleWeekly and -scheduleAuto cannot be used together", "/configure", "-scheduleWeekly=Mon,23:45", "-scheduleAuto")]
        [InlineData("-exportSettings cannot be used with any other options", "/configure", "-exportSettings=/tmp", "-userConsent=enable")]
        [InlineData("the proxy host is required", "/configure", "-userConsent=enable", "-customProxy=enable")]
        [InlineData("-encryptionKey is required to be specified along with -encryptedPassword", "/applyUpdates", "-encryptedPassword=abc")]
        public void Refused_command_line_returns_the_invalid_argument_code_and_changes_no_setting(string reason, params string[] args)
        {
            // ExportSettings removes the TimeSaved attributes, so two exports of unchanged
            // settings have the same text.
            var before = this._Cli.ExportSettings();

            var result = this._Cli.Run(args);

            Assert.Equal(InvalidArguments, result.ExitCode);
            Assert.Contains(reason, result.Output);
            // If the two exports are identical as text, the refused run stored nothing, not even
            // part of the command line.
            Assert.Equal(before.ToString(), this._Cli.ExportSettings().ToString());
        }

        [Fact]
        public void Scan_without_the_running_service_reports_it_stopped()
        {
            // Without a service the CLI fails with 160 rather than a connection error.
            var result = this._Cli.Run("/scan");

            Assert.Equal(ServiceIsStopped, result.ExitCode);
            Assert.Contains("Service is not running", result.Output);
        }

        [Fact]
        public void Configure_filter_options_change_the_stored_filter()
        {
            // Each filter option switches its own choice on and the other choices in the same
            // group off, as the asserted false values show.
            var result = this._Cli.Run("/configure", "-updateType=bios", "-updateSeverity=critical");

            Assert.Equal(0, result.ExitCode);
            var settings = this._Cli.ExportSettings();
            Assert.Equal("true", CliRunner.Value(settings, "UpdateType", "IsBiosSelected"));
            Assert.Equal("false", CliRunner.Value(settings, "UpdateType", "IsDriverSelected"));
            Assert.Equal("true", CliRunner.Value(settings, "RecommendedLevel", "IsCriticalUpdatesSelected"));
            Assert.Equal("false", CliRunner.Value(settings, "RecommendedLevel", "IsSecurityUpdatesSelected"));
        }

        [Fact]
        public void Configure_biosPassword_stores_the_password_protected_and_an_empty_one_clears_it()
        {
            // The stored value must differ from the clear text and still unprotect back to it, so
            // it is kept protected rather than plainly.
            Assert.Equal(0, this._Cli.Run("/configure", "-biosPassword=Test1234").ExitCode);
            string stored = CliRunner.Value(this._Cli.ExportSettings(), "General", "BiosPassword");
            Assert.NotEqual("Test1234", stored);
            Assert.Equal("Test1234", ProtectionUtil.Unprotect(stored));

            // An empty value clears the setting. Value then returns null or empty, depending on
            // whether the Value element is left.
            Assert.Equal(0, this._Cli.Run("/configure", "-biosPassword=").ExitCode);

            Assert.True(string.IsNullOrEmpty(CliRunner.Value(this._Cli.ExportSettings(), "General", "BiosPassword")));
        }

        [Fact]
        public void Import_restores_the_exported_settings()
        {
            string folder = Path.Combine(this._Cli.RootPath, "saved");
            // The export is taken while every setting is still at its default, so importing it
            // afterwards must undo the later /configure.
            Assert.Equal(0, this._Cli.Run("/configure", "-exportSettings=" + folder).ExitCode);
            Assert.Equal(0, this._Cli.Run("/configure", "-scheduleMonthly=28,00:45", "-userConsent=enable").ExitCode);
            Assert.Equal("28", CliRunner.Value(this._Cli.ExportSettings(), "Schedule", "DayOfMonth"));

            var result = this._Cli.Run("/configure", "-importSettings=" + Path.Combine(folder, "Settings.xml"));

            Assert.Equal(0, result.ExitCode);
            var settings = this._Cli.ExportSettings();
            // A null value means the setting went back to its default; the imported file does not
            // just sit beside the changed settings.
            Assert.Null(CliRunner.Value(settings, "Schedule", "DayOfMonth"));
            Assert.Null(CliRunner.Value(settings, "General", "UserConsent"));
        }

        [Fact]
        public void Generated_password_file_opens_with_its_key_only()
        {
            string folder = Path.Combine(this._Cli.RootPath, "password");
            string log = Path.Combine(this._Cli.RootPath, "out.log");

            // With -silent the CLI writes nothing to the console, and its messages go to the
            // -outputLog file instead.
            var generated = this._Cli.Run("/generateEncryptedPassword", "-encryptionKey=Secret12", "-password=bios pw", "-outputPath=" + folder, "-silent", "-outputLog=" + log);

            Assert.Equal(0, generated.ExitCode);
            Assert.Equal(string.Empty, generated.Output);
            string file = Path.Combine(folder, "EncryptedPasswordFile.txt");
            Assert.Contains("The encrypted password was saved to " + file, File.ReadAllText(log));
            // The file's text decrypts with the key given to the CLI, so the CLI and the library
            // use the same format.
            Assert.Equal("bios pw", PasswordEncryption.Decrypt(File.ReadAllText(file), "Secret12"));

            // A key that differs by one character is refused with 151 before the CLI contacts the
            // service.
            var refused = this._Cli.Run("/applyUpdates", "-encryptedPasswordFile=" + file, "-encryptionKey=Secret13");

            Assert.Equal(EncryptedPasswordMismatch, refused.ExitCode);
            Assert.Contains("does not match the encryption key", refused.Output);

            // With its key the password passes; the command then goes on to the service, which is not running here.
            var accepted = this._Cli.Run("/applyUpdates", "-encryptedPassword=" + File.ReadAllText(file), "-encryptionKey=Secret12");

            Assert.Equal(ServiceIsStopped, accepted.ExitCode);
        }
    }
}
