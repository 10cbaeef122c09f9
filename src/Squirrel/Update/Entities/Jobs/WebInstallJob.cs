using System.Threading.Tasks;
using CommonContracts;
using CommonContracts.Settings;
using Microsoft.Extensions.DependencyInjection;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;
using Squirrel.Update.Interfaces.UpdateProcess;
using Squirrel.Update.Resources;
using Squirrel.Update.UI;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// Handles the links of the app's URI scheme: installs from the download location of the
    /// settings, then opens the link in the installed app.
    /// </summary>
    public class WebInstallJob : InstallJob
    {
        public WebInstallJob(IUiController uiController, IUpdateCenter updateCenter) : base(uiController, updateCenter)
        {
        }

        public override async Task<int> Run(OptionsBase options)
        {
            // The scheme's command passes "-u %1" as one argument, so the link comes with a leading space.
            var link = ((WebInstallOptions) options).Link.Trim();
            // IAppSettings is internal to CommonContracts, so this public job takes it from the provider.
            var settings = DiConfiguration.ServiceProvider.GetRequiredService<IAppSettings>();
            var rootDirectory = await Install(settings.SelfUpdate.CdnUrl, null, null, false).ConfigureAwait(false);
            if (rootDirectory == null)
                return -1;

            Helper.ProcessStart(Assets.ExeName, link, false, rootDirectory);
            return 0;
        }
    }
}
