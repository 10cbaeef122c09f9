/*
 * Holds one flag telling whether to play after a cloud sync error.
 */
namespace CommonContracts.Ui
{
    internal class CloudSyncErrorChoiceResult
    {
        public bool Play { get; set; }
    }
}
