/*
 * Starts the process from ProcessStartOptions with its arguments, letting the options' ShouldWait
 * fill the helper's third argument, and completes with 0 once that call returns.
 */
using System.Threading.Tasks;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    public class ProcessStartJob : BaseJob
    {
        public override Task<int> Run(OptionsBase options)
        {
            var opts = (ProcessStartOptions) options;
            Helper.ProcessStart(opts.ProcessStart, opts.ProcessStartArgs, opts.ShouldWait);
            return Task.FromResult(0);
        }
    }
}
