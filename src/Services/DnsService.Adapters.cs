/*
 * Builds a list of the network interfaces that are up and not loopback, each with its IPv4 DNS
 * servers from the system's IP properties and its IPv6 servers from GetIPv6Dns, and marks those
 * where any of these addresses passes IsSmartDnsIp.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SmartDNS.Models;

namespace SmartDNS.Services
{
    public static partial class DnsService
    {
        // ─── Adapters ────────────────────────────────────────────────────────────
        public static List<NetworkAdapterInfo> GetAdapters()
        {
            var adapters = new List<NetworkAdapterInfo>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only adapters that are up carry traffic, and loopback has no DNS to change.
                if (nic.OperationalStatus != OperationalStatus.Up ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                // Only IPv4 entries are kept from DnsAddresses, so IPv6 servers come solely from
                // the separate lookup below.
                var v4 = nic.GetIPProperties().DnsAddresses
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => a.ToString()).ToArray();
                // IPv6 servers are read from netsh, which reports the adapter's own list.
                var v6 = GetIPv6Dns(nic.Name);

                // IsActive is always true here because adapters that are down were skipped above.
                adapters.Add(new NetworkAdapterInfo
                {
                    InterfaceName  = nic.Name,
                    Description    = nic.Description,
                    IsActive       = true,
                    CurrentIPv4Dns = v4,
                    CurrentIPv6Dns = v6,
                    HasSmartDns    = v4.Concat(v6).Any(IsSmartDnsIp),
                });
            }
            // The list is empty when no interface qualifies.
            return adapters;
        }
    }
}
