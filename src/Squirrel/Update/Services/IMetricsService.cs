/*
 * Declares the update and uninstall metric calls. Each is async and takes a user id and a version;
 * the failure calls add an error text, and the update-success call adds durations in milliseconds.
 */
using System.Threading.Tasks;

namespace Squirrel.Update.Services
{
    public interface IMetricsService
    {
        Task SendClientUpdateSucceeded(string userId, long durationMs, long downloadTimeMs, string version);

        Task SendClientUpdateFailed(string userId, string version, string error);

        Task SendClientUninstallSucceeded(string userId, string version);

        Task SendClientUninstallFailed(string userId, string version, string error);
    }
}
