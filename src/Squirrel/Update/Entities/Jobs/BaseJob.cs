using System;
using System.Threading.Tasks;
using Squirrel.Update.Entities.Verbs;
using Squirrel.Update.Resources;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// A job with the progress state that the job form shows: step, operation, progress (0–100)
    /// and download info. Changed is raised on the job's thread after each change.
    /// </summary>
    public abstract class BaseJob : IJob
    {
        public event Action Changed;

        public string Step { get; private set; }
        public string Operation { get; private set; }
        public int Progress { get; private set; }
        public bool DownloadInfoVisible { get; private set; }
        public string DownloadInfoText { get; private set; }

        /// <summary>
        /// Maps the download's own 0–100 onto the overall progress.
        /// </summary>
        protected Func<int, int> CurrentProgressFunc { get; set; } = x => x;

        public abstract Task<int> Run(OptionsBase options);

        protected void NewStep(string step) => Set(() => Step = step);

        protected void StepOperation(string operation) => Set(() => Operation = operation);

        protected void NewProgress(int progress) => Set(() => Progress = progress);

        protected void ShowDownloadInfo() => Set(() => DownloadInfoVisible = true);

        protected void HideDownloadInfo() => Set(() => DownloadInfoVisible = false);

        /// <summary>
        /// The byte-count callback of a download.
        /// </summary>
        protected void DownloadInfo(long bytesReceived, long totalBytes)
        {
            DownloadInfoText = string.Format(Assets.DownloadInfo, bytesReceived / 1024, totalBytes / 1024);
            NewProgress(CurrentProgressFunc(totalBytes == 0 ? 100 : (int)(bytesReceived * 100 / totalBytes)));
        }

        private void Set(Action change)
        {
            change();
            Changed?.Invoke();
        }
    }
}
