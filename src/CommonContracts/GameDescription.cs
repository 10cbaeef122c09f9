/*
 * Describes a game with every value, including the statuses and the app id, held as a string.
 */
namespace CommonContracts;

internal class GameDescription
{
    public string GameStatus { get; set; }
    public string AppUuid { get; set; }
    public string InstallStatus { get; set; }
    public string LicenseStatus { get; set; }
    public string Name { get; set; }
}
