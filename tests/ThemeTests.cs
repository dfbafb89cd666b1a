using System.Xml.Linq;
using Xunit;

namespace SmartDNS.Tests;

public class ThemeTests
{
    // Keys that the code finds with FindResource or SetResourceReference; a key missing from
    // either theme throws at run time once that theme is applied.
    private static readonly string[] Keys =
    {
        "NavBtn", "NavBtnActive", "OfflineBrush", "SuccessBrush", "ErrorBrush", "PrimaryText", "SecondaryText",
    };

    [Fact]
    public void BothThemes_HoldEveryKeyTheCodeLooksUp()
    {
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        foreach (var file in new[] { "DarkTheme.xaml", "LightTheme.xaml" })
        {
            var keys = XDocument.Load(Path.Combine(Repo.Dir("src"), "Themes", file))
                .Descendants().Select(e => (string?)e.Attribute(x + "Key")).ToHashSet();
            Assert.All(Keys, k => Assert.Contains(k, keys));
        }
    }
}
