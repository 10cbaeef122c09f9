/*
 * Value-type event payload giving whether a distribution is busy, its progress, and its downloaded
 * and total bytes.
 */
using CommonContracts.Game;

namespace CommonContracts
{
    internal struct DistStatusChangesArgs
    {
        public bool IsBusy { get; set; }
        public float Progress { get; set; }
        public long DownloadedBytes { get; set; }
        public long TotalBytes { get; set; }
    }
}
