/*
 * Builds the command-line help text and wraps it to fit the console. Usage collects every help
 * line (version, syntax, commands, options and reserved-folder notes) into a list, using empty
 * strings for blank lines, and hands the list to FormatHelpInfo. FormatHelpInfo wraps each
 * non-empty line to the console buffer width minus 15 by calling ReWrapText, and re-indents the
 * continuation lines of indented entries. ReWrapText collapses whitespace and breaks each line at
 * the last space inside the size limit, or cuts a word that is longer than the limit. The only
 * shared state is the two note constants, which are appended to several option descriptions.
 */
namespace Torritix.RALTARIO.CLI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Defines the <see cref="UsageInformation" />
    /// </summary>
    public class UsageInformation
    {
        /// <summary>
        /// Defines the PROXY_NOTE
        /// </summary>
        private const string PROXY_NOTE = "NOTE: Changing this option will cause validation of all custom proxy settings.";

        /// <summary>
        /// Defines the SOLE_OPTION_NOTE
        /// </summary>
        private const string SOLE_OPTION_NOTE = "NOTE: This option cannot be used with any other options except -outputLog and -silent.";

        /// <summary>
        /// The Usage
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public static string Usage()
        {
            // Each entry is one logical help line, and it may be much longer than the console.
            // Empty-string entries are printed as blank lines by FormatHelpInfo and never reach
            // ReWrapText.
            var list = new List<string>();
            list.Add(string.Empty);
            list.Add(Program.GetVersion());
            list.Add("Usage:");
            list.Add(string.Empty);
            // The syntax line takes the program name from the running AppDomain's friendly name,
            // so it follows whatever name the process runs under. The "Ex:" lines below hard-code
            // raltario-cli instead.
            list.Add(AppDomain.CurrentDomain.FriendlyName + " /<command> [-<option1>=<value1>] [-<option2>=<value2>]...");
            list.Add(string.Empty);

            list.Add("Commands: ");
            // The four leading spaces matter. ReWrapText collapses them and trims them away, so
            // FormatHelpInfo puts four spaces back on the first wrapped segment and eight on each
            // continuation segment of any line that starts this way.
            list.Add("    /help - Displays usage information.");
            list.Add("    /? - Displays usage information.");
            list.Add(string.Empty);

            list.Add("    /scan - Performs a system scan to determine the updates for the current system configuration.");
            // Supported-option lists are kept as single long entries. They depend on
            // FormatHelpInfo to split them into indented continuation lines when they exceed the
            // wrap width.
            list.Add("    This command supports the following options: -catalogLocation, -defaultSourceLocation, -updateSeverity, -updateType, -updateDeviceCategory, -report, -silent, -outputLog");
            list.Add(string.Empty);

            list.Add("    /applyUpdates - Applies all updates for the current system configuration.");
            list.Add("    This command supports the following options: -catalogLocation, -defaultSourceLocation, -updateSeverity, -updateType, -updateDeviceCategory, -reboot, -silent, -outputLog, -autoSuspendBitLocker, -encryptionKey, -encryptedPassword, -encryptedPasswordFile");
            list.Add(string.Empty);

            list.Add("    /driverInstall - Installs all base drivers for the current system configuration on a freshly installed operating system.");
            list.Add("    This command supports the following options: -driverLibraryLocation, -reboot, -silent, -outputLog");
            list.Add(string.Empty);

            list.Add("    /configure - Allows configuration of Torritix Command | Update based on settings provided in the supported options.");
            list.Add("    This command supports the following options: -importSettings, -exportSettings, -lockSettings, -biosPassword, -advancedDriverRestore, -driverLibraryLocation, -catalogLocation, -defaultSourceLocation, -downloadLocation, -updateSeverity, -updateType, -updateDeviceCategory, -userConsent, -customProxy, -proxyAuthentication, -proxyHost, -proxyPort, -proxyUsername, -proxyPassword, -silent, -outputLog, -scheduleAction, -scheduleWeekly, -scheduleMonthly, -scheduleManual, -scheduleAuto, -scheduledReboot, -restoreDefaults, -autoSuspendBitLocker");
            list.Add(string.Empty);

            list.Add("    /generateEncryptedPassword - Generates an encrypted BIOS password.");
            list.Add("    This command supports the following options: -encryptionKey, -password, -outputPath");
            list.Add(string.Empty);

            list.Add("    /version - Displays the version.");
            list.Add(string.Empty);

            // Two empty entries in a row give two blank lines, which adds extra space between the
            // command section and the option section.
            list.Add(string.Empty);
            list.Add("The following options are available to use with the commands:");
            list.Add(string.Empty);

            list.Add("    -help - Displays usage information.");
            list.Add("    -? - Displays usage information.");
            list.Add(string.Empty);

            list.Add("    -catalogLocation - Allows the user to set the repository/catalog file location. If used with /applyUpdates, only one path may be specified.");
            list.Add("    Expected value(s): <file path(s)>");
            // The doubled backslashes are C# escapes, so the printed example shows single
            // backslashes in the paths.
            list.Add("    Ex: > raltario-cli /configure -catalogLocation=C:\\catalog.xml;C:\\catalog2.xml");
            list.Add("    Ex: > raltario-cli /applyUpdates -catalogLocation=C:\\catalog.xml");
            list.Add(string.Empty);

            // The three string pieces are joined with + before Add, so they form one entry and are
            // wrapped as one paragraph rather than printed as three lines.
            list.Add("    -driverLibraryLocation - Allows the user to set the system driver catalog location. " +
                     "If this option is not specified, the driver library shall be downloaded from Torritix.com. " +
                     "NOTE: Requires functional networking components.");
            list.Add("    Expected value(s): <file path>");
            list.Add("    Ex: > raltario-cli /configure -driverLibraryLocation=C:\\Temp\\DriverLibrary.cab");
            list.Add(string.Empty);

            list.Add("    -advancedDriverRestore - Allows the user to enable or disable the Advanced Driver Restore feature in the UI.");
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -advancedDriverRestore=disable");
            list.Add(string.Empty);

            list.Add("    -updateSeverity - Allows the user to filter updates based on severity.");
            list.Add("    Expected value(s): (security,critical,recommended,optional)");
            list.Add("    Ex: > raltario-cli /configure -updateSeverity=recommended,optional");
            list.Add(string.Empty);

            list.Add("    -updateType - Allows the user to filter updates based on update type.");
            list.Add("    Expected value(s): (bios,firmware,driver,application,utility,others)");
            list.Add("    Ex: > raltario-cli /configure -updateType=bios");
            list.Add(string.Empty);

            list.Add("    -updateDeviceCategory - Allows the user to filter updates based on device type.");
            list.Add("    Expected value(s): (audio,video,network,storage,input,chipset,others)");
            list.Add("    Ex: > raltario-cli /configure -updateDeviceCategory=network,storage");
            list.Add(string.Empty);

            // SOLE_OPTION_NOTE is appended here and to the -lockSettings and -exportSettings
            // descriptions, so changing the constant changes all three entries at once.
            list.Add("    -importSettings - Allows the user to import application settings file. " + SOLE_OPTION_NOTE);
            list.Add("    Expected value(s): <file path>");
            list.Add("    Ex: > raltario-cli /configure -importSettings=C:\\Temp\\Settings.xml");
            list.Add(string.Empty);

            list.Add("    -lockSettings - Allows the user to lock all the settings in the UI. " + SOLE_OPTION_NOTE);
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -lockSettings=enable");
            list.Add(string.Empty);

            list.Add("    -exportSettings - Allows the user to export application settings to the specified folder path. " + SOLE_OPTION_NOTE);
            list.Add("    Expected value(s): <folder path>");
            list.Add("    Ex: > raltario-cli /configure -exportSettings=C:\\Temp\\");
            list.Add(string.Empty);

            list.Add("    -reboot - Reboot the system automatically (if required).");
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex:> raltario-cli /applyUpdates -reboot=enable");
            list.Add(string.Empty);

            list.Add("    -userConsent - Allows the user to opt-in or opt-out to send information to Torritix regarding the update experience.");
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -userConsent=disable");
            list.Add(string.Empty);

            list.Add("    -report - Allows the user to create an XML report of the applicable updates.");
            list.Add("    Expected value(s): <folder path>");
            list.Add("    Ex: > raltario-cli /scan -report=C:\\Temp\\");
            list.Add(string.Empty);

            // The escaped \"\" prints as two literal quote characters, which is how the help shows
            // an empty value.
            list.Add("    -biosPassword - Allows the user to provide the unencrypted BIOS password. The password will be cleared if a password is not provided or \"\" is supplied. NOTE: The value needs to be enclosed in double quotes.");
            list.Add("    Expected value(s): <password|\"\">");
            list.Add("    Ex: > raltario-cli /configure -biosPassword=\"Test1234\"");
            list.Add(string.Empty);

            list.Add("    -downloadLocation - Allows the user to specify the location to override the default application download path.");
            list.Add("    Expected value(s): <folder path>");
            list.Add("    Ex: > raltario-cli /configure -downloadLocation=C:\\Temp\\AppDownload");
            list.Add(string.Empty);

            list.Add("    -silent - Allows the user to hide status and progress information on the console.");
            list.Add("    Expected value(s): None");
            list.Add("    Ex: > raltario-cli /scan -silent");
            list.Add(string.Empty);

            list.Add("    -outputLog - Allows the user to log the status and progress information of a command execution in a given log path.");
            list.Add("    Expected value(s): <file path> with .log extension");
            list.Add("    Ex: > raltario-cli /scan -outputLog=C:\\Temp\\scanOutput.log");
            list.Add(string.Empty);

            list.Add("    -customProxy - Allows the user to enable or disable the use of custom proxy. NOTE: Setting this option to enable will cause validation of all custom proxy settings.");
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -customProxy=enable");
            list.Add(string.Empty);

            // PROXY_NOTE is appended to the -proxyHost, -proxyPort, -proxyAuthentication,
            // -proxyUsername and -proxyPassword descriptions. -customProxy writes its own similar
            // note inline instead.
            list.Add("    -proxyHost - Allows the user to specify the proxy host. Giving an empty string as the value to this option clears proxy host. " + PROXY_NOTE);
            list.Add("    Expected value(s): <FQDN|IP address|\"\">");
            list.Add("    Ex: > raltario-cli /configure -proxyHost=proxy.com");
            list.Add("    Ex: > raltario-cli /configure -proxyHost=\"\"");
            list.Add(string.Empty);

            list.Add("    -proxyPort - Allows the user to specify the proxy port. Giving an empty string as the value to this option clears proxy port. " + PROXY_NOTE);
            list.Add("    Expected value(s): <port|\"\">");
            list.Add("    Ex: > raltario-cli /configure -proxyPort=8080");
            list.Add("    Ex: > raltario-cli /configure -proxyPort=\"\"");
            list.Add(string.Empty);

            list.Add("    -proxyAuthentication - Allows the user to enable or disable the use of proxy authentication. " + PROXY_NOTE);
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -proxyAuthentication=enable");
            list.Add(string.Empty);

            list.Add("    -proxyUsername - Allows the user to specify the proxy username. Giving an empty string as the value to this option clears proxy username. " + PROXY_NOTE);
            list.Add("    Expected value(s): <username|\"\">");
            list.Add("    Ex: > raltario-cli /configure -proxyUsername=\"john doe\"");
            list.Add("    Ex: > raltario-cli /configure -proxyUsername=\"\"");
            list.Add(string.Empty);

            list.Add("    -proxyPassword - Allows the user to specify the proxy password. Giving an empty string as the value to this option clears proxy password. " + PROXY_NOTE + " The value needs to be enclosed in double quotes");
            list.Add("    Expected value(s): <password|\"\">");
            list.Add("    Ex: > raltario-cli /configure -proxyPassword=\"my password\"");
            list.Add("    Ex: > raltario-cli /configure -proxyPassword=\"\"");
            list.Add(string.Empty);

            list.Add("    -scheduleAction - Allows the user to specify the action to perform when updates are found.");
            list.Add("    Expected value(s): <NotifyAvailableUpdates | DownloadAndNotify | DownloadInstallAndNotify>");
            list.Add("    Ex: > raltario-cli /configure -scheduleAction=NotifyAvailableUpdates");
            list.Add(string.Empty);

            list.Add("    -scheduleWeekly - Allows the user to specify the day of the week and time on which to schedule an update. NOTE: This option cannot be used with -scheduleManual, -scheduleAuto, -scheduleMonthly.");
            list.Add("    Expected value(s): Day [< Sun | Mon | Tue | Wed | Thu | Fri | Sat >],Time[00:00(24 hr format, 15 mins increment)]");
            list.Add("    Ex: > raltario-cli /configure -scheduleWeekly=Mon,23:45");
            list.Add(string.Empty);

            list.Add("    -scheduleMonthly - Allows the user to specify the day of the month and time on which to schedule an update. If the scheduled day is greater than the last day of the month, the update will be performed on the last day of that month. NOTE: This option cannot be used with -scheduleManual, -scheduleAuto, -scheduleWeekly");
            list.Add("    Expected value(s): Date of month [1 - 31],Time[00:00(24 hr format, 15 mins increment)]");
            list.Add("    Ex: > raltario-cli /configure -scheduleMonthly=28,00:45");
            list.Add(string.Empty);

            list.Add("    -scheduleManual - Allows the user to disable the automatic schedule and enable only manual updates. NOTE: This option cannot be used with -scheduleAuto, -scheduleWeekly, -scheduleMonthly");
            list.Add("    Expected value(s): None");
            list.Add("    Ex: > raltario-cli /configure -scheduleManual");
            list.Add(string.Empty);

            list.Add("    -scheduleAuto - Allows the user to enable the default automatic update schedule. NOTE: Automatic updates execute every 3 days. Also, this option cannot be used with -scheduleManual, -scheduleWeekly, -scheduleMonthly");
            list.Add("    Expected value(s): None");
            list.Add("    Ex: > raltario-cli /configure -scheduleAuto");
            list.Add(string.Empty);

            list.Add("    -scheduledReboot - Allows the user to schedule a reboot time, in minutes, after updates are applied.");
            list.Add("    Expected value(s): <5|15|30|60>");
            list.Add("    Ex: > raltario-cli /configure -scheduledReboot=5");
            list.Add(string.Empty);

            list.Add("    -encryptedPassword - Allows the user to pass the encrypted password in-line along with the encryption key that was used to generate it. NOTE: -encryptionKey is required to be specified along with this option. Also, this value needs to be enclosed in double quotes.");
            list.Add("    Expected value(s): <encrypted password>");
            list.Add("    Ex: > raltario-cli /applyUpdates -encryptedPassword=\"myEncryptedPassword\" -encryptionKey=\"myEncryptionKey\"");
            list.Add(string.Empty);

            list.Add("    -encryptionKey - Allows the user to specify the encryption key used to encrypt the password. NOTE: The key provided must be at least six nonwhitespace characters and include an uppercase letter, a lowercase letter, and a digit. Also, this value needs to be enclosed in double quotes.");
            list.Add("    Expected value(s): <encryption key>");
            list.Add("    Ex: > raltario-cli /applyUpdates -encryptedPassword=\"myEncryptedPassword\" -encryptionKey=\"myEncryptionKey\"");
            list.Add("    Ex: > raltario-cli /generateEncryptedPassword -encryptionKey=\"myEncryptionKey\" -password=\"myPassword\" -outputPath=C:\\Temp");
            list.Add(string.Empty);

            list.Add("    -encryptedPasswordFile - Allows the user to pass the encrypted password via file. NOTE: -encryptionKey is required to be specified along with this option.");
            list.Add("    Expected value(s): <file path>");
            list.Add("    Ex: > raltario-cli /applyUpdates -encryptedPasswordFile=C:\\Temp\\EncryptedPasswordFile.txt -encryptionKey=\"myEncryptionKey\"");
            list.Add(string.Empty);

            list.Add("    -password - Allows the user to specify the password to be encrypted. NOTE: -encryptionKey is required to be specified along with this option. Also, this value needs to be enclosed in double quotes.");
            list.Add("    Expected value(s): <password>");
            list.Add("    Ex: > raltario-cli /generateEncryptedPassword -encryptionKey=\"myEncryptionKey\" -password=\"myPassword\"");
            list.Add(string.Empty);

            list.Add("    -outputPath - Allows the user to specify the folder path to which encrypted password file is saved.");
            list.Add("    Expected value(s): <folder path>");
            list.Add("    Ex: > raltario-cli /generateEncryptedPassword -encryptionKey=\"myEncryptionKey\" -password=\"myPassword\" -outputPath=C:\\Temp");
            list.Add(string.Empty);

            list.Add("    -restoreDefaults - Allows the user to restore default settings.");
            list.Add("    Expected value(s): None");
            list.Add("    Ex: > raltario-cli /configure -restoreDefaults");
            list.Add(string.Empty);

            list.Add("    -autoSuspendBitLocker - Allows the user to enable or disable the automatic suspension of BitLocker, when applying BIOS updates.");
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -autoSuspendBitLocker=enable");
            list.Add(string.Empty);

            list.Add("    -defaultSourceLocation - Enable or Disable the default source location (torritix.com).");
            list.Add("    Expected value(s): <enable|disable>");
            list.Add("    Ex: > raltario-cli /configure -defaultSourceLocation=enable");
            list.Add(string.Empty);

            // This entry has no leading spaces, so if it wraps, FormatHelpInfo prints its segments
            // with no indent, unlike the indented entries around it.
            list.Add("Note: The folders listed below are reserved for system use and are restricted for user level access:");
            list.Add("    C:\\Windows");
            list.Add("    C:\\Program Files");
            list.Add("    C:\\Program Files (x86)");
            list.Add("    C:\\Users\\Public");
            list.Add(string.Empty);

            list.Add("    The sub-folders, \"Microsoft\" and \"Windows\", under the following System folders are restricted for user level access:");
            list.Add("    C:\\Users\\<UserName>\\AppData\\Roaming");
            list.Add("    C:\\Users\\<UserName>\\AppData\\Local");
            list.Add("    C:\\Users\\<UserName>");
            list.Add(string.Empty);

            list.Add("    Application logs (files with extension \".log\") can be stored under C:\\ProgramData\\Torritix.");
            list.Add(string.Empty);

            // FormatHelpInfo returns the builder, and converting it here gives the complete help
            // text with a line break after every entry.
            return FormatHelpInfo(list).ToString();
        }

        /// <summary>
        /// The FormatHelpInfo
        /// </summary>
        /// <param name="list">The list<see cref="List{string}"/></param>
        /// <returns>The <see cref="StringBuilder"/></returns>
        private static StringBuilder FormatHelpInfo(List<string> list)
        {
            // One builder collects the output for the whole list. Each entry ends with AppendLine,
            // so a list of N entries produces N line terminators.
            var formattedString = new StringBuilder();
            foreach (var line in list)
            {
                // Empty entries become bare line breaks. A line of only spaces is not caught here:
                // ReWrapText turns it into one empty segment, and the original line is then
                // printed unchanged.
                if (string.IsNullOrEmpty(line))
                {
                    formattedString.AppendLine();
                    continue;
                }

                // 128 is the fallback width. The console width is read again for every line, so
                // the wrapping follows the buffer width at the moment each line is formatted.
                var width = 128;
                try
                {
                    // Buffer widths of 15 or less are ignored, so the wrap size passed on is
                    // always at least 1. If reading the width throws, the empty catch keeps the
                    // 128 fallback. For example, a 120-column buffer gives a wrap size of 105, and
                    // the fallback gives 113.
                    width = Console.BufferWidth > 15 ? Console.BufferWidth : width;
                }
                catch { }
                // The 15-column margin leaves room for the four- or eight-space indent added
                // below, so an indented segment still fits within the console width.
                var wrappedString = ReWrapText(line, width - 15);

                // When the line fits in one segment, the original line is printed instead of the
                // segment, so its leading spaces and inner spacing are kept exactly as written.
                if (wrappedString.Count > 1)
                {
                    if (line.StartsWith("    "))
                    {
                        // The first segment lost its indent when ReWrapText trimmed it, so four
                        // spaces restore it. Continuation segments get eight spaces, which sets
                        // them in under the entry text.
                        formattedString.AppendLine("    " + wrappedString[0]);
                        for (var i = 1; i < wrappedString.Count; i++)
                        {
                            formattedString.AppendLine("        " + wrappedString[i]);
                        }
                    }
                    else
                    {
                        // Lines without a leading indent are printed segment by segment with no
                        // added spaces.
                        wrappedString.ForEach(onewrapped => formattedString.AppendLine(onewrapped));
                    }
                }
                else
                {
                    formattedString.AppendLine(line);
                }
            }

            return formattedString;
        }

        /// <summary>
        /// The ReWrapText
        /// </summary>
        /// <param name="textblock">The textblock<see cref="string"/></param>
        /// <param name="size">The size<see cref="int"/></param>
        /// <returns>The <see cref="List{string}"/></returns>
        public static List<string> ReWrapText(string textblock, int size)
        {
            // Segments are returned in order, each trimmed. An empty textblock gives an empty
            // list, because the loop and the tail check both fail.
            var lines = new List<string>();
            // Every run of whitespace, including tabs and line breaks, becomes one space. This
            // keeps the index arithmetic below in visible characters. A leading four-space indent
            // becomes one leading space, which the trims remove later.
            var one_line = Regex.Replace(textblock, @"\s+", " ");
            var start = 0;
            // The loop runs while the text from start on is longer than size. The last piece, size
            // characters or fewer, is handled after the loop. Size must be positive for start to
            // advance, and FormatHelpInfo always passes at least 1.
            while ((one_line.Length > start + size))
            {
                var sub = string.Empty;
                // This reads the character just past the current window. If it is a space, the
                // window ends exactly on a word boundary and all size characters are taken. The
                // space then begins the next segment and is trimmed there.
                var ch = one_line[start + size];
                if (ch == ' ')
                {
                    sub = one_line.Substring(start, size);
                    start += size;
                }
                else
                {
                    // Otherwise the code scans back from the last character in the window toward
                    // the start, looking for a space to break at.
                    var pos = size - 1;
                    ch = one_line[pos + start];
                    // The scan stops on a space or at offset 0. Offset 0 itself is never tested as
                    // a break point, so a window whose only space is its first character counts as
                    // having no usable space.
                    while (ch != ' ' && (pos > 0))
                    {
                        ch = one_line[(pos = pos - 1) + start];
                    }
                    // When no space was found, the window is cut at exactly size characters, which
                    // splits a word longer than the limit across segments.
                    if (pos == 0)
                    {
                        sub = one_line.Substring(start, size);
                        start += size;
                    }
                    else
                    {
                        // This takes the text before the space, and the space carries into the
                        // next segment. For example, "aaa bbb ccc" with size 5 first breaks at
                        // offset 3 to give "aaa", then " bbb" is trimmed to "bbb", and the tail "
                        // ccc" becomes "ccc".
                        sub = one_line.Substring(start, pos);
                        start += pos;
                    }
                }
                // Trimming removes the space carried over from the previous break, and the leading
                // space left from a collapsed indent.
                lines.Add(sub.Trim());
            }
            // Anything left after the loop is size characters or fewer and becomes the final
            // segment. A whitespace-only input collapses to " " and ends up here as one empty
            // segment.
            if (start < one_line.Length)
            {
                lines.Add(one_line.Substring(start).Trim());
            }
            return lines;
        }
    }
}
