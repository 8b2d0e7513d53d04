using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Snotify.Tests
{
    /// <summary>
    /// Gives this test run, and each run of PhoneHost, an isolated store of its own.
    /// </summary>
    public static class Host
    {
        [ModuleInitializer]
        internal static void UseFreshStore()
        {
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder());
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "snotify-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Starts PhoneHost as the phone starts the agent, with its isolated store under dataHome.
        /// </summary>
        public static string RunAgent(string dataHome)
        {
            var start = new ProcessStartInfo("dotnet", "PhoneHost.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true
            };
            start.Environment["XDG_DATA_HOME"] = dataHome;
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// The folder of the isolated store that a run under dataHome made.
        /// </summary>
        public static string Store(string dataHome)
        {
            return Path.GetDirectoryName(Directory.GetFiles(dataHome, "Settings.xml", SearchOption.AllDirectories)[0]);
        }

        public static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        /// <summary>
        /// The time of day the given number of seconds from now.
        /// </summary>
        public static TimeSpan Clock(double seconds)
        {
            var time = DateTime.Now.AddSeconds(seconds);
            return time - time.Date;
        }
    }
}
