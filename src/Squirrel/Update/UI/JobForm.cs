/*
 * Shows a BaseJob's state in a fixed 420×132 dialog and keeps it current. The constructor
 * subscribes to the job's Changed event. Each change is queued onto the form's own thread, where
 * ShowJobState copies the step, operation, clamped progress and download line into the controls.
 * Load paints the state once when the window comes up, and FormClosed unsubscribes, so a closed
 * window gets no more of the job's events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Squirrel.Update.Entities.Jobs;
using Squirrel.Update.Resources;

namespace Squirrel.Update.UI
{
    /// <summary>
    /// Shows a job's step, operation, progress and download info as they change.
    /// </summary>
    internal class JobForm : Form
    {
        private readonly BaseJob job;
        private readonly Label step = new Label { Bounds = new Rectangle(12, 12, 396, 24), Font = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold) };
        private readonly Label operation = new Label { Bounds = new Rectangle(12, 44, 396, 20) };
        private readonly ProgressBar progress = new ProgressBar { Bounds = new Rectangle(12, 70, 396, 22) };
        private readonly Label downloadInfo = new Label { Bounds = new Rectangle(12, 100, 396, 20) };

        public JobForm(BaseJob job, Icon icon)
        {
            this.job = job;
            Text = Assets.FriendlyName;
            Icon = icon;
            ClientSize = new Size(420, 132);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { step, operation, progress, downloadInfo });
            job.Changed += OnJobChanged;
            // Needed because OnJobChanged skips changes raised before the handle exists; this
            // first paint picks up whatever state the job has reached by then.
            Load += (sender, e) => ShowJobState();
            FormClosed += (sender, e) => job.Changed -= OnJobChanged;
        }

        private void OnJobChanged()
        {
            // Changed arrives on the job's thread. BeginInvoke posts the update to the UI thread
            // without blocking the job, but it would throw before the handle exists, hence the
            // check.
            if (IsHandleCreated)
                BeginInvoke(new Action(ShowJobState));
        }

        private void ShowJobState()
        {
            step.Text = job.Step;
            operation.Text = job.Operation;
            // The bar keeps its default 0–100 range and throws on values outside it, so 120 shows
            // as 100 and -5 as 0.
            progress.Value = Math.Max(0, Math.Min(100, job.Progress));
            downloadInfo.Text = job.DownloadInfoText;
            downloadInfo.Visible = job.DownloadInfoVisible;
        }
    }
}
