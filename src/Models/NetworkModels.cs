/*
 * Describes network adapters with their current DNS addresses, and a backup record that keeps each
 * adapter's IPv4 and IPv6 DNS lists with a creation time and app version.
 */
namespace SmartDNS.Models;

public sealed class NetworkAdapterInfo
{
    public string InterfaceName { get; set; } = "";
    public string Description { get; set; } = "";
    public bool IsActive { get; set; }
    /// <summary>
    /// Defaults to an empty array rather than null, so callers can enumerate it without a null
    /// check.
    /// </summary>
    public string[] CurrentIPv4Dns { get; set; } = Array.Empty<string>();
    public string[] CurrentIPv6Dns { get; set; } = Array.Empty<string>();
    public bool HasSmartDns { get; set; }
}

public sealed class DnsBackup
{
    /// <summary>
    /// Stamped in UTC when the object is constructed.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string AppVersion { get; set; } = "";
    public List<AdapterDnsBackup> Adapters { get; set; } = new();
}

public sealed class AdapterDnsBackup
{
    public string InterfaceName { get; set; } = "";
    public string Description { get; set; } = "";
    public string[] IPv4Dns { get; set; } = Array.Empty<string>();
    public string[] IPv6Dns { get; set; } = Array.Empty<string>();
}
