/*
 * User preferences whose defaults give a dark theme, the home page, and an EULA not yet accepted.
 */
namespace SmartDNS.Models;

public sealed class AppSettings
{
    public string SettingsVersion { get; set; } = "";
    public string Theme { get; set; } = "Dark";
    public bool MinimizeToTray { get; set; }
    public bool StartWithWindows { get; set; }
    public bool EulaAccepted { get; set; }
    public string LastPage { get; set; } = "home";
}
