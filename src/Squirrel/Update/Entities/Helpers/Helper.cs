using System.Diagnostics;
using System.IO;
using System.Linq;
using NuGet;

namespace Squirrel.Update.Entities.Helpers
{
    public static class Helper
    {
        public static string UpdateExePath => typeof(Helper).Assembly.Location;

        public static string UpdateExeDirectory => Path.GetDirectoryName(UpdateExePath);

        /// <summary>
        /// The name of the folder that holds Update.exe, which is the app's own folder.
        /// </summary>
        public static string GetAppNameFromDirectory() => Path.GetFileName(UpdateExeDirectory);

        /// <summary>
        /// Starts the exe from the newest app-&lt;version&gt; folder of rootDirectory, by default the
        /// folder of Update.exe.
        /// </summary>
        public static void ProcessStart(string exe, string args, bool shouldWait, string rootDirectory = null)
        {
            rootDirectory = rootDirectory ?? UpdateExeDirectory;
            var appDirectory = Directory.GetDirectories(rootDirectory, "app-*")
                .OrderBy(d => SemanticVersion.Parse(Path.GetFileName(d).Substring(4))).LastOrDefault()
                ?? throw new DirectoryNotFoundException("No app-<version> folder in " + rootDirectory);
            var startInfo = new ProcessStartInfo(Path.Combine(appDirectory, exe), args ?? string.Empty) { UseShellExecute = false, WorkingDirectory = appDirectory };
            using (var process = Process.Start(startInfo))
            {
                if (shouldWait)
                    process.WaitForExit();
            }
        }
    }
}
