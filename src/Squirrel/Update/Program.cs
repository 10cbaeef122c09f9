/*
 * Entry point of Update.exe. It sets up file logging, builds the service provider and runs the
 * verb through IUpdateCommandLineParser. Main turns any exception into exit code -1 and always
 * flushes the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonContracts;
using CommonContracts.Settings;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using Squirrel.Update.Contracts;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Jobs;
using Squirrel.Update.Interfaces.UpdateProcess;
using Squirrel.Update.Services;
using Squirrel.Update.UI;

namespace Squirrel.Update
{
    internal static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [STAThread]
        private static int Main(string[] args)
        {
            // Configured before anything else so that failures in building the services are logged
            // to Update.log next to the exe.
            LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteToFile(Path.Combine(Helper.UpdateExeDirectory, "Update.log")));
            try
            {
                // Main cannot be async under STAThread here, so it blocks on the task. The dummy
                // modificator leaves the registrations as they are.
                return Run(ConfigureServices(new DummyDiModificator()), args).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Update.exe failed: " + string.Join(" ", args));
                return -1;
            }
            finally
            {
                // Runs on every exit path, so buffered log entries are written before the process
                // ends.
                LogManager.Shutdown();
            }
        }

        /// <summary>
        /// Registers every service and job, then lets the modificator change the registrations.
        /// </summary>
        internal static ServiceProvider ConfigureServices(IDiModificator diModificator)
        {
            var services = new ServiceCollection();
            // The factory runs on the first resolve, so a missing or bad appsettings.json only
            // fails a job that asks for IAppSettings.
            services.AddSingleton<IAppSettings>(_ => AppSettings.Load(Path.Combine(Helper.UpdateExeDirectory, "appsettings.json")));
            services.AddSingleton<IUiController, UiController>();
            services.AddSingleton<IMetricsService, MetricsService>();
            services.AddSingleton<IUpdateStorage, UpdateStorage>();
            services.AddSingleton<IUpdateCenter, UpdateCenter>();
            services.AddSingleton<IUpdateCommandLineParser, UpdateCommandLineParser>();
            // Each concrete IJob in the assembly is registered as transient, so each resolve
            // creates a new job with its own progress state.
            foreach (var job in typeof(Program).Assembly.GetTypes().Where(t => typeof(IJob).IsAssignableFrom(t) && !t.IsAbstract))
                services.AddTransient(job);

            // Runs after every default registration, so a later registration of the same service
            // wins when that service is resolved singly.
            diModificator.Modify(services);
            // Also kept in the static DiConfiguration.ServiceProvider, which WebInstallJob reads
            // to get IAppSettings.
            DiConfiguration.ServiceProvider = services.BuildServiceProvider();
            return DiConfiguration.ServiceProvider;
        }

        /// <summary>
        /// Runs the verb's job; the exit code is the job's result, 0 when no job ran.
        /// </summary>
        internal static async Task<int> Run(IServiceProvider provider, string[] args)
        {
            var task = provider.GetRequiredService<IUpdateCommandLineParser>().ParseAndExecuteVerb(args);
            await task.ConfigureAwait(false);
            // The await has completed the task, so Result does not block. A plain Task gives 0.
            return task is Task<int> job ? job.Result : 0;
        }
    }
}
