/*
 * Shapes for JSON replies: a list of servers and a version record. JsonPropertyName maps the
 * lowercase keys, and initializers make absent strings empty rather than null.
 */
using System.Text.Json.Serialization;

namespace SmartDNS.Models;

public sealed class ServerListResponse
{
    [JsonPropertyName("servers")]
    public List<DnsServer> Servers { get; set; } = new();
}

public sealed class AppVersionResponse
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = "";

    [JsonPropertyName("build")]
    public string Build { get; set; } = "";

    [JsonPropertyName("required")]
    public bool Required { get; set; }

    [JsonPropertyName("url")]
    public string Url { get; set; } = "";

    [JsonPropertyName("notes")]
    public string Notes { get; set; } = "";
}
