/*
 * Switches the DNS servers of every adapter returned by GetAdapters by running netsh, and undoes
 * the change from a JSON backup in the user's AppData. ApplySmartDns records the adapters' current
 * servers the first time, then sets primary and optional secondary addresses on each adapter.
 * RestoreDns replays that record and falls back to DHCP for any address family that had no servers
 * recorded. The backup file is the only state shared by the two: HasBackup reports whether it
 * exists, and it is deleted only after a restore with no errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using SmartDNS.Models;

namespace SmartDNS.Services
{
    public static partial class DnsService
    {
        private static readonly JsonSerializerOptions _json = new() { WriteIndented = true };
        private static string BackupPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "SmartDNS", "dns_backup.json");

        // ─── Apply SmartDNS ──────────────────────────────────────────────────────
        public static (bool success, string message) ApplySmartDns(
            string primaryV4, string secondaryV4,
            string primaryV6, string secondaryV6)
        {
            var adapters = GetAdapters();
            if (adapters.Count == 0)
                return (false, "No active network adapters found.");

            // The backup is written before any adapter changes, so a restore can still run if
            // applying fails partway; one already on file is kept, as a second apply would save
            // SmartDNS's own servers over the old DNS.
            if (!HasBackup()) BackupCurrentDns(adapters);

            var errors = new List<string>();
            // Every adapter is tried even after one fails, and each error is prefixed with the
            // adapter's description. A partial apply returns false with the joined errors while
            // the adapters that succeeded stay changed.
            foreach (var a in adapters)
            {
                var r = SetIPv4Dns(a.InterfaceName, primaryV4, secondaryV4);
                if (!r.ok) errors.Add($"{a.Description}: {r.msg}");

                // IPv6 is changed only when a primary IPv6 address is given; a blank one leaves
                // each adapter's IPv6 DNS as it was. A blank secondary in either family just skips
                // the second address.
                if (!string.IsNullOrWhiteSpace(primaryV6))
                {
                    var r6 = SetIPv6Dns(a.InterfaceName, primaryV6, secondaryV6);
                    if (!r6.ok) errors.Add($"{a.Description} IPv6: {r6.msg}");
                }
            }

            return errors.Count == 0
                ? (true, $"SmartDNS applied to {adapters.Count} adapter(s).")
                : (false, string.Join("\n", errors));
        }

        // ─── Restore ─────────────────────────────────────────────────────────────
        public static (bool success, string message) RestoreDns()
        {
            if (!File.Exists(BackupPath))
                return (false, "No backup found. DNS was not previously changed by SmartDNS.");

            try
            {
                // Default options make property names case-sensitive, so the names must match what
                // BackupCurrentDns wrote. A null result or an empty adapter list is treated as
                // corruption.
                var backup = JsonSerializer.Deserialize<DnsBackup>(File.ReadAllText(BackupPath));
                if (backup is null || backup.Adapters.Count == 0)
                    return (false, "Backup file is empty or corrupted.");

                var errors = new List<string>();
                foreach (var b in backup.Adapters)
                {
                    // An empty recorded list means the adapter had no servers to restore, so it
                    // goes back to DHCP; that netsh exit code is not checked, so a failed DHCP
                    // reset adds no error. Only the first two recorded servers are restored, so a
                    // third one is dropped.
                    if (b.IPv4Dns.Length == 0)
                        Run("netsh", $"interface ipv4 set dns name=\"{b.InterfaceName}\" source=dhcp");
                    else
                    {
                        var r = SetIPv4Dns(b.InterfaceName, b.IPv4Dns[0],
                            b.IPv4Dns.Length > 1 ? b.IPv4Dns[1] : null);
                        if (!r.ok) errors.Add(r.msg);
                    }

                    if (b.IPv6Dns.Length == 0)
                        Run("netsh", $"interface ipv6 set dns name=\"{b.InterfaceName}\" source=dhcp");
                    else
                    {
                        var r6 = SetIPv6Dns(b.InterfaceName, b.IPv6Dns[0],
                            b.IPv6Dns.Length > 1 ? b.IPv6Dns[1] : null);
                        if (!r6.ok) errors.Add(r6.msg);
                    }
                }

                // The backup is deleted only when every adapter was restored, so a failed restore
                // can be retried from it.
                if (errors.Count == 0) File.Delete(BackupPath);
                return errors.Count == 0
                    ? (true, $"Original DNS restored for {backup.Adapters.Count} adapter(s).")
                    : (false, string.Join("\n", errors));
            }
            catch (Exception ex) { return (false, $"Restore failed: {ex.Message}"); }
        }

        /// <summary>
        /// Checks only that the file exists, not that its contents are readable.
        /// </summary>
        public static bool HasBackup() => File.Exists(BackupPath);

        // ─── Private helpers ─────────────────────────────────────────────────────
        private static void BackupCurrentDns(List<NetworkAdapterInfo> adapters)
        {
            // Records the UTC time, the build number and each adapter's current IPv4 and IPv6
            // lists. Nothing here catches errors, so a failed write throws out of ApplySmartDns
            // before any adapter is changed.
            Directory.CreateDirectory(Path.GetDirectoryName(BackupPath)!);
            var backup = new DnsBackup
            {
                CreatedAt  = DateTime.UtcNow,
                AppVersion = App.BUILD_NUMBER,
                Adapters   = adapters.Select(a => new AdapterDnsBackup
                {
                    InterfaceName = a.InterfaceName,
                    Description   = a.Description,
                    IPv4Dns       = a.CurrentIPv4Dns,
                    IPv6Dns       = a.CurrentIPv6Dns,
                }).ToList()
            };
            File.WriteAllText(BackupPath, JsonSerializer.Serialize(backup, _json));
        }

        private static (bool ok, string msg) SetIPv4Dns(string ifName, string primary, string? secondary)
        {
            // Both addresses must parse as IP addresses before they go onto the netsh command
            // line. "set … static" replaces the list with the primary, then "add … index=2" places
            // the secondary second; if the primary step fails, the secondary is not tried.
            // validate=no tells netsh not to check that the server responds.
            if (!IsIpAddress(primary) || (!string.IsNullOrWhiteSpace(secondary) && !IsIpAddress(secondary)))
                return (false, "invalid IPv4 DNS server address");
            var r = Run("netsh", $"interface ipv4 set dns name=\"{ifName}\" static {primary} primary validate=no");
            if (r != 0) return (false, $"set primary IPv4 failed (exit {r})");
            if (!string.IsNullOrWhiteSpace(secondary))
            {
                var r2 = Run("netsh", $"interface ipv4 add dns name=\"{ifName}\" {secondary} index=2 validate=no");
                if (r2 != 0) return (false, $"set secondary IPv4 failed (exit {r2})");
            }
            return (true, "ok");
        }

        private static (bool ok, string msg) SetIPv6Dns(string ifName, string primary, string? secondary)
        {
            // Same steps as SetIPv4Dns, in netsh's ipv6 context.
            if (!IsIpAddress(primary) || (!string.IsNullOrWhiteSpace(secondary) && !IsIpAddress(secondary)))
                return (false, "invalid IPv6 DNS server address");
            var r = Run("netsh", $"interface ipv6 set dns name=\"{ifName}\" static {primary} primary validate=no");
            if (r != 0) return (false, $"set primary IPv6 failed (exit {r})");
            if (!string.IsNullOrWhiteSpace(secondary))
            {
                var r2 = Run("netsh", $"interface ipv6 add dns name=\"{ifName}\" {secondary} index=2 validate=no");
                if (r2 != 0) return (false, $"set secondary IPv6 failed (exit {r2})");
            }
            return (true, "ok");
        }

        private static string[] GetIPv6Dns(string ifName)
        {
            try
            {
                // Reads one interface's IPv6 DNS servers by parsing netsh text output; any failure
                // to start the process or read its output gives an empty array.
                var psi = new ProcessStartInfo("netsh",
                    $"interface ipv6 show dns name=\"{ifName}\"")
                { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
                using var proc = Process.Start(psi)!;
                var output = proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();

                var lines   = output.Split('\n');
                var servers = new List<string>();
                foreach (var line in lines)
                {
                    var t = line.Trim();
                    // A labelled line is split at its label's ": " and the address after it taken;
                    // a continuation line holds the address alone.
                    if (t.Contains(": "))
                    {
                        var parts = t.Split(": ");
                        if (parts.Length >= 2)
                        {
                            var ip = parts.Last().Trim();
                            if (IsIPv6(ip)) servers.Add(ip);
                        }
                    }
                    else if (IsIPv6(t)) servers.Add(t);
                }
                return servers.ToArray();
            }
            catch { return Array.Empty<string>(); }
        }

        /// <summary>
        /// Exact string comparison against five fixed address literals.
        /// </summary>
        private static bool IsSmartDnsIp(string ip) =>
            ip is "203.0.113.10" or "203.0.113.11" or "203.0.113.12"
               or "2001:db8::10" or "2001:db8::11";

        /// <summary>
        /// A text test, not a parse: any non-blank string with a colon and no slash passes, which
        /// rejects prefix notation with a slash.
        /// </summary>
        private static bool IsIPv6(string s) =>
            !string.IsNullOrWhiteSpace(s) && s.Contains(':') && !s.Contains('/');

        private static bool IsIpAddress(string? s) => IPAddress.TryParse(s, out _);

        /// <summary>
        /// Waits up to eight seconds. Output is redirected but never read; only the exit code is
        /// used. If the process has not exited by then, reading ExitCode throws and the catch
        /// returns -1, as it also does when the process cannot start.
        /// </summary>
        private static int Run(string exe, string args)
        {
            try
            {
                var psi = new ProcessStartInfo(exe, args)
                {
                    UseShellExecute        = false,
                    CreateNoWindow         = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError  = true,
                };
                using var p = Process.Start(psi)!;
                p.WaitForExit(8000);
                return p.ExitCode;
            }
            catch { return -1; }
        }
    }
}
