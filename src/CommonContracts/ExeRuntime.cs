/*
 * Describes an executable to run, with an enable flag and arguments, read from the JSON keys
 * enabled, exe and args.
 */
using System.Text.Json.Serialization;

namespace CommonContracts;

internal class ExeRuntime
{
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
    [JsonPropertyName("exe")]
    public string Exe { get; set; }
    [JsonPropertyName("args")]
    public string Args { get; set; }
}
