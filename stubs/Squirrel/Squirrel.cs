// Stand-in for the Squirrel update library, which no registry serves: a small working replacement
// with only the members that Update.exe calls. Releases come from a folder or an http(s) URL that
// holds RELEASES and the packages; the installed version is the newest app-<version> folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Win32;
using NLog;
using SemanticVersion = NuGet.SemanticVersion;

namespace Squirrel
{
    public enum UpdaterIntention
    {
        Install,
        Update,
    }

    [Flags]
    public enum ShortcutLocation
    {
        Desktop = 1,
        StartMenu = 2,
    }

    public class UpdateInfo
    {
        public SemanticVersion CurrentlyInstalledVersion { get; set; }
        public ReleaseEntry FutureReleaseEntry { get; set; }
        public List<ReleaseEntry> ReleasesToApply { get; set; }
    }

    /// <summary>
    /// One line of RELEASES: SHA1, file name and size; the id, the version and full or delta are read
    /// from the file name, &lt;Id&gt;-&lt;version&gt;-full|delta.nupkg.
    /// </summary>
    public class ReleaseEntry
    {
        private static readonly Regex FileNameRegex =
            new Regex(@"^(?<id>.+?)-(?<version>\d+(\.\d+)+(-[0-9A-Za-z.]+)?)-(?<kind>full|delta)\.nupkg$", RegexOptions.IgnoreCase);

        public ReleaseEntry(string sha1, string filename, long filesize)
        {
            var match = FileNameRegex.Match(filename);
            if (!match.Success)
                throw new FormatException("Not a release file name: " + filename);

            SHA1 = sha1;
            Filename = filename;
            Filesize = filesize;
            PackageName = match.Groups["id"].Value;
            Version = SemanticVersion.Parse(match.Groups["version"].Value);
            IsDelta = match.Groups["kind"].Value.Equals("delta", StringComparison.OrdinalIgnoreCase);
        }

        public string SHA1 { get; }
        public string Filename { get; }
        public long Filesize { get; }
        public string PackageName { get; }
        public SemanticVersion Version { get; }
        public bool IsDelta { get; }
        public string EntryAsString => $"{SHA1} {Filename} {Filesize}";

        public static List<ReleaseEntry> ParseReleaseFile(string text)
        {
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(parts => new ReleaseEntry(parts[0], parts[1], long.Parse(parts[2])))
                .ToList();
        }

        public static ReleaseEntry GenerateFromFile(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var hash = BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
                return new ReleaseEntry(hash, Path.GetFileName(path), stream.Length);
            }
        }
    }

    public class UpdateManager : IDisposable
    {
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        private static readonly HttpClient Client = new HttpClient();
        private readonly string urlOrPath;
        private readonly string applicationName;

        public UpdateManager(string urlOrPath, string applicationName, string rootDirectory)
        {
            this.urlOrPath = urlOrPath;
            this.applicationName = applicationName;
            RootAppDirectory = Path.Combine(rootDirectory ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), applicationName);
        }

        public string RootAppDirectory { get; }

        private string PackagesDirectory => Path.Combine(RootAppDirectory, "packages");

        /// <summary>
        /// The newest full release is to be applied when it is newer than the installed version, or
        /// always when installing.
        /// </summary>
        public async Task<UpdateInfo> CheckForUpdate(Action<int> progress = null, UpdaterIntention intention = UpdaterIntention.Update)
        {
            progress?.Invoke(0);
            string text;
            using (var reader = new StreamReader(await Open("RELEASES").ConfigureAwait(false)))
                text = await reader.ReadToEndAsync().ConfigureAwait(false);

            var current = CurrentVersion(RootAppDirectory);
            // Delta releases are skipped here, so at most one full package is ever chosen;
            // Squirrel's UpdateManager can instead return the chain of delta packages from the
            // installed version.
            var future = ReleaseEntry.ParseReleaseFile(text).Where(r => !r.IsDelta).OrderBy(r => r.Version).LastOrDefault();
            var apply = future != null && (intention == UpdaterIntention.Install || current == null || future.Version > current);
            progress?.Invoke(100);
            return new UpdateInfo
            {
                CurrentlyInstalledVersion = current,
                FutureReleaseEntry = future,
                ReleasesToApply = apply ? new List<ReleaseEntry> { future } : new List<ReleaseEntry>(),
            };
        }

        /// <summary>
        /// Copies or downloads each release into the packages folder, reporting 0–100 and the bytes
        /// received of the total, and checks its size and SHA1.
        /// </summary>
        public async Task<List<ReleaseEntry>> DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null, Action<long, long> downloadInfo = null)
        {
            var releases = releasesToDownload.ToList();
            var total = releases.Sum(r => r.Filesize);
            long received = 0;
            var buffer = new byte[81920];
            Directory.CreateDirectory(PackagesDirectory);
            foreach (var release in releases)
            {
                var target = Path.Combine(PackagesDirectory, release.Filename);
                using (var source = await Open(release.Filename).ConfigureAwait(false))
                using (var file = File.Create(target))
                {
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        await file.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                        received += read;
                        progress?.Invoke((int)(received * 100 / total));
                        downloadInfo?.Invoke(received, total);
                    }
                }

                var downloaded = ReleaseEntry.GenerateFromFile(target);
                if (downloaded.Filesize != release.Filesize || !downloaded.SHA1.Equals(release.SHA1, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(target);
                    throw new InvalidDataException("Size or SHA1 of the download does not match RELEASES: " + release.Filename);
                }
            }

            progress?.Invoke(100);
            return releases;
        }

        /// <summary>
        /// Removes the app folders and the packages; returns the version that was installed.
        /// </summary>
        public Task<SemanticVersion> FullUninstall()
        {
            // This stub only deletes folders; Squirrel's FullUninstall first starts the installed
            // apps with --squirrel-uninstall so that they can clean up.
            var version = CurrentVersion(RootAppDirectory);
            foreach (var directory in AppDirectories(RootAppDirectory).Append(PackagesDirectory).Where(Directory.Exists))
                Directory.Delete(directory, true);
            return Task.FromResult(version);
        }

        public Task CreateUninstallerRegistryEntry()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(UninstallKey + applicationName))
            {
                key.SetValue("DisplayName", applicationName);
                key.SetValue("DisplayVersion", CurrentVersion(RootAppDirectory)?.ToString() ?? string.Empty);
                key.SetValue("InstallLocation", RootAppDirectory);
                key.SetValue("UninstallString", $"\"{Path.Combine(RootAppDirectory, "Update.exe")}\" uninstall");
            }

            return Task.CompletedTask;
        }

        public void RemoveUninstallerRegistryEntry()
        {
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey + applicationName, false);
        }

        /// <summary>
        /// Where Windows makes a shell link, writes a plain file holding the command that starts the
        /// exe through Update.exe.
        /// </summary>
        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
            foreach (var path in ShortcutPaths(exeName, locations))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, $"\"{Path.Combine(RootAppDirectory, "Update.exe")}\" processstart {exeName}");
            }
        }

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
        {
            foreach (var path in ShortcutPaths(exeName, locations))
                File.Delete(path);
        }

        /// <summary>
        /// When this process exits, starts the exe from the newest app folder beside the entry
        /// assembly.
        /// </summary>
        public static Task RestartAppWhenExited(string exeToStart, string arguments)
        {
            var root = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                var exe = Path.Combine(AppDirectories(root).LastOrDefault() ?? root, exeToStart);
                if (File.Exists(exe))
                    Process.Start(new ProcessStartInfo(exe, arguments) { UseShellExecute = false });
            };
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empty in this stub; Squirrel's UpdateManager releases the update lock it may hold when
        /// disposed.
        /// </summary>
        public void Dispose()
        {
        }

        private async Task<Stream> Open(string fileName)
        {
            if (Uri.TryCreate(urlOrPath, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http"))
                return await Client.GetStreamAsync(urlOrPath.TrimEnd('/') + "/" + fileName).ConfigureAwait(false);
            return File.OpenRead(Path.Combine(urlOrPath, fileName));
        }

        private static IEnumerable<string> AppDirectories(string root)
        {
            return Directory.Exists(root) ? Directory.GetDirectories(root, "app-*").OrderBy(VersionOf) : Enumerable.Empty<string>();
        }

        private static SemanticVersion VersionOf(string appDirectory) => SemanticVersion.Parse(Path.GetFileName(appDirectory).Substring(4));

        private static SemanticVersion CurrentVersion(string root)
        {
            var newest = AppDirectories(root).LastOrDefault();
            return newest == null ? null : VersionOf(newest);
        }

        private static IEnumerable<string> ShortcutPaths(string exeName, ShortcutLocation locations)
        {
            var name = Path.GetFileNameWithoutExtension(exeName) + ".lnk";
            if (locations.HasFlag(ShortcutLocation.Desktop))
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name);
            if (locations.HasFlag(ShortcutLocation.StartMenu))
            {
                // Mono gives no start menu folder.
                var startMenu = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                yield return Path.Combine(startMenu.Length > 0 ? startMenu : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Start Menu"), name);
            }
        }
    }

    public static class Utility
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs the message with the exception, and rethrows it.
        /// </summary>
        public static async Task ErrorIfThrows(Func<Task> block, string message)
        {
            try
            {
                await block().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, message);
                throw;
            }
        }
    }
}
