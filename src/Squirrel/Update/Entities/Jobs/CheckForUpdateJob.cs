using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// Prints the installed version, the newest version and the releases to apply as JSON.
    /// </summary>
    public class CheckForUpdateJob : BaseJob
    {
        public override async Task<int> Run(OptionsBase options)
        {
            var opts = (ReleaseOptions) options;
            var appName = string.IsNullOrEmpty(opts.AppName) ? Helper.GetAppNameFromDirectory() : opts.AppName;
            using (var mgr = new UpdateManager(opts.Target, appName, opts.RootAppDirectory))
            {
                var updateInfo = await mgr.CheckForUpdate(intention: UpdaterIntention.Update).ConfigureAwait(false);
                await Process(mgr, updateInfo).ConfigureAwait(false);
                Console.WriteLine(JsonSerializer.Serialize(new
                {
                    currentVersion = updateInfo.CurrentlyInstalledVersion?.ToString(),
                    futureVersion = updateInfo.FutureReleaseEntry?.Version?.ToString(),
                    releasesToApply = updateInfo.ReleasesToApply.Select(r => new { version = r.Version.ToString(), filename = r.Filename }),
                }));
            }

            return 0;
        }

        protected virtual Task Process(UpdateManager mgr, UpdateInfo updateInfo) => Task.CompletedTask;
    }

    /// <summary>
    /// Downloads the releases to apply into the packages folder, then prints them as the check does.
    /// </summary>
    public class DownloadJob : CheckForUpdateJob
    {
        protected override Task Process(UpdateManager mgr, UpdateInfo updateInfo) =>
            mgr.DownloadReleases(updateInfo.ReleasesToApply, NewProgress, DownloadInfo);
    }
}
