/*
 * End-to-end tests that drive Update.exe's verbs in this process through Program.Run. They check
 * the files, registry keys, console output and metric POSTs that the program leaves behind. Each
 * test gets its own temp folder, and the XDG variables point Mono's special folders into it; the
 * Vendor fixture is built once per class, while the recorder and the temp folder are new for each
 * test. The tests share the folder of Update.exe, the registry and process-wide environment
 * variables with one another, so parallel runs are turned off and Dispose clears what they leave
 * beside Update.exe.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonContracts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Squirrel.Update;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Jobs;
using Squirrel.Update.Resources;
using Squirrel.Update.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Update.Tests;

/// <summary>
/// Runs each verb as Update.exe does, through the program's own registration, with the windows
/// replaced by a recorder and VendorApi serving a release folder that releasify made.
/// </summary>
public class JobTests : IClassFixture<JobTests.Vendor>, IDisposable
{
    private readonly Vendor vendor;
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so Opened starts empty every time.
    /// </summary>
    private readonly RecordingUi ui = new RecordingUi();
    private readonly string temp = NewDirectory();

    public JobTests(Vendor vendor)
    {
        this.vendor = vendor;
        // Under Mono these variables supply LocalApplicationData, DesktopDirectory and
        // ApplicationData, so installs without --root-dir, desktop shortcuts and the stub's
        // fallback Start Menu all land under temp; they are process-wide and stay set after the
        // test.
        foreach (var name in new[] { "XDG_DATA_HOME", "XDG_DESKTOP_DIR", "XDG_CONFIG_HOME" })
            Environment.SetEnvironmentVariable(name, Path.Combine(temp, name));
    }

    public void Dispose()
    {
        // Verbs run without --root-dir, and the tests themselves, leave app-* folders and
        // storage.json beside Update.exe; removing them keeps one test's install out of the next,
        // and File.Delete on a missing file does nothing.
        foreach (var appDirectory in Directory.GetDirectories(Helper.UpdateExeDirectory, "app-*"))
            Directory.Delete(appDirectory, true);
        File.Delete(Path.Combine(Helper.UpdateExeDirectory, "storage.json"));
    }

    [Fact]
    public async Task Releasify_WritesFullAndDeltaReleasesAndRewritesReleases()
    {
        var directory = Path.Combine(temp, "releases");
        // Two releasify runs into one folder: the second adds 1.1.0 and a delta against 1.0.0.
        Assert.Equal(0, await Run("releasify", MakePackage("1.0.0"), "--release-dir", directory));
        Assert.Equal(0, await Run("releasify", MakePackage("1.1.0"), "--release-dir", directory));

        var lines = File.ReadAllLines(Path.Combine(directory, "RELEASES")).Select(l => l.Split(' ')).ToList();
        // RELEASES keeps the earlier line first and lists 1.1.0's full package before its delta.
        Assert.Equal(new[] { "GameLauncher-1.0.0-full.nupkg", "GameLauncher-1.1.0-full.nupkg", "GameLauncher-1.1.0-delta.nupkg" }, lines.Select(l => l[1]));
        var full = File.ReadAllBytes(Path.Combine(directory, lines[0][1]));
        // The hash column is the file's SHA1 as uppercase hex without dashes, and the third column
        // is its size in bytes.
        using (var sha1 = SHA1.Create())
            Assert.Equal(new[] { BitConverter.ToString(sha1.ComputeHash(full)).Replace("-", ""), full.Length.ToString() }, new[] { lines[0][0], lines[0][2] });
        // version.txt differs between the two packages while same.txt and the GameLauncher.exe
        // copy do not, so the delta carries only the nuspec and version.txt.
        using (var delta = ZipFile.OpenRead(Path.Combine(directory, "GameLauncher-1.1.0-delta.nupkg")))
            Assert.Equal(new[] { "GameLauncher.nuspec", "lib/net48/version.txt" }, delta.Entries.Select(e => e.FullName).OrderBy(n => n));

        // A missing package, and below it a package without a nuspec, both make releasify exit
        // with -1.
        Assert.Equal(-1, await Run("releasify", Path.Combine(temp, "missing.nupkg"), "--release-dir", directory));
        Assert.Equal(-1, await Run("releasify", MakePackage("2.0.0", false), "--release-dir", directory));
    }

    [Fact]
    public async Task Install_InstallsTheNewestReleaseWithUpdateExeShortcutsAndUninstallerEntry()
    {
        var app = Path.Combine(temp, "root", "GameLauncher");
        Assert.Equal(0, await Run("install", "--target", vendor.Releases, "--root-dir", Path.Combine(temp, "root")));
        // Only the newest release, 1.1.0, is unpacked, and lib/net48/version.txt arrives as
        // app-1.1.0/version.txt because the framework folder is cut from the path.
        Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(app, "app-1.1.0", "version.txt")));
        Assert.True(File.Exists(Path.Combine(app, "Update.exe")));
        Assert.True(File.Exists(Path.Combine(temp, "XDG_DESKTOP_DIR", "GameLauncher.lnk")));
        // Mono reports no Start Menu folder, so the stub falls back to ApplicationData, here
        // XDG_CONFIG_HOME, plus "Start Menu".
        Assert.True(File.Exists(Path.Combine(temp, "XDG_CONFIG_HOME", "Start Menu", "GameLauncher.lnk")));
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\GameLauncher"))
            Assert.Equal(app, key.GetValue("InstallLocation"));

        // The exit code is -1 either way; with --silent only the job window is recorded, and
        // without it the install error window follows.
        Assert.Equal(-1, await Run("install", "--target", Path.Combine(temp, "missing"), "--silent"));
        Assert.Equal(new[] { "job" }, ui.Opened);
        Assert.Equal(-1, await Run("install", "--target", Path.Combine(temp, "missing")));
        Assert.Equal(new[] { "job", "job", Assets.InstallErrorHeader }, ui.Opened);
    }

    [Fact]
    public async Task Update_FromVendorApi_AppliesTheNewestReleaseAndSendsTheMetric()
    {
        var root = Path.Combine(temp, "root");
        // The target is an http URL, so the packages come from VendorApi; with --silent not even
        // the job window is recorded here.
        Assert.Equal(0, await Run("update", "--target", vendor.Url, "--root-dir", root, "--app-name", "App", "--silent"));
        Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(root, "App", "app-1.1.0", "version.txt")));
        Assert.Empty(ui.Opened);
        // VendorApi prints the POST from its own process, so WaitForPost polls for up to about 5
        // s.
        vendor.WaitForPost("\"client_update_succeeded\"");

        // Unlike install, a failed update is expected to throw out of Run: the stub's
        // File.OpenRead of RELEASES in the missing folder raises DirectoryNotFoundException.
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Run("update", "--target", Path.Combine(temp, "missing"), "--root-dir", root, "--app-name", "App", "--silent"));
        Assert.Empty(ui.Opened);
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Run("update", "--target", Path.Combine(temp, "missing"), "--root-dir", root, "--app-name", "App"));
        // Only the run without --silent adds windows: the job window, then the update error
        // window.
        Assert.Equal(new[] { "job", Assets.UpdateErrorHeader }, ui.Opened);
        vendor.WaitForPost("\"client_update_failed\"");
    }

    [Fact]
    public async Task Uninstall_AfterConfirmRemovesTheAppSendsTheMetricAndRegistersTheUriScheme()
    {
        // Uninstall has no --root-dir here, so the app folder sits under LocalApplicationData,
        // which XDG_DATA_HOME points into temp.
        var appDirectory = Path.Combine(temp, "XDG_DATA_HOME", Helper.GetAppNameFromDirectory(), "app-1.0.0");
        Directory.CreateDirectory(appDirectory);
        // Gives the program a user id to send with the uninstall metric.
        File.WriteAllText(Path.Combine(Helper.UpdateExeDirectory, "storage.json"), "{\"useruuid\":\"user-7\"}");
        // Deleted first, so the check at the end sees the key that this run writes.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\gamelauncher", false);

        // ConfirmUninstall is still false, so the confirm window answers no: the exit code is 0
        // and the folder stays.
        Assert.Equal(0, await Run("uninstall"));
        Assert.True(Directory.Exists(appDirectory));

        ui.ConfirmUninstall = true;
        Assert.Equal(0, await Run("uninstall"));
        Assert.False(Directory.Exists(appDirectory));
        Assert.Equal(new[] { "confirm", "confirm", "success" }, ui.Opened);
        vendor.WaitForPost("\"data\":{\"userId\":\"user-7\",\"version\":\"1.0.0.0\"}");
        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\gamelauncher\shell\open\command"))
            Assert.EndsWith("update.exe\" \"webinstall\" \"-u %1\"", (string) key.GetValue(string.Empty));
    }

    [Fact]
    public async Task WebInstall_InstallsFromTheCdnAndOpensTheLinkInTheApp()
    {
        // The link is passed as one argument; the install uses the CdnUrl that the fixture's
        // appsettings.json points at VendorApi.
        Assert.Equal(0, await Run("webinstall", "-u gamelauncher://game/42"));
        Assert.Equal(new[] { "job" }, ui.Opened);

        // The launcher in these packages is a copy of Update.exe, which logs the link as an unknown verb.
        var log = Path.Combine(temp, "XDG_DATA_HOME", "GameLauncher", "app-1.1.0", "Update.log");
        // Waits up to 100 × 100 ms for the launcher, which runs as its own process, to write the
        // link to its log.
        for (var i = 0; i < 100 && !(File.Exists(log) && File.ReadAllText(log).Contains("Token: gamelauncher://game/42")); i++)
            await Task.Delay(100);
        Assert.Contains("Token: gamelauncher://game/42", File.ReadAllText(log));
    }

    [Fact]
    public async Task CheckForUpdateAndDownload_PrintTheReleasesToApply()
    {
        var root = Path.Combine(temp, "root");
        var output = new StringWriter();
        var console = Console.Out;
        // The verbs print to Console.Out, which is captured here and restored in finally even when
        // an assertion fails.
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, await Run("checkforupdate", "--target", vendor.Releases, "--root-dir", root, "--app-name", "App"));
            // checkforupdate reads only RELEASES and creates no packages folder.
            Assert.False(Directory.Exists(Path.Combine(root, "App", "packages")));
            Assert.Equal(0, await Run("download", "--target", vendor.Url, "--root-dir", root, "--app-name", "App"));
        }
        finally
        {
            Console.SetOut(console);
        }

        // currentVersion is null because root/App has no app-* folder yet; both verbs print the
        // same line, since the download run installs nothing.
        var json = "{\"currentVersion\":null,\"futureVersion\":\"1.1.0\",\"releasesToApply\":[{\"version\":\"1.1.0\",\"filename\":\"GameLauncher-1.1.0-full.nupkg\"}]}";
        Assert.Equal(new[] { json, json }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        Assert.True(File.Exists(Path.Combine(root, "App", "packages", "GameLauncher-1.1.0-full.nupkg")));
    }

    [Fact]
    public async Task ProcessStart_StartsTheExeOfTheNewestAppFolder()
    {
        // Compared as versions, 1.10.0 is newer than 1.9.0, though as text "1.9.0" sorts last;
        // only the 1.10.0 folder holds Tool.exe, so the copy appears only if the program chooses
        // by version.
        Directory.CreateDirectory(Path.Combine(Helper.UpdateExeDirectory, "app-1.9.0"));
        var tool = Path.Combine(Helper.UpdateExeDirectory, "app-1.10.0", "Tool.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(tool));
        // Tool.exe is Update.exe itself, so the updateself argument makes the started process copy
        // itself to copy.exe, which proves that it ran.
        File.Copy(Helper.UpdateExePath, tool);
        var copy = Path.Combine(temp, "copy.exe");

        // processstartandwait returns after Tool.exe exits, so the copy already exists; the --wait
        // option below gives processstart the same behaviour.
        Assert.Equal(0, await Run("processstartandwait", "Tool.exe", "-a", $"updateself \"{copy}\""));
        Assert.True(File.Exists(copy));
        File.Delete(copy);
        Assert.Equal(0, await Run("processstart", "Tool.exe", "-a", $"updateself \"{copy}\"", "--wait"));
        Assert.True(File.Exists(copy));
    }

    [Fact]
    public async Task UpdateSelf_CopiesUpdateExeOverThePath()
    {
        var target = Path.Combine(temp, "Update.exe");
        File.WriteAllText(target, "old");
        Assert.Equal(0, await Run("updateself", target));
        Assert.Equal(File.ReadAllBytes(Helper.UpdateExePath), File.ReadAllBytes(target));
    }

    [Fact]
    public async Task ShortcutAndDeshortcut_CreateAndRemoveTheShortcuts()
    {
        var desktop = Path.Combine(temp, "XDG_DESKTOP_DIR", "Tool.lnk");
        var startMenu = Path.Combine(temp, "XDG_CONFIG_HOME", "Start Menu", "Tool.lnk");
        Assert.Equal(0, await Run("shortcut", "Tool.exe"));
        // The shortcut is a text file holding the command, which starts the exe through
        // Update.exe's processstart verb.
        Assert.Equal($"\"{Helper.UpdateExePath}\" processstart Tool.exe", File.ReadAllText(desktop));
        Assert.True(File.Exists(startMenu));
        Assert.Equal(0, await Run("deshortcut", "Tool.exe"));
        Assert.False(File.Exists(desktop) || File.Exists(startMenu));
    }

    [Fact]
    public async Task BadArguments_RunNoJobAndExitWithZero()
    {
        // Unknown verbs and options end with exit code 0 and open no window.
        Assert.Equal(0, await Run("no-such-verb"));
        Assert.Equal(0, await Run("uninstall", "--no-such-option"));
        Assert.Empty(ui.Opened);
    }

    [Fact]
    public async Task DebugUi_ShowsEachWindowInTurn()
    {
        // debugui opens each kind of window once, in this order.
        Assert.Equal(0, await Run("debugui"));
        Assert.Equal(new[] { "job", Assets.UpdateErrorHeader, "confirm", "success" }, ui.Opened);
    }

    [Fact]
    public async Task UiController_OpensTheJobFormOnItsOwnThreadAndHidesIt()
    {
        // This uses the real controller rather than the recorder, so WinForms needs a display
        // here.
        var controller = new UiController();
        var form = await controller.OpenJobForm(new FormDebugJob(controller), Assets.UpdateIcon);
        var closed = new TaskCompletionSource<bool>();
        form.FormClosed += (sender, e) => closed.TrySetResult(true);
        controller.HideForm(null);
        controller.HideForm(form);
        // Passes if FormClosed fires within 10 s; otherwise WhenAny returns the delay task and
        // Assert.Same fails.
        Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(10000)));
    }

    /// <summary>
    /// Each run builds a fresh service collection with the recorder registered through its
    /// IDiModificator side.
    /// </summary>
    private Task<int> Run(params string[] args) => Program.Run(Program.ConfigureServices(ui), args);

    /// <summary>
    /// A GUID in the N format gives 32 hex digits, so each call makes a new folder.
    /// </summary>
    private static string NewDirectory() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "update-tests", Guid.NewGuid().ToString("N"))).FullName;

    private static string MakePackage(string version, bool withNuspec = true)
    {
        var path = Path.Combine(NewDirectory(), $"GameLauncher.{version}.nupkg");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            // version.txt changes with the version and same.txt does not, which gives the delta in
            // the releasify test its contents.
            var files = new Dictionary<string, string> { ["lib/net48/version.txt"] = version, ["lib/net48/same.txt"] = "same" };
            if (withNuspec)
                files["GameLauncher.nuspec"] = $"<package><metadata><id>GameLauncher</id><version>{version}</version></metadata></package>";
            foreach (var file in files)
                using (var writer = new StreamWriter(zip.CreateEntry(file.Key).Open()))
                    writer.Write(file.Value);
            // The package's exe is a copy of Update.exe, so installed apps can run its verbs.
            zip.CreateEntryFromFile(Helper.UpdateExePath, "lib/net48/GameLauncher.exe");
        }

        return path;
    }

    /// <summary>
    /// VendorApi on a free port, serving versions 1.0.0 and 1.1.0; appsettings.json beside
    /// Update.exe points the metrics and the web install at it.
    /// </summary>
    public sealed class Vendor : IDisposable
    {
        public readonly string Releases = NewDirectory();
        public readonly string Url;
        private readonly List<string> posts = new List<string>();
        private readonly Process server;
        private readonly string settings = Path.Combine(Helper.UpdateExeDirectory, "appsettings.json");

        public Vendor()
        {
            // Wait blocks because a constructor cannot await, and the releases must exist before
            // VendorApi serves them.
            foreach (var version in new[] { "1.0.0", "1.1.0" })
                Program.Run(Program.ConfigureServices(new DummyDiModificator()), new[] { "releasify", MakePackage(version), "--release-dir", Releases }).Wait();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 asks the OS for a free port; the listener is stopped right away so that
            // VendorApi can bind it.
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            // Doubled braces are literal braces in the interpolated string; Main.Root serves the
            // metric POSTs, and SelfUpdate.CdnUrl serves the web install.
            File.WriteAllText(settings, $"{{\"Main\":{{\"Root\":\"{Url}\"}},\"SelfUpdate\":{{\"CdnUrl\":\"{Url}\"}}}}");

            var started = new ManualResetEventSlim();
            server = Process.Start(new ProcessStartInfo("mono", $"VendorApi.exe {port} \"{Releases}\"")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Helper.UpdateExeDirectory });
            // Every output line is stored, including the "Serving" line and the null that marks
            // the end of output; HasPost skips the null.
            server.OutputDataReceived += (sender, e) =>
            {
                lock (posts)
                    posts.Add(e.Data);
                // Set on the first line, which VendorApi prints once it listens, so the
                // constructor returns only when the server accepts requests or 30 s have passed.
                started.Set();
            };
            server.BeginOutputReadLine();
            started.Wait(TimeSpan.FromSeconds(30));
        }

        public void WaitForPost(string text)
        {
            // Polls up to 50 × 100 ms, about 5 s.
            for (var i = 0; i < 50 && !HasPost(text); i++)
                Thread.Sleep(100);
            Assert.True(HasPost(text), "No POST with " + text);
        }

        public void Dispose()
        {
            // Stops the server and removes the settings file that this fixture wrote beside
            // Update.exe.
            server.Kill();
            File.Delete(settings);
        }

        private bool HasPost(string text)
        {
            lock (posts)
                return posts.Any(p => p != null && p.StartsWith("POST /api/v1/metrics") && p.Contains(text));
        }
    }

    private class RecordingUi : IUiController, IDiModificator
    {
        /// <summary>
        /// Holds "job", "confirm", "success" or the header of an information window, in the order
        /// they were opened.
        /// </summary>
        public readonly List<string> Opened = new List<string>();
        public bool ConfirmUninstall;

        /// <summary>
        /// Registers this same object as the IUiController, so the assertions read what the program
        /// opened.
        /// </summary>
        public void Modify(IServiceCollection serviceCollection) => serviceCollection.AddSingleton<IUiController>(this);

        public Task<Form> OpenJobForm(BaseJob job, Icon icon)
        {
            Opened.Add("job");
            return Task.FromResult<Form>(null);
        }

        public void HideForm(Form form)
        {
        }

        public Task OpenInformationForm(string header, string message, Icon icon)
        {
            Opened.Add(header);
            return Task.CompletedTask;
        }

        public Task<UninstallSettings> OpenUninstallConfirmForm()
        {
            Opened.Add("confirm");
            return Task.FromResult(new UninstallSettings { DoUninstall = ConfirmUninstall });
        }

        public Task OpenUninstallSuccessForm()
        {
            Opened.Add("success");
            return Task.CompletedTask;
        }
    }
}
