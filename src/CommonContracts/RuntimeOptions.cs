/*
 * Groups two executable descriptions read from the JSON keys runonce and abyss_runtime.
 */
using System.Text.Json.Serialization;
using CommonContracts.Settings;

namespace CommonContracts;

internal class RuntimeOptions
{
    [JsonPropertyName("runonce")]
    public ExeRuntime RunOnce { get; set; }

    [JsonPropertyName("abyss_runtime")]
    public ExeRuntime AbyssRuntime { get; set; }
}
