/*
 * One DNS server as read from JSON, with an online flag derived from its status text.
 */
using System.Text.Json.Serialization;

namespace SmartDNS.Models;

public sealed class DnsServer
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("location")]
    public string Location { get; set; } = "";

    [JsonPropertyName("ipv4")]
    public string IPv4 { get; set; } = "";

    [JsonPropertyName("ipv6")]
    public string IPv6 { get; set; } = "";

    [JsonPropertyName("latency")]
    public int Latency { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; } = "";

    /// <summary>
    /// The match ignores case, so "Online" or "ONLINE" counts. Any other text, or a null status,
    /// gives false.
    /// </summary>
    public bool IsOnline => Status?.Equals("online", StringComparison.OrdinalIgnoreCase) == true;
}
