/*
 * Installs the chosen full release by extracting one package from the packages folder into a new
 * version folder. ApplyUpdate picks the highest non-delta release and copies every file entry
 * under lib/, with the framework folder cut from its path. It overwrites existing files and
 * reports integer percentages through the callback. The work runs synchronously, and the returned
 * task is already complete.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Squirrel.Update.Contracts.UpdateProcess;
using Squirrel.Update.Interfaces.UpdateProcess;

namespace Squirrel.Update.Services
{
    internal class UpdateCenter : IUpdateCenter
    {
        /// <summary>
        /// Unpacks the files under lib/&lt;framework&gt;/ of the newest full package from
        /// &lt;root&gt;/packages into &lt;root&gt;/app-&lt;version&gt;.
        /// </summary>
        public Task ApplyUpdate(UpdateProcessData data, Action<int> progress)
        {
            // Delta entries are ignored; when the list holds only deltas or is empty, nothing is
            // extracted and the only report is the 100 below.
            var release = data.ReleasesToApply.Where(r => !r.IsDelta).OrderBy(r => r.Version).LastOrDefault();
            if (release != null)
            {
                var appDirectory = Path.Combine(data.RootAppDirectory, "app-" + release.Version);
                using (var package = ZipFile.OpenRead(Path.Combine(data.RootAppDirectory, "packages", release.Filename)))
                {
                    // Zip entries for folders have an empty Name, so they are dropped; folders are
                    // made from the file paths instead.
                    var files = package.Entries.Where(e => e.FullName.StartsWith("lib/") && e.Name.Length > 0).ToList();
                    for (var i = 0; i < files.Count; i++)
                    {
                        // The search starts past "lib/" and finds the slash after the framework
                        // folder, so lib/net48/sub/a.dll becomes sub/a.dll under app-<version>. A
                        // file lying directly in lib/ has no such slash: IndexOf returns -1 and
                        // the full name lib/... is kept.
                        var target = Path.Combine(appDirectory, files[i].FullName.Substring(files[i].FullName.IndexOf('/', 4) + 1));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        files[i].ExtractToFile(target, true);
                        // Integer division: with 3 files the reports are 33, 66 and 100.
                        progress((i + 1) * 100 / files.Count);
                    }
                }
            }

            // Sent even when the loop already reached 100, so the caller always ends on 100.
            progress(100);
            return Task.CompletedTask;
        }
    }
}
