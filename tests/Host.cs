using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Install.Tests
{
    /// <summary>
    /// The Windows stand-in that the installer works on: the system drive's root is "/", so the
    /// installs land in /Windows/System32 and /Windows/SYSWOW64, which each test starts empty.
    /// </summary>
    static class Host
    {
        public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public const string System32 = "/Windows/System32/";
        public const string SysWow64 = "/Windows/SYSWOW64/";
        public const string Log = "/ProgramData/DALRORO/dalroro.log";
        public const string KLServer = System32 + "config/services/KLServer";
        const string DriverStore = System32 + "DriverStore/FileRepository";
        static readonly string Temp = Path.Combine(Path.GetTempPath(), "install-tests");

        public static void Reset()
        {
            if (Directory.Exists(Temp)) Directory.Delete(Temp, true);
            foreach (var folder in new[] { System32, SysWow64 })
            {
                Directory.CreateDirectory(folder);
                foreach (var entry in Directory.GetDirectories(folder)) Directory.Delete(entry, true);
                foreach (var entry in Directory.GetFiles(folder)) File.Delete(entry);
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Temp, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Runs the README's start command with these arguments, each run in a temp folder of its own.</summary>
        public static (int Exit, string Output) Run(string args, string productName = "Windows 10 Pro", string architecture = "AMD64")
        {
            string registry = NewFolder();
            string values = Path.Combine(registry, "LocalMachine", "software", "microsoft", "windows nt", "currentversion");
            Directory.CreateDirectory(values);
            File.WriteAllText(Path.Combine(values, "values.xml"), $"<values><value name=\"ProductName\" type=\"string\">{productName}</value></values>");
            var start = new ProcessStartInfo(Path.Combine(Repo, "run"), args) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables.Remove("DISPLAY"); // a message box fails the run instead of waiting for a click
            // A temp folder with a space in its path, as under a user profile such as C:\Users\Jane Doe.
            start.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(NewFolder(), "Jane Doe")).FullName;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["PROCESSOR_ARCHITECTURE"] = architecture;
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>The placeholder that the installer embeds under this name.</summary>
        public static string Dongle(string name) => File.ReadAllText(Path.Combine(Repo, "stubs", "dongle", name));

        /// <summary>The staged driver packages: original name, then the INF's text.</summary>
        public static List<(string Original, string Text)> Drivers() =>
            !Directory.Exists(DriverStore) ? new List<(string, string)>()
            : Directory.GetFiles(DriverStore, "*", SearchOption.AllDirectories).Select(f => (Path.GetFileName(f), File.ReadAllText(f))).ToList();

        public static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
    }
}
