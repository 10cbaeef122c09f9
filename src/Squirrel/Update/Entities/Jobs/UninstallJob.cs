/*
 * Asks the user to confirm removal, then fully uninstalls the app named by
 * Helper.GetAppNameFromDirectory and reports success or failure to the metrics service. On success
 * it shows a success form and re-registers the URI scheme so that it points at update.exe beside
 * the entry assembly. Run sets the order of these steps, and Uninstall and GetUpdateLocation are
 * static helpers it calls.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using CommonContracts.Responses;
using Microsoft.Win32;
using NLog;
using NuGet;
using Squirrel.Update.Contracts;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;
using Squirrel.Update.Resources;
using Squirrel.Update.Services;
using Squirrel.Update.UI;
using Squirrel.Update.Utils.WindowsApi;

namespace Squirrel.Update.Entities.Jobs
{
    public class UninstallJob : BaseJob
    {
        private readonly IUiController guiController;

        private readonly IMetricsService metricsService;

        private readonly IUpdateStorage updateStorage;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public UninstallJob(IUiController guiController, IMetricsService metricsService, IUpdateStorage updateStorage)
        {
            this.guiController = guiController;
            this.metricsService = metricsService;
            this.updateStorage = updateStorage;
        }

        public override async Task<int> Run(OptionsBase options)
        {
            // The user is read before the dialog so that both metric calls can carry its Id; if
            // there is no stored user, the Id sent is null.
            var userData = updateStorage.LastAuthenticatedUserStorage.Get();
            var uninstallSettings = await guiController.OpenUninstallConfirmForm();
            // Declining returns 0 without uninstalling or sending any metric.
            if (!uninstallSettings.DoUninstall)
                return 0;

            // Declared outside the try block so the failure metric can include the version when
            // Uninstall succeeded but a later step threw; if Uninstall itself throws, the version
            // stays null.
            SemanticVersion version = null;

            try
            {
                version = await Uninstall();
                await metricsService.SendClientUninstallSucceeded(userData?.Id, version?.Version?.ToString());
                await guiController.OpenUninstallSuccessForm();

                var updateLocation = GetUpdateLocation();

                Logger.Info("Update location : " + updateLocation + " ");
                if (!string.IsNullOrEmpty(updateLocation))
                {
                    // Registers under the current-user hive, with the update.exe path and a
                    // webinstall argument template in which %1 is the invoked URI.
                    UriHelper.RegisterUriScheme(Registry.CurrentUser, Assets.UriNamespace, updateLocation, Assets.FriendlyName,
                   "\" \"webinstall\" \"-u %1\"");
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught and turned into exit code -1. This includes exceptions
                // thrown after the success metric, so one run can send both metrics.
                Logger.Error(ex);
                await metricsService.SendClientUninstallFailed(userData?.Id, version?.Version?.ToString(), ex.Message);
                return -1;
            }

            return 0;
        }

        private static async Task<SemanticVersion> Uninstall(string appName = null)
        {
            Logger.Info("Starting uninstall for app: " + appName);
            // A caller-supplied name wins, but Run passes none, so the name comes from
            // Helper.GetAppNameFromDirectory.
            appName = appName ?? Helper.GetAppNameFromDirectory();

            // No update URL or root directory is given; the using block disposes the manager only
            // after the uninstaller registry entry is removed, and the version from FullUninstall
            // becomes Run's metric version.
            using (var mgr = new UpdateManager(string.Empty, appName, null))
            {
                var ret = await mgr.FullUninstall();
                mgr.RemoveUninstallerRegistryEntry();
                return ret;
            }
        }

        private static string GetUpdateLocation()
        {
            var thisAssembly = Assembly.GetEntryAssembly();
            var location = string.Empty;

            // With no entry assembly, for example when called from unmanaged code, an empty string
            // is returned and Run skips the URI registration.
            if (thisAssembly == null)
                return location;

            location = System.IO.Path.GetDirectoryName(thisAssembly.Location);
            if (!string.IsNullOrEmpty(location))
            {
                location = System.IO.Path.Combine(location, "update.exe");
            }

            return location;
        }
    }
}
