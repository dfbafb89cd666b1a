using SmartDNS.Services;
using Xunit;

namespace SmartDNS.Tests;

public class UpdateServiceTests
{
    // The update banner shows only when IsNewer holds, so each branch of the rule is checked here.
    [Fact]
    public void IsNewer_IsTrueOnlyForAStrictlyNewerParseableVersion()
    {
        Assert.True(UpdateService.IsNewer("0.1.015", "0.1.014"));
        Assert.True(UpdateService.IsNewer("v0.2.0", "0.1.014"));
        Assert.True(UpdateService.IsNewer("0.1.20", "0.1.014"));
        Assert.False(UpdateService.IsNewer("v0.1.14", "0.1.014"));
        Assert.False(UpdateService.IsNewer("0.1.013", "0.1.014"));
        Assert.False(UpdateService.IsNewer("latest", "0.1.014"));
        Assert.False(UpdateService.IsNewer("", "0.1.014"));
    }
}
