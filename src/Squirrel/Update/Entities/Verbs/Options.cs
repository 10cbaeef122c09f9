/*
 * Defines the command-line verbs and their options for the CommandLine parser. Shared options live
 * in abstract bases, and the jobs cast their OptionsBase argument to the type they expect.
 */
using CommandLine;

namespace Squirrel.Update.Entities.Verbs
{
    public abstract class OptionsBase
    {
    }

    /// <summary>
    /// Where the releases come from, and where the app is installed.
    /// </summary>
    public abstract class ReleaseOptions : OptionsBase
    {
        /// <summary>
        /// InstallJob uses the folder of Update.exe when this is null. CheckForUpdateJob passes it
        /// on as given.
        /// </summary>
        [Option("target", HelpText = "Folder or http(s) URL that holds RELEASES and the packages.")]
        public string Target { get; set; }

        /// <summary>
        /// When empty, CheckForUpdateJob uses the folder name of Update.exe, while InstallJob uses
        /// ExeName without its extension.
        /// </summary>
        [Option("app-name", HelpText = "Name of the app's folder.")]
        public string AppName { get; set; }

        [Option("root-dir", HelpText = "Folder that holds the app's folder; LocalApplicationData by default.")]
        public string RootAppDirectory { get; set; }
    }

    public abstract class ExeOptions : OptionsBase
    {
        /// <summary>
        /// A positional argument: the first value after the verb. ShortcutJob and DeshortcutJob
        /// read it as the exe.
        /// </summary>
        [Value(0, MetaName = "exe", Required = true, HelpText = "Exe of the installed app.")]
        public string Exe { get; set; }
    }

    [Verb("checkforupdate", HelpText = "Print the installed version, the newest one and the releases to apply, as JSON.")]
    public class CheckForUpdateOptions : ReleaseOptions
    {
    }

    [Verb("download", HelpText = "Download the releases to apply into the packages folder and print them as JSON.")]
    public class DownloadOptions : ReleaseOptions
    {
    }

    [Verb("update", HelpText = "Update the app from --target.")]
    public class UpdateOptions : ReleaseOptions
    {
        [Option("silent", HelpText = "Show no window.")]
        public bool SilentInstall { get; set; }
    }

    [Verb("install", HelpText = "Install the app from --target, by default the folder of Update.exe.")]
    public class InstallOptions : ReleaseOptions
    {
        /// <summary>
        /// When set, InstallJob opens no job form and no error window; a failure is only logged.
        /// </summary>
        [Option("silent", HelpText = "Show no window.")]
        public bool SilentInstall { get; set; }
    }

    [Verb("webinstall", HelpText = "Install the app from the download location of the settings, then open the link in it.")]
    public class WebInstallOptions : OptionsBase
    {
        /// <summary>
        /// WebInstallJob trims this value before passing it to the installed app as its arguments.
        /// </summary>
        [Option('u', "url", Required = true, HelpText = "Link to hand to the app.")]
        public string Link { get; set; }
    }

    [Verb("uninstall", HelpText = "Uninstall the app that Update.exe belongs to.")]
    public class UninstallOptions : OptionsBase
    {
    }

    /// <summary>
    /// An exe of the newest app-&lt;version&gt; folder, and its arguments.
    /// </summary>
    public abstract class ProcessOptions : OptionsBase
    {
        /// <summary>
        /// The exe name, not a full path; it is the first positional value.
        /// </summary>
        [Value(0, MetaName = "exe", Required = true)]
        public string ProcessStart { get; set; }

        [Option('a', "process-start-args", HelpText = "Arguments for the exe.")]
        public string ProcessStartArgs { get; set; }
    }

    [Verb("processstart", HelpText = "Start an exe of the newest app folder.")]
    public class ProcessStartOptions : ProcessOptions
    {
        [Option('w', "wait", HelpText = "Wait until the exe exits.")]
        public bool ShouldWait { get; set; }
    }

    [Verb("processstartandwait", HelpText = "Start an exe of the newest app folder and wait until it exits.")]
    public class ProcessStartAndWaitOptions : ProcessOptions
    {
    }

    [Verb("updateself", HelpText = "Copy this Update.exe over the given path.")]
    public class UpdateSelfOptions : OptionsBase
    {
        /// <summary>
        /// Any existing file at this path is overwritten by UpdateSelfJob.
        /// </summary>
        [Value(0, MetaName = "path", Required = true)]
        public string Path { get; set; }
    }

    [Verb("shortcut", HelpText = "Create the desktop and start menu shortcuts of an exe.")]
    public class ShortcutOptions : ExeOptions
    {
    }

    [Verb("deshortcut", HelpText = "Remove the desktop and start menu shortcuts of an exe.")]
    public class DeshortcutOptions : ExeOptions
    {
    }

    [Verb("releasify", HelpText = "Add a .nupkg to a release folder as a full and a delta release.")]
    public class ReleasifyOptions : OptionsBase
    {
        [Value(0, MetaName = "package", Required = true)]
        public string Package { get; set; }

        /// <summary>
        /// A relative default, so it resolves against the working directory.
        /// ReleasifyJobWithExtendedDeltaProvider creates the folder when it is missing.
        /// </summary>
        [Option("release-dir", Default = "Releases", HelpText = "The release folder.")]
        public string ReleaseDirectory { get; set; }
    }

    [Verb("debugui", HelpText = "Show each window, one after another.")]
    public class DebugUiOptions : OptionsBase
    {
    }
}
