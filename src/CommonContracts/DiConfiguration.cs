/*
 * Holds one static, settable service provider, which stays null until code assigns it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace CommonContracts
{
    internal static class DiConfiguration
    {
        public static ServiceProvider ServiceProvider { get; set; }
    }
}
