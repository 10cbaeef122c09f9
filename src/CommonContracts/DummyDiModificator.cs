using CommonContracts.DistributionApi;
using CommonContracts.Game;
using CommonContracts.GameFinder;
using CommonContracts.GameRunner;
using CommonContracts.Http;
using CommonContracts.ProcessesMonitoring;
using CommonContracts.SelfUpdate;
using CommonContracts.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace CommonContracts;

/// <summary>
/// No-op modifier used where an IDiModificator is required but the registrations must stay as they
/// are.
/// </summary>
internal class DummyDiModificator : IDiModificator
{
    /// <summary>
    /// Intentionally adds or replaces nothing.
    /// </summary>
    public void Modify(IServiceCollection serviceCollection)
    {
    }
}
