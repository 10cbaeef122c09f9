using System.Threading.Tasks;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// Handles one verb; the result is the exit code of Update.exe.
    /// </summary>
    public interface IJob
    {
        Task<int> Run(OptionsBase options);
    }

    public interface IUpdateCommandLineParser
    {
        Task ParseAndExecuteVerb(string[] args);
    }
}
