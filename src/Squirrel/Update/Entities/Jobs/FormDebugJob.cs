/*
 * Plays a fake install run on the job form, then opens the error, uninstall-confirm and
 * uninstall-success windows in turn. It reuses the BaseJob setters, so the form gets the same
 * Changed events as a real job.
 */
using System;
using System.Threading.Tasks;
using Squirrel.Update.Entities.Verbs;
using Squirrel.Update.Resources;
using Squirrel.Update.UI;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// Shows each window of the UI controller in turn, with sample values, so each can be looked at.
    /// </summary>
    public class FormDebugJob : BaseJob
    {
        private readonly IUiController uiController;

        public FormDebugJob(IUiController uiController)
        {
            this.uiController = uiController;
        }

        public override async Task<int> Run(OptionsBase options)
        {
            // Passes this job to the form; each setter call below changes one property and then
            // raises Changed.
            var form = await uiController.OpenJobForm(this, Assets.UpdateIcon).ConfigureAwait(false);
            NewStep(Assets.UpdateStep);
            HideDownloadInfo();
            StepOperation(Assets.CheckingForUpdates);
            NewProgress(2);
            await Task.Delay(1000).ConfigureAwait(false);

            StepOperation(Assets.DownloadLatest);
            ShowDownloadInfo();
            // Maps the download's 0–100 onto 2–40 of the overall bar: x = 50 gives 2 + 19 = 21,
            // and x = 100 gives 40.
            CurrentProgressFunc = x => 2 + (int)(x * 0.38);
            const long total = 20L * 1024 * 1024;
            // total / 10 divides evenly to 2 MiB, so the loop makes 11 calls from 0 up to exactly
            // total. The last call reports 100%, so the bar shows 40.
            for (var received = 0L; received <= total; received += total / 10)
            {
                DownloadInfo(received, total);
                await Task.Delay(300).ConfigureAwait(false);
            }

            StepOperation(Assets.InstallLatest);
            HideDownloadInfo();
            for (var x = 0; x <= 100; x += 20)
            {
                // Covers 40–100 in steps of 12: x = 20 gives 52, and x = 100 gives 100.
                NewProgress(40 + (int)(x * 0.6));
                await Task.Delay(300).ConfigureAwait(false);
            }

            // The job form is hidden first. Each later window is awaited, so the windows appear
            // one after another.
            uiController.HideForm(form);
            await uiController.OpenInformationForm(Assets.UpdateErrorHeader, string.Format(Assets.UpdateErrorMessage, Environment.NewLine), Assets.UpdateIcon).ConfigureAwait(false);
            await uiController.OpenUninstallConfirmForm().ConfigureAwait(false);
            await uiController.OpenUninstallSuccessForm().ConfigureAwait(false);
            return 0;
        }
    }
}
