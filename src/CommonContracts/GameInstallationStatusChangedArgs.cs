/*
 * Value-type payload for one game's install progress: stage, progress, estimated time left, bytes
 * per second and total size. Because it is a struct, each receiver gets its own copy.
 */
using System;
using CommonContracts.Game;

namespace CommonContracts
{
    internal struct GameInstallationStatusChangedArgs
    {
        public Uuid64 AppId { get; set; }
        public string Name { get; set; }
        public float Progress { get; set; }
        public GameInstallationStage Stage { get; set; }
        public TimeSpan Eta { get; set; }
        public double BytesPerSecond { get; set; }
        public long TotalBytes { get; set; }
    }
}
