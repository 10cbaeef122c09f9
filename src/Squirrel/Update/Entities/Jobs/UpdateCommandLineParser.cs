/*
 * Turns a command line into one job run: CommandLineParser matches the verb among thirteen option
 * types, builds that options object, and MapResult hands it to the job injected for that verb. The
 * jobs arrive once through the constructor and sit in read-only fields, so every call reuses the
 * same instances. A failed parse goes to the last delegate, which logs the errors instead of
 * running a job. The returned task is the chosen job's own task, so awaiting it waits for that job
 * to finish.
 */
using System;
using System.Threading.Tasks;
using CommandLine;
using NLog;

namespace Squirrel.Update.Entities.Jobs
{
    public class UpdateCommandLineParser : IUpdateCommandLineParser
    {
        private readonly IJob webInstallJob;
        private readonly IJob installJob;
        private readonly IJob uninstallJob;
        private readonly IJob downloadJob;
        private readonly IJob updateJob;
        private readonly IJob checkForUpdateJob;
        private readonly IJob updateSelfJob;
        private readonly IJob shortcutJob;
        private readonly IJob deshortcutJob;
        private readonly IJob processStartJob;
        private readonly IJob processStartAndWaitJob;
        private readonly FormDebugJob formDebugJob;

        /// <summary>
        /// The constructor fills this with ReleasifyJobWithExtendedDeltaProvider, so the releasify
        /// verb runs that job.
        /// </summary>
        private readonly IJob releasifyJob;

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Parameters are concrete job classes, so whoever builds this parser must supply each one
        /// by class, while most fields keep them only as IJob.
        /// </summary>
        public UpdateCommandLineParser(
            WebInstallJob webInstallJob,
            InstallJob installJob,
            UninstallJob uninstallJob,
            DownloadJob downloadJob,
            UpdateJob updateJob,
            CheckForUpdateJob checkForUpdateJob,
            UpdateSelfJob updateSelfJob,
            ShortcutJob shortcutJob,
            DeshortcutJob deshortcutJob,
            ProcessStartJob processStartJob,
            ProcessStartAndWaitJob processStartAndWaitJob,
            FormDebugJob formDebugJob,
            ReleasifyJobWithExtendedDeltaProvider releasifyJob)
        {
            this.webInstallJob = webInstallJob;
            this.installJob = installJob;
            this.uninstallJob = uninstallJob;
            this.downloadJob = downloadJob;
            this.updateJob = updateJob;
            this.checkForUpdateJob = checkForUpdateJob;
            this.updateSelfJob = updateSelfJob;
            this.shortcutJob = shortcutJob;
            this.deshortcutJob = deshortcutJob;
            this.processStartJob = processStartJob;
            this.processStartAndWaitJob = processStartAndWaitJob;
            this.formDebugJob = formDebugJob;
            this.releasifyJob = releasifyJob;
        }
        public Task ParseAndExecuteVerb(string[] args)
        {
            // MapResult's delegates are positional: the nth lambda handles the nth type in these
            // lists. A new verb needs its options type in both lists, at the same place, and a
            // lambda at that place. For example, an update verb parses into UpdateOptions and
            // reaches updateJob.Run. Parser.Default also writes help and error text to the console
            // on its own.
            return Parser.Default.ParseArguments<
                    Verbs.CheckForUpdateOptions,
                    Verbs.DeshortcutOptions,
                    Verbs.DownloadOptions,
                    Verbs.InstallOptions,
                    Verbs.ProcessStartOptions,
                    Verbs.ProcessStartAndWaitOptions,
                    Verbs.ReleasifyOptions,
                    Verbs.ShortcutOptions,
                    Verbs.UninstallOptions,
                    Verbs.UpdateOptions,
                    Verbs.UpdateSelfOptions,
                    Verbs.WebInstallOptions,
                    Verbs.DebugUiOptions
                >(args)
                .MapResult<
                    Verbs.CheckForUpdateOptions,
                    Verbs.DeshortcutOptions,
                    Verbs.DownloadOptions,
                    Verbs.InstallOptions,
                    Verbs.ProcessStartOptions,
                    Verbs.ProcessStartAndWaitOptions,
                    Verbs.ReleasifyOptions,
                    Verbs.ShortcutOptions,
                    Verbs.UninstallOptions,
                    Verbs.UpdateOptions,
                    Verbs.UpdateSelfOptions,
                    Verbs.WebInstallOptions,
                    Verbs.DebugUiOptions,
                    Task>(
                    (Verbs.CheckForUpdateOptions options) =>
                    {
                        // Each job returns Task<int>, but this method is typed Task, so the job's
                        // integer result never reaches the caller.
                        return checkForUpdateJob.Run(options);
                    },
                    (Verbs.DeshortcutOptions options) =>
                    {
                        return deshortcutJob.Run(options);
                    },
                    (Verbs.DownloadOptions options) =>
                    {
                        return downloadJob.Run(options);
                    },
                    (Verbs.InstallOptions options) =>
                    {
                        return installJob.Run(options);
                    },
                    (Verbs.ProcessStartOptions options) =>
                    {
                        return processStartJob.Run(options);
                    },
                    (Verbs.ProcessStartAndWaitOptions options) =>
                    {
                        return processStartAndWaitJob.Run(options);
                    },
                    (Verbs.ReleasifyOptions options) =>
                    {
                        // Despite the ReleasifyOptions verb, this runs the extended-delta
                        // releasify job stored in releasifyJob.
                        return releasifyJob.Run(options);
                    },
                    (Verbs.ShortcutOptions options) =>
                    {
                        return shortcutJob.Run(options);
                    },
                    (Verbs.UninstallOptions options) =>
                    {
                        return uninstallJob.Run(options);
                    },
                    (Verbs.UpdateOptions options) =>
                    {
                        return updateJob.Run(options);
                    },
                    (Verbs.UpdateSelfOptions options) =>
                    {
                        return updateSelfJob.Run(options);
                    },
                    (Verbs.WebInstallOptions options) =>
                    {
                        return webInstallJob.Run(options);
                    },
                    (Verbs.DebugUiOptions options) =>
                    {
                        // The DebugUiOptions verb maps to formDebugJob, the one job held as its
                        // concrete class rather than IJob.
                        return formDebugJob.Run(options);
                    },
                    (errors) =>
                    {
                        // A null error list ends the call with an already completed task and logs
                        // nothing.
                        if(errors == null)
                        {
                            return Task.CompletedTask;
                        }

                        // In CommandLineParser, requests for help or version also arrive here as
                        // errors, so they are logged like real argument mistakes.
                        foreach (var error in errors)
                        {
                            string text = $"Argument error: Tag {error.Tag} Type: {error.GetType()}";
                            // Only token errors carry the offending input. For example, an unknown
                            // option yields an UnknownOptionError, which is a TokenError, so its
                            // token is appended after the tag and type.
                            if (error is TokenError tokenError)
                            {
                                text += $" Token: {tokenError.Token}";
                            }
                            Logger.Error(text);
                        }
                        // A Task<int> holding 0 is returned as a plain Task, so the caller sees a
                        // successful completion even after argument errors; the failure shows only
                        // in the log.
                        return Task.FromResult(0);
                    }
            );
        }
    }
}
