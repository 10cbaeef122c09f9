/*
 * Starts the process named in ProcessStartAndWaitOptions, passing true where ProcessStartJob
 * passes ShouldWait, and completes with 0 once the helper call returns.
 */
using System.Threading.Tasks;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    public class ProcessStartAndWaitJob : BaseJob
    {
        public override Task<int> Run(OptionsBase options)
        {
            var opts = (ProcessStartAndWaitOptions) options;
            Helper.ProcessStart(opts.ProcessStart, opts.ProcessStartArgs, true);
            return Task.FromResult(0);
        }
    }
}
