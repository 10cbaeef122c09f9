/*
 * Holds the app's exe name, display name, the texts of the job and message windows, and the window
 * icon.
 */
using System.Drawing;

namespace Squirrel.Update.Resources
{
    /// <summary>
    /// The names, texts and icon that the jobs and windows use.
    /// </summary>
    public static class Assets
    {
        /// <summary>
        /// Used by InstallJob for the default app name and the shortcuts, and by WebInstallJob to
        /// start the installed app.
        /// </summary>
        public const string ExeName = "GameLauncher.exe";
        public const string FriendlyName = "Game Launcher";
        public const string UriNamespace = "gamelauncher";

        public const string UpdateStep = "Updating " + FriendlyName;
        public const string InstallStep = "Installing " + FriendlyName;
        public const string CheckingForUpdates = "Checking for updates...";
        public const string DownloadLatest = "Downloading the latest version...";
        public const string InstallLatest = "Installing the latest version...";
        /// <summary>
        /// N0 adds group separators and no decimals. BaseJob passes whole kilobytes, so 2,097,152
        /// bytes of 20,971,520 shows as "2,048 KB of 20,480 KB" in an en-US culture.
        /// </summary>
        public const string DownloadInfo = "{0:N0} KB of {1:N0} KB";

        public const string UpdateErrorHeader = "Update failed";
        /// <summary>
        /// The jobs fill {0} with Environment.NewLine, so the message shows on two lines.
        /// </summary>
        public const string UpdateErrorMessage = FriendlyName + " could not be updated.{0}Please try again later.";
        public const string InstallErrorHeader = "Installation failed";
        public const string InstallErrorMessage = FriendlyName + " could not be installed.{0}Please try again later.";

        public const string UninstallHeader = "Uninstall " + FriendlyName;
        public const string UninstallConfirmMessage = "Do you want to remove " + FriendlyName + " from this computer?";
        public const string UninstallSuccessMessage = FriendlyName + " has been removed.";

        /// <summary>
        /// A placeholder: the system's application icon.
        /// </summary>
        public static Icon UpdateIcon => SystemIcons.Application;
    }
}
