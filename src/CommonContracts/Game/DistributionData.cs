/*
 * Record of one installed distribution: its ids, installed build, feature list, runtime options,
 * install status, install directory and shortcut paths, plus whether its run-once step has
 * completed.
 */
using System;
using System.Collections.Generic;

namespace CommonContracts.Game
{
    internal class DistributionData 
    {
        public Guid DistributionId { get; set; }
        public Guid InstalledBuild { get; set; }
        public List<string> Features { get; set; }
        public RuntimeOptions Runtime { get; set; }
        public Uuid64 BuildUuid { get; set; }
        public bool HasRunOnceComplete { get; set; }
        public InstallStatus InstallStatus { get; set; }
        public string InstallDirectory { get; set; }
        public string[] Shortcuts { get; set; }
    }
}
