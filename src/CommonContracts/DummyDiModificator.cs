/*
 * Implements IDiModificator with a Modify that leaves the given service collection unchanged.
 */
using CommonContracts.Game;
using CommonContracts.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace CommonContracts;

internal class DummyDiModificator : IDiModificator
{
    public void Modify(IServiceCollection serviceCollection)
    {
    }
}
