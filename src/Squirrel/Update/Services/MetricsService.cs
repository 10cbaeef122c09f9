/*
 * Reports update and uninstall outcomes to the backend. Each public method packs its arguments
 * into an anonymous object and passes it, with an event name, to Send. Send returns at once when
 * the Metrics feature is off. Otherwise it serializes {"event": name, "data": {...}} with
 * System.Text.Json, so the data keys are the argument names, such as userId and durationMs. The
 * request carries the User-Agent that UserAgentCalculator builds from the same settings, and it
 * goes through one HttpClient that every instance shares.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CommonContracts;
using CommonContracts.Settings;
using NLog;

namespace Squirrel.Update.Services
{
    /// <summary>
    /// POSTs each event as JSON to the metrics API; a failed send is logged, never thrown.
    /// </summary>
    internal class MetricsService : IMetricsService
    {
        /// <summary>
        /// Static, so all sends share one client and its connection pool instead of opening a
        /// socket for each event.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IAppSettings appSettings;

        public MetricsService(IAppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public Task SendClientUpdateSucceeded(string userId, long durationMs, long downloadTimeMs, string version) =>
            Send("client_update_succeeded", new { userId, version, durationMs, downloadTimeMs });

        public Task SendClientUpdateFailed(string userId, string version, string error) =>
            Send("client_update_failed", new { userId, version, error });

        public Task SendClientUninstallSucceeded(string userId, string version) =>
            Send("client_uninstall_succeeded", new { userId, version });

        public Task SendClientUninstallFailed(string userId, string version, string error) =>
            Send("client_uninstall_failed", new { userId, version, error });

        private async Task Send(string eventName, object data)
        {
            // Checked on every call rather than in the constructor, and before anything is built,
            // so with metrics off no JSON or request is made.
            if (!appSettings.Features.Metrics)
                return;

            try
            {
                // Root and MetricsApi are joined with no separator added, so the slash between
                // host and path has to come from the settings themselves.
                var request = new HttpRequestMessage(HttpMethod.Post, appSettings.Main.Root + appSettings.Main.MetricsApi)
                {
                    Content = new StringContent(JsonSerializer.Serialize(new { @event = eventName, data }), Encoding.UTF8, "application/json"),
                };
                // TryAddWithoutValidation stores the string as given; the typed header parser
                // would throw on a value that is not a valid product list, which would end the
                // send here.
                request.Headers.TryAddWithoutValidation("User-Agent", UserAgentCalculator.GetUserAgent(appSettings));
                // A status outside 2xx becomes an HttpRequestException from
                // EnsureSuccessStatusCode and lands in the catch like a network failure; disposing
                // the response frees the connection, and ConfigureAwait(false) means the rest does
                // not need the caller's UI thread.
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                    response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to send metric " + eventName);
            }
        }
    }
}
