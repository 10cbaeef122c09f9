/*
 * Bundles what applying an update needs into one object: the downloaded releases, the app's root
 * folder and the installed version. InstallJob builds it and passes it to
 * IUpdateCenter.ApplyUpdate.
 */
using System.Collections.Generic;
using NuGet;

namespace Squirrel.Update.Contracts.UpdateProcess
{
    public class UpdateProcessData
    {
        public UpdateProcessData(List<ReleaseEntry> releasesToApply, string rootAppDirectory, SemanticVersion currentlyInstalledVersion)
        {
            ReleasesToApply = releasesToApply;
            RootAppDirectory = rootAppDirectory;
            CurrentlyInstalledVersion = currentlyInstalledVersion;
        }

        public List<ReleaseEntry> ReleasesToApply { get; }
        public string RootAppDirectory { get; }
        public SemanticVersion CurrentlyInstalledVersion { get; }
    }
}
