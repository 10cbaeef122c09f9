/*
 * Copies the running Update.exe over the path given on the command line, overwriting any file
 * there, and returns 0.
 */
using System.IO;
using System.Threading.Tasks;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    public class UpdateSelfJob : BaseJob
    {
        public override Task<int> Run(OptionsBase options)
        {
            File.Copy(Helper.UpdateExePath, ((UpdateSelfOptions) options).Path, true);
            return Task.FromResult(0);
        }
    }
}
