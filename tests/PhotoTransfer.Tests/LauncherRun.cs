/*
 * Runs the built launcher as a child process on a device folder, feeds it a command script on
 * standard input and returns its standard output. Screens then cuts that output into one screen
 * per command. DeviceWith makes a temporary copy of the device folder with text replaced in its
 * Configuration.xml, or in the app's Robot.xml placed beside it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoTransfer.Tests
{
    /// <summary>Starts the app as the README does: the launcher, fed with commands, on the stand-in phone.</summary>
    internal static class LauncherRun
    {
        public static readonly string RepoRoot = FindRepoRoot();

        public static string DeviceFolder { get { return Path.Combine(RepoRoot, "stubs", "device"); } }

        /// <summary>What the launcher printed for these commands (one a line), on the given phone.</summary>
        public static string Run(string commands, string deviceFolder = null)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(Launcher.Program).Assembly.Location);
            start.ArgumentList.Add(deviceFolder ?? DeviceFolder);
            start.Environment["http_proxy"] = "http://127.0.0.1:8090";
            start.Environment["no_proxy"] = "127.0.0.1,127.0.0.2,localhost";
            using (var process = Process.Start(start))
            {
                // Both outputs start being read before any input is written, so a full pipe buffer
                // cannot stall the child.
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                // Carriage returns are stripped so each command ends with a bare newline. Closing
                // standard input then tells the launcher the script is over.
                process.StandardInput.Write(commands.Replace("\r", ""));
                process.StandardInput.Close();
                // A run gets three minutes before the test fails.
                Assert.True(process.WaitForExit(180000), "the launcher did not end");
                errors.Wait();
                return output.Result;
            }
        }

        /// <summary>The screens printed, one after the start and one after each command.</summary>
        public static string[] Screens(string output)
        {
            // The added leading newline means the first piece loses only that newline. Every later
            // piece starts with the command echoed after "> ", and that line is dropped. For "A\n>
            // back\nB" the screens are "A" and "B".
            return ("\n" + output).Split("\n> ").Select(s => s.Substring(s.IndexOf('\n') + 1)).ToArray();
        }

        /// <summary>A copy of the stand-in phone whose configuration file and robot file (the app's, laid beside it) have these replacements.</summary>
        public static string DeviceWith(params (string from, string to)[] replacements)
        {
            // Each call makes a new folder named with a GUID, and nothing here removes it.
            string folder = Path.Combine(Path.GetTempPath(), "phototransfer-device-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(DeviceFolder, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(folder, Path.GetRelativePath(DeviceFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string melveRel = Path.Combine(folder, "sdcard", "MelveRel");
            File.Copy(Path.Combine(RepoRoot, "src", "Assets", "Robot.xml"), Path.Combine(melveRel, "Robot.xml"));
            var files = new[] { "Configuration.xml", "Robot.xml" }.Select(name => Path.Combine(melveRel, name)).ToList();
            foreach (var (from, to) in replacements)
            {
                // Configuration.xml is searched first. The first file holding the text gets every
                // occurrence replaced, and a text found in neither file fails the test.
                string file = files.Find(f => File.ReadAllText(f).Contains(from));
                Assert.True(file != null, from);
                File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
            }
            return folder;
        }

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "device"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
