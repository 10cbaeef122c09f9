/*
 * Read-only request describing a cloud sync conflict for one game; the name and the cloud and
 * local timestamps are set once in the constructor.
 */
using System;

namespace CommonContracts.Ui
{
    internal class CloudSyncConflictRequest
    {
        public CloudSyncConflictRequest(string gameName, DateTime cloudDateTime, DateTime localDateTime)
        {
            GameName = gameName;
            CloudDateTime = cloudDateTime;
            LocalDateTime = localDateTime;
        }

        public string GameName { get; }
        public DateTime CloudDateTime { get; }
        public DateTime LocalDateTime { get; }
    }
}
