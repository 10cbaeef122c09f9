using Microsoft.Extensions.DependencyInjection;

namespace CommonContracts;

/// <summary>
/// Adds or replaces registrations after the program has registered its own services.
/// </summary>
internal interface IDiModificator
{
    void Modify(IServiceCollection serviceCollection);
}
