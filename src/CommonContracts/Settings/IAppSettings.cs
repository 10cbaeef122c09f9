/*
 * Defines the application settings as a read-only interface over five sections and a class that
 * loads them from a JSON file. Each section class sets its own defaults, in property initializers
 * or, for RuntimeSettings, in a constructor. Deserialization overwrites only the values that
 * appear in the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace CommonContracts.Settings
{
    /// <summary>
    /// Exposes each section as a getter only; AppSettings adds setters so the JSON deserializer can
    /// assign them.
    /// </summary>
    internal interface IAppSettings
    {
        Features Features { get; }
        MainSettings Main { get; }
        RuntimeSettings Runtime { get; }
        SelfUpdateSettings SelfUpdate { get; }
        UiSettings Ui { get; }
    }

    /// <summary>
    /// Settings read from a JSON file; a missing file, or a section missing from it, keeps the
    /// defaults.
    /// </summary>
    internal class AppSettings : IAppSettings
    {
        public Features Features { get; set; } = new Features();
        public MainSettings Main { get; set; } = new MainSettings();
        public RuntimeSettings Runtime { get; set; } = new RuntimeSettings();
        public SelfUpdateSettings SelfUpdate { get; set; } = new SelfUpdateSettings();
        public UiSettings Ui { get; set; } = new UiSettings();

        public static AppSettings Load(string path)
        {
            // Uses the default serializer options, so JSON property names must match these names
            // case-sensitively, and malformed JSON throws a JsonException.
            return File.Exists(path) ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) : new AppSettings();
        }
    }

    internal class AutologinSettings
    {
        public bool Enabled { get; set; }
        public string Email { get; set; } = "";
        public string Password { get; set; } = "";
        public string MasterKey { get; set; } = "";
    }

    internal class DebugSettings
    {
        public string CustomGameName { get; set; }
        public string CustomGameExe { get; set; }
        public string CustomGameArgs { get; set; }
        public string CustomGameUuid64 { get; set; }
        public string Sid { get; set; }
    }

    internal class Extensions
    {
        public bool Enabled { get; set; }
    }

    internal class Features
    {
        /// <summary>
        /// DeleteCookies, IPC, Metrics, StartWithLocalizedUrl and CheckClientForMandatoryUpdate
        /// default to true; the arrays and the dictionary stay null unless the file sets them.
        /// </summary>
        public bool DeleteCookies { get; set; } = true;
        public bool DevBuild { get; set; }
        public bool IPC { get; set; } = true;
        public bool Metrics { get; set; } = true;
        public string[] SocialWhitelistDomains { get; set; }
        public string[] ReferrerWhitelistDomains { get; set; }
        public bool StartWithLocalizedUrl { get; set; } = true;
        public Dictionary<string, PopupSpec> PopupWhitelistDomains { get; set; }
        public string[] StrongInDefaultBrowserUrls { get; set; }
        public bool CheckClientForMandatoryUpdate { get; set; } = true;
        /// <summary>
        /// UserAgentCalculator uses this as a format string, where {0} receives the application
        /// name and version.
        /// </summary>
        public string UserAgentAdditionalInfo { get; set; } = string.Empty;
    }

    internal class GamesSettings
    {
        public bool SendParametersToCommandLine { get; set; }
        public string DefaultGamesDirectory { get; set; } = @"C://AbyssGames";
    }

    internal class IpcSettings
    {
        public int DelayHeartbeat { get; set; } = 15000;
        /// <summary>
        /// Defaults to Constants.DefaultIpcPort, which is 8841.
        /// </summary>
        public int IpcPort { get; set; } = Constants.DefaultIpcPort;
    }

    internal class MainSettings
    {
        public string DistributionApi { get; set; } = "api/v1/distribution";
        /// <summary>
        /// The relative API paths have no leading slash and the websocket URIs append straight to
        /// this value, so Root needs its trailing slash.
        /// </summary>
        public string Root { get; set; } = "https://api.vendor.example/";

        public string WebApi { get; set; } = "api/v1/web";
        public string S2CApi { get; set; } = "api/v1/s2c/gamesessions";
        public string MetricsApi { get; set; } = "api/v1/metrics";

        /// <summary>
        /// Declared as object, so a value read from JSON arrives as a JsonElement rather than a
        /// string.
        /// </summary>
        public object BdsApi { get; set; } = "api/v1/bds";

        /// <summary>
        /// Swaps the scheme prefix so that http becomes ws and https becomes wss; the first Replace
        /// cannot match an https prefix, so the two calls do not interfere.
        /// </summary>
        public string WebsocketRoot => Root.Replace("http://", "ws://").Replace("https://", "wss://");
        /// <summary>
        /// Computed on each read and not settable, so the deserializer ignores it and it always
        /// follows the current Root.
        /// </summary>
        public string ClientWebsocketUri => WebsocketRoot + "ws/web";
        public string ChatWebsocketUri => WebsocketRoot + "ws/chat";

        public string PingAddress { get; set; } = "8.8.8.8"; //Google
        public string WgetPingAddress { get; set; } = "http://google.com/generate_204";
        /// <summary>
        /// 3000 ms is three seconds.
        /// </summary>
        public TimeSpan PingDelayPeriod { get; set; } = TimeSpan.FromMilliseconds(3000);
    }

    internal class RuntimeSettings
    {
        /// <summary>
        /// Deserialization runs this constructor too, so values in the file replace these; if
        /// MainModule is null, AppExe, AppFolder and Version stay null.
        /// </summary>
        public RuntimeSettings()
        {
            var module = Process.GetCurrentProcess().MainModule;
            if (module != null)
            {
                AppExe = module.FileName;
                AppFolder = Path.GetDirectoryName(AppExe);
                // Version comes from the assembly that holds this code, which need not be the
                // process's main executable.
                Version = Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public string MutexName { get; set; }
        public string UriNamespace { get; set; }
      
        public string AppExe { get; set; }
        public Version Version { get; set; }
        public string AppFolder { get; set; }
        public bool ShowDebugContextMenu { get; set; }
        public bool ParticipateInBeta { get; set; }
        public bool CheckForUpdates { get; set; } = true;

        /// <summary>
        /// Defaults to three hours.
        /// </summary>
        public TimeSpan CheckForUpdatesPeriod { get; set; } = TimeSpan.FromHours(3);

        public string Uri { get; set; }
       
        /// <summary>
        /// 1800000 ms is 30 minutes.
        /// </summary>
        public int RefreshInterval { get; set; } = 1800000; // Milliseconds
        public int RefreshAtMinutes { get; set; } = 3; // Minutes

        public string CookieDomainOverride { get; set; }
        /// <summary>
        /// Defaults to 0, unlike IpcSettings.IpcPort, which starts at the default IPC port.
        /// </summary>
        public int IpcPort { get; set; }
        public string Build { get; set; } = "base";
    }

    internal class SelfUpdateSettings
    {
        public string FakeNewVersion { get; set; }
        public string CdnUrl { get; set; } = "https://api.vendor.example/api/v1/distribution/installer/stable";
    }

    internal class UiSettings
    {
        public bool DropCache { get; set; }
        /// <summary>
        /// RunApp is the only UI flag that defaults to true; the name and folder strings stay null
        /// unless set.
        /// </summary>
        public bool RunApp { get; set; } = true;
        public string ApplicationName { get; set; }
        public string AppHomeFolderName { get; set; }
        public string ObsoleteApplicationName { get; set; }
        public string FrontendEndpoint { get; set; } = "https://portal.vendor.example/";
    }
}
