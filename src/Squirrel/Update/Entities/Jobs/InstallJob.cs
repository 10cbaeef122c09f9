/*
 * Installs the app through UpdateManager in three phases: checking, downloading and applying. Each
 * phase writes to one band of the progress bar: 0–2, 2–40 and 40–100. It then copies Update.exe
 * in, creates the shortcuts and adds the uninstaller entry. Run and WebInstallJob both call
 * Install; a null result means failure, and Run turns it into exit code -1.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using NLog;
using Squirrel.Update.Contracts.UpdateProcess;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;
using Squirrel.Update.Interfaces.UpdateProcess;
using Squirrel.Update.Resources;
using Squirrel.Update.UI;

namespace Squirrel.Update.Entities.Jobs
{
    public class InstallJob : BaseJob
    {
        private readonly IUiController uiController;
        private readonly IUpdateCenter updateCenter;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public InstallJob(IUiController uiController, IUpdateCenter updateCenter)
        {
            this.uiController = uiController;
            this.updateCenter = updateCenter;
        }

        public override async Task<int> Run(OptionsBase options)
        {
            var opts = (InstallOptions) options;
            // Without --target, the source is the folder of the running Update.exe. Any non-null
            // root folder becomes exit code 0.
            return await Install(opts.Target ?? Helper.UpdateExeDirectory, opts.AppName, opts.RootAppDirectory, opts.SilentInstall).ConfigureAwait(false) == null ? -1 : 0;
        }

        /// <summary>
        /// Installs the newest full release of the source, with Update.exe, the shortcuts and the
        /// uninstaller entry. Returns the app's root folder, or null after the error (shown unless
        /// silent).
        /// </summary>
        protected async Task<string> Install(string source, string appName, string rootDirectory, bool silent)
        {
            // Declared outside the try so that the catch can hide the form. It stays null in a
            // silent install.
            Form installForm = null;
            try
            {
                // An empty or missing name falls back to ExeName without its extension, which
                // gives "GameLauncher".
                appName = string.IsNullOrEmpty(appName) ? Path.GetFileNameWithoutExtension(Assets.ExeName) : appName;
                // The using disposes the manager on the way out, including on an exception, before
                // the catch runs.
                using (var mgr = new UpdateManager(source, appName, rootDirectory))
                {
                    if (!silent)
                        installForm = await uiController.OpenJobForm(this, Assets.UpdateIcon).ConfigureAwait(false);

                    NewStep(Assets.InstallStep);
                    HideDownloadInfo();
                    Logger.Info($"Installing from {source} to {mgr.RootAppDirectory}");

                    StepOperation(Assets.CheckingForUpdates);
                    // The check's 0–100 becomes 0–2: x = 100 gives 2 and x = 49 gives 0.
                    var updateInfo = await mgr.CheckForUpdate(progress: x => NewProgress((int)(x * 0.02)), intention: UpdaterIntention.Install).ConfigureAwait(false);

                    StepOperation(Assets.DownloadLatest);
                    ShowDownloadInfo();
                    CurrentProgressFunc = x => 2 + (int)(x * 0.38);
                    // The download's percentage and DownloadInfo both go through
                    // CurrentProgressFunc, so the bar stays in 2–40. The returned releases are the
                    // ones that get applied.
                    var releases = await mgr.DownloadReleases(updateInfo.ReleasesToApply, x => NewProgress(CurrentProgressFunc(x)), DownloadInfo).ConfigureAwait(false);

                    StepOperation(Assets.InstallLatest);
                    HideDownloadInfo();
                    // The apply step's 0–100 becomes 40–100: x = 50 gives 40 + 30 = 70.
                    await updateCenter.ApplyUpdate(new UpdateProcessData(releases, mgr.RootAppDirectory, updateInfo.CurrentlyInstalledVersion),
                        x => NewProgress(40 + (int)(x * 0.6))).ConfigureAwait(false);
                    // Copies the running Update.exe into the root folder and overwrites any
                    // earlier copy, so the installed app has its own updater.
                    File.Copy(Helper.UpdateExePath, Path.Combine(mgr.RootAppDirectory, "Update.exe"), true);
                    mgr.CreateShortcutsForExecutable(Assets.ExeName, ShortcutLocation.Desktop | ShortcutLocation.StartMenu);
                    await mgr.CreateUninstallerRegistryEntry().ConfigureAwait(false);
                    uiController.HideForm(installForm);
                    return mgr.RootAppDirectory;
                }
            }
            catch (Exception ex)
            {
                uiController.HideForm(installForm);
                // Any failure from any step ends here, whether in checking, downloading, applying,
                // copying, the shortcuts or the registry entry.
                Logger.Error(ex, "Failed to install");
                if (!silent)
                    await uiController.OpenInformationForm(Assets.InstallErrorHeader,
                        string.Format(Assets.InstallErrorMessage, Environment.NewLine), Assets.UpdateIcon).ConfigureAwait(false);
                // Null is the failure signal: Run maps it to -1, and WebInstallJob stops without
                // starting the app.
                return null;
            }
        }
    }
}
