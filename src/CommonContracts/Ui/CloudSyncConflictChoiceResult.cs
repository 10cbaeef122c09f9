/*
 * Holds one flag telling whether the cloud side was chosen in a sync conflict.
 */
namespace CommonContracts.Ui
{
    internal class CloudSyncConflictChoiceResult
    {
        public bool UseCloud { get; set; }
    }
}
