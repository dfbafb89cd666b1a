using SmartDNS.Services;
using Xunit;

namespace SmartDNS.Tests;

public class LegalTextTests
{
    // The licence gate and the two Settings buttons find these by suffix and show nothing
    // useful when they are missing.
    [Fact]
    public void Program_HoldsTheLicenceAndPrivacyTexts()
    {
        var asm = typeof(ApiService).Assembly;
        foreach (var suffix in new[] { "EULA.txt", "Privacy.txt" })
        {
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix));
            Assert.NotNull(name);
            using var reader = new StreamReader(asm.GetManifestResourceStream(name)!);
            Assert.False(string.IsNullOrWhiteSpace(reader.ReadToEnd()));
        }
    }
}
