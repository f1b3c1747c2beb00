// Stand-in for Windows' expand.exe (Microsoft File Expansion Utility) for the CAB forms the update service uses,
// handing the work on to Debian's cabextract:
//   expand -d <source.cab>                              lists the files: "<source.cab>: <file>" lines, then "<n> files total."
//   expand -r -f:<files> <source.cab> <destination>     extracts the files matching <files> (* for all) into <destination>
// Exit code 0 on success, 1 on failure.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Torritix.Stubs.Expand
{
    /// <summary>The expand.exe stand-in.</summary>
    public static class Program
    {
        /// <summary>Runs expand.</summary>
        /// <param name="args">The expand arguments.</param>
        /// <returns>The exit code.</returns>
        public static int Main(string[] args)
        {
            bool display = args.Any(arg => arg.Equals("-d", StringComparison.OrdinalIgnoreCase));
            string filter = args.Where(arg => arg.StartsWith("-f:", StringComparison.OrdinalIgnoreCase)).Select(arg => arg.Substring(3).Trim('"')).FirstOrDefault();
            List<string> paths = args.Where(arg => !arg.StartsWith("-", StringComparison.Ordinal)).Select(arg => arg.Trim('"')).ToList();

            if (paths.Count == 0 || !File.Exists(paths[0]))
            {
                Console.Error.WriteLine("Can't open input file: " + (paths.Count > 0 ? paths[0] : string.Empty));
                return 1;
            }

            string source = paths[0];
            if (display)
            {
                string listing;
                if (Run($"-q -l \"{source}\"", out listing) != 0)
                {
                    return 1;
                }

                // cabextract -l: a header, a dashed line, then "  size | date time | name" rows.
                List<string> files = listing.Split('\n')
                    .Select(line => line.Split('|'))
                    .Where(columns => columns.Length == 3)
                    .Select(columns => columns[2].Trim())
                    .Where(name => name.Length > 0 && name != "Name")
                    .ToList();
                foreach (string file in files)
                {
                    Console.Write($"{source}: {file}\r\n");
                }

                Console.Write($"{files.Count} files total.\r\n");
                return 0;
            }

            if (paths.Count < 2)
            {
                Console.Error.WriteLine("No destination given");
                return 1;
            }

            string destination = paths[1];
            Directory.CreateDirectory(destination);
            string filterArgument = string.IsNullOrEmpty(filter) || filter == "*" ? string.Empty : $"-F \"{filter}\" ";
            string output;
            int exitCode = Run($"-q -d \"{destination}\" {filterArgument}\"{source}\"", out output);
            Console.Write(output);
            return exitCode == 0 ? 0 : 1;
        }

        private static int Run(string arguments, out string output)
        {
            var startInfo = new ProcessStartInfo("cabextract", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (Process process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
