/*
 * Outcome of an install path prompt, built by factories: Create carries a path and a shortcut
 * flag, FromError carries a message, and FromCancel carries neither.
 */
namespace CommonContracts.Ui;

internal class InstallPathResult
{
    public bool DoInstall { get; set; }
    public string? InstallPath { get; set; }
    public string? Error { get; set; }
    public bool CreateShortcutAfterInstall { get; set; }

    public static InstallPathResult Create(string path, bool createShortcutAfterInstall)
    {
        return new InstallPathResult
        {
            DoInstall = true,
            InstallPath = path,
            CreateShortcutAfterInstall = createShortcutAfterInstall
        };
    }

    public static InstallPathResult FromError(string error)
    {
        return new InstallPathResult
        {
            DoInstall = false,
            Error = error
        };
    }

    /// <summary>
    /// Unlike in FromError, Error stays null here, which is what separates a cancel from an error;
    /// InstallPath also stays null.
    /// </summary>
    public static InstallPathResult FromCancel()
    {
        return new InstallPathResult
        {
            DoInstall = false
        };
    }
}
