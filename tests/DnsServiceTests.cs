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

        var restored = DnsService.RestoreDns();
        Assert.True(restored.success, restored.message);
        Assert.False(DnsService.HasBackup());
        Assert.Empty(DnsService.GetAdapters().First().CurrentIPv6Dns);

        var again = DnsService.RestoreDns();
        Assert.False(again.success);
        Assert.StartsWith("No backup found", again.message);
    }

    [Fact]
    public void Apply_RefusesAnAddressThatIsNotAnIp()
    {
        var applied = DnsService.ApplySmartDns("203.0.113.10; del", "203.0.113.11", "", "");
        Assert.False(applied.success);
        Assert.Contains("invalid IPv4 DNS server address", applied.message);
    }
}
