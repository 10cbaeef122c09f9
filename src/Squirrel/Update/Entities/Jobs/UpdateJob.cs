/*
 * Downloads and applies pending releases for an app, with one progress bar split into three bands:
 * checking fills 0–2, downloading 2–40 and applying 40–100. Run builds an UpdateManager and
 * optionally opens a job form bound to this job. It then checks for updates, downloads the
 * releases, hands them to the update center, requests an app restart with --afterupdate and writes
 * the uninstaller registry entry. On success, total time and download time go to the metrics
 * service. On failure, the form is hidden, an error form may be shown, a failure metric is sent
 * and the exception propagates.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonContracts.Game;
using CommonContracts.Responses;
using Microsoft.Win32;
using NLog;
using Squirrel.Update.Contracts;
using Squirrel.Update.Contracts.UpdateProcess;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;
using Squirrel.Update.Interfaces.UpdateProcess;
using Squirrel.Update.Resources;
using Squirrel.Update.Services;
using Squirrel.Update.UI;

namespace Squirrel.Update.Entities.Jobs
{
    public class UpdateJob : BaseJob
    {
        private readonly IUiController uiController;
        private readonly IMetricsService metricsService;
        private readonly IUpdateStorage updateStorage;
        private readonly IUpdateCenter updateCenter;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public UpdateJob(IUiController uiController, IMetricsService metricsService, IUpdateStorage updateStorage, IUpdateCenter updateCenter)
        {
            this.uiController = uiController;
            this.metricsService = metricsService;
            this.updateStorage = updateStorage;
            this.updateCenter = updateCenter;
        }

        /// <summary>
        /// Rethrows on failure after showing the error form (not in silent mode) and sending the
        /// failure metric, so callers see the original exception.
        /// </summary>
        public override async Task<int> Run(OptionsBase options)
        {
            // A direct cast: options of any other type throw InvalidCastException here, before the
            // try block, so no error form or failure metric follows.
            UpdateOptions updateOptions = (UpdateOptions) options;
            var userData = updateStorage.LastAuthenticatedUserStorage.Get();
            // Times the whole run, including opening the form, and is read only for the success
            // metric.
            var sw = Stopwatch.StartNew();
            Form updateForm = null;
            // Held outside the try block so the failure metric can report the target version once
            // the check has finished; before that, the version sent is null.
            UpdateInfo updateInfo = null;
            long downloadTimeInMs = 0;

            try
            {
                // A null or empty AppName falls back to Helper.GetAppNameFromDirectory.
                var appName = string.IsNullOrEmpty(updateOptions.AppName) ? Helper.GetAppNameFromDirectory() : updateOptions.AppName;
                using (var mgr = new UpdateManager(updateOptions.Target, appName, updateOptions.RootAppDirectory))
                {
                    // In silent mode no form is opened, so updateForm is still null when the catch
                    // block hides it.
                    if (!updateOptions.SilentInstall)
                    {
                        updateForm = await uiController.OpenJobForm(this, Assets.UpdateIcon).ConfigureAwait(false);
                    }

                    NewStep(Assets.UpdateStep);
                    HideDownloadInfo();
                    Logger.Info($"Starting update, downloading from {updateOptions.Target}");
                    Logger.Info($"About to update to: {mgr.RootAppDirectory}");


                    // **** First, check to see if any updates apply to our current machine
                    StepOperation(Assets.CheckingForUpdates);
                    // Check progress is scaled into 0–2: x=100 gives 2, and x=49 gives (int)0.98 =
                    // 0.
                    updateInfo = await mgr.CheckForUpdate(progress: x => NewProgress((int)(x * 0.02)), intention: UpdaterIntention.Update).ConfigureAwait(false);

                    // **** Download the updates from Release Server
                    StepOperation(Assets.DownloadLatest);
                    ShowDownloadInfo();
                    var downloadSpeedTimer = Stopwatch.StartNew();
                    // The same mapping as the download callback, stored in CurrentProgressFunc:
                    // x=50 gives 2+19 = 21, and x=100 gives 40.
                    CurrentProgressFunc = x => 2 + (int)(x * 0.38);

                    var releases = await mgr.DownloadReleases(updateInfo.ReleasesToApply, x => NewProgress(2 + (int)(x * 0.38)), DownloadInfo).ConfigureAwait(false);
                    downloadSpeedTimer.Stop();
                    // Only DownloadReleases is timed, so downloadTimeInMs excludes both checking
                    // and applying.
                    downloadTimeInMs = downloadSpeedTimer.ElapsedMilliseconds;

                    // **** Copy new packages into App folder and start update
                    StepOperation(Assets.InstallLatest);
                    HideDownloadInfo();

                    // The installed version found by the check is passed along with the downloaded
                    // releases; apply progress fills 40–100, so x=50 gives 40+30 = 70.
                    await updateCenter.ApplyUpdate(new UpdateProcessData(releases, mgr.RootAppDirectory, updateInfo.CurrentlyInstalledVersion),
                        x => NewProgress(40 + (int)(x * 0.6))).ConfigureAwait(false);
                    // The restart is requested only after the update center has applied the
                    // releases, and the registry entry is written after that.
                    await UpdateManager.RestartAppWhenExited(Assets.ExeName, "--afterupdate").ConfigureAwait(false);
                    await Utility.ErrorIfThrows(mgr.CreateUninstallerRegistryEntry, "Failed to create uninstaller registry entry").ConfigureAwait(false);
                }

                sw.Stop();
                // FutureReleaseEntry is read with null-conditional access, so a missing entry or
                // version sends a null version rather than throwing.
                await metricsService.SendClientUpdateSucceeded(userData?.Id, sw.ElapsedMilliseconds, downloadTimeInMs, updateInfo.FutureReleaseEntry?.Version?.ToString()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Called even when updateForm is null, as in silent mode or when the failure
                // happened before the form opened.
                uiController.HideForm(updateForm);
                if (!updateOptions.SilentInstall)
                    await uiController.OpenInformationForm(Assets.UpdateErrorHeader,
                        string.Format(Assets.UpdateErrorMessage, Environment.NewLine), Assets.UpdateIcon).ConfigureAwait(false);
                Logger.Error(ex, "Failed to apply updates");

                await metricsService.SendClientUpdateFailed(userData?.Id, updateInfo?.FutureReleaseEntry?.Version?.ToString(), ex.Message).ConfigureAwait(false);

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

            return 0;
        }

        /// <summary>
        /// Maps check progress into 0–2 with the same formula as the CheckForUpdate callback.
        /// </summary>
        private void CheckUpdateProgress(int x)
        {
            NewProgress((int)(x * 0.02));
        }

        /// <summary>
        /// Maps download progress into 2–40, matching CurrentProgressFunc.
        /// </summary>
        private void DownloadProgress(int x)
        {
            NewProgress(2 + (int)(x * 0.38));
        }

        /// <summary>
        /// Maps apply progress into 40–100: x=0 gives 40, and x=100 gives 100.
        /// </summary>
        private void UpdateProgress(int x)
        {
            NewProgress(40 + (int)(x * 0.6));
        }
    }
}
