using System;
using System.Threading.Tasks;
using Squirrel.Update.Contracts.UpdateProcess;

namespace Squirrel.Update.Interfaces.UpdateProcess
{
    public interface IUpdateCenter
    {
        /// <summary>
        /// Unpacks the downloaded release into its app folder, reporting 0–100.
        /// </summary>
        Task ApplyUpdate(UpdateProcessData data, Action<int> progress);
    }
}
