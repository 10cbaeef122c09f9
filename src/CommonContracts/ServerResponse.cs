/*
 * Server reply read from the JSON keys status, data and cookie, with the data kept as a raw
 * string.
 */
using System.Text.Json.Serialization;

namespace CommonContracts;

internal class ServerResponse
{
    [JsonPropertyName("status")] public int StatusCode { get; set; }

    [JsonPropertyName("data")] public string Content { get; set; }

    [JsonPropertyName("cookie")] public string Cookie { get; set; }
}
