using SmartDNS.Services;
using Xunit;

namespace SmartDNS.Tests;

public class DnsServiceTests : IDisposable
{
    private readonly string _tmp = Directory.CreateTempSubdirectory("smartdns-").FullName;

    public void Dispose() => Directory.Delete(_tmp, recursive: true);

    // netsh is the stand-in in stubs/, keeping its lists in a fresh folder, and the backup goes to
    // a fresh XDG_CONFIG_HOME, which must exist or GetFolderPath gives an empty string.
    public DnsServiceTests()
    {
        var config = Directory.CreateDirectory(Path.Combine(_tmp, "config")).FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        Environment.SetEnvironmentVariable("NETSH_STUB_DIR",  Path.Combine(_tmp, "netsh"));
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        if (!path.StartsWith(Repo.Dir("stubs")))
            Environment.SetEnvironmentVariable("PATH", Repo.Dir("stubs") + ":" + path);
    }

    [Fact]
    public void Apply_BacksUpAndSetsEveryAdapter_ThenRestorePutsTheOldDnsBack()
    {
        var applied = DnsService.ApplySmartDns("203.0.113.10", "203.0.113.11", "2001:db8::10", "2001:db8::11");
        Assert.True(applied.success, applied.message);
        Assert.True(DnsService.HasBackup());
        var adapter = DnsService.GetAdapters().First();
        Assert.True(adapter.HasSmartDns);
        Assert.Equal(new[] { "2001:db8::10", "2001:db8::11" }, adapter.CurrentIPv6Dns);
        // A second apply before the restore must not save SmartDNS's servers as the old DNS.
        Assert.True(DnsService.ApplySmartDns("203.0.113.11", "203.0.113.10", "2001:db8::11", "2001:db8::10").success);

        var restored = DnsService.RestoreDns();
        Assert.True(restored.success, restored.message);
        Assert.False(DnsService.HasBackup());
        Assert.Empty(DnsService.GetAdapters().First().CurrentIPv6Dns);

        var again = DnsService.RestoreDns();
        Assert.False(again.success);
        Assert.StartsWith("No backup found", again.message);
    }

    [Fact]
    public void Restore_KeepsTheBackupWhenNetshFailsForAnAdapter()
    {
        // An adapter removed since the backup was saved is one that netsh can't find.
        var backup = Directory.CreateDirectory(Path.Combine(_tmp, "config", "SmartDNS")).FullName;
        File.WriteAllText(Path.Combine(backup, "dns_backup.json"),
            """{"Adapters":[{"InterfaceName":"gone0","IPv4Dns":["192.0.2.1"]}]}""");
        Assert.False(DnsService.RestoreDns().success);
        Assert.True(DnsService.HasBackup());
    }

    [Fact]
    public void Apply_RefusesAnAddressThatIsNotAnIp()
    {
        var applied = DnsService.ApplySmartDns("203.0.113.10; del", "203.0.113.11", "", "");
        Assert.False(applied.success);
        Assert.Contains("invalid IPv4 DNS server address", applied.message);
    }
}
