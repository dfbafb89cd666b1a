/*
 * Binds the settings controls to App.Settings. Each load fills the controls from stored values,
 * and each change handler writes the new value back and saves. A _loading flag suppresses the
 * handlers while the page sets controls itself. The startup option also adds or removes a
 * current-user Run registry value, and other buttons open the backup folder or show embedded legal
 * texts in a modal window.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SmartDNS.Services;

namespace SmartDNS.Pages;

public partial class SettingsPage : UserControl
{
    /// <summary>
    /// Setting SelectedIndex or IsChecked in code raises the same events as a user change. Without
    /// this flag, loading would re-save settings and rewrite the registry.
    /// </summary>
    private bool _loading = true;

    public SettingsPage()
    {
        InitializeComponent();
        Loaded += (_, _) => OnLoad();
    }

    private void OnLoad()
    {
        // Set again on every Loaded, because the page can load more than once and each time
        // refills the controls.
        _loading = true;
        // The index follows the combo item order. An unknown theme string maps to index 2, the
        // same as Dark.
        ThemeCombo.SelectedIndex = App.Settings.Theme switch
        {
            "System" => 0,
            "Light" => 1,
            "Dark" => 2,
            _ => 2
        };
        StartupCheck.IsChecked = App.Settings.StartWithWindows;
        TrayCheck.IsChecked = App.Settings.MinimizeToTray;

        var backupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDNS");
        BackupPathLabel.Text = $"Location: {backupDir}";
        // The status depends only on DnsService.HasBackup; the path shown is the roaming AppData
        // subfolder that OpenBackupFolder_Click opens.
        BackupStatusLabel.Text = DnsService.HasBackup()
            ? "Status: Backup exists — original DNS saved."
            : "Status: No backup — DNS has not been changed by this app.";
        _loading = false;
    }

    private void ThemeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_loading) return;
        // A missing item or tag falls back to "System". This method doesn't write the theme into
        // App.Settings itself; it passes the tag to ApplyTheme and then saves.
        var tag = (ThemeCombo.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "System";
        App.ApplyTheme(tag);
        App.SaveSettings();
    }

    private void StartupCheck_Checked(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        // The registry is written first. Its errors are swallowed inside SetStartupRegistry, and
        // the flag is saved either way.
        SetStartupRegistry(true);
        App.Settings.StartWithWindows = true;
        App.SaveSettings();
    }

    private void StartupCheck_Unchecked(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        SetStartupRegistry(false);
        App.Settings.StartWithWindows = false;
        App.SaveSettings();
    }

    private void TrayCheck_Checked(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        App.Settings.MinimizeToTray = true;
        App.SaveSettings();
    }

    private void TrayCheck_Unchecked(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        App.Settings.MinimizeToTray = false;
        App.SaveSettings();
    }

    private void OpenBackupFolder_Click(object sender, RoutedEventArgs e)
    {
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SmartDNS");
        // Creates the folder if it is absent, so Explorer always opens an existing path. This has
        // no effect when the folder already exists.
        Directory.CreateDirectory(dir);
        Process.Start(new ProcessStartInfo("explorer.exe", dir) { UseShellExecute = true });
    }

    private void ViewEula_Click(object sender, RoutedEventArgs e)
        => ShowLegalText("EULA.txt", "SmartDNS — License Agreement");

    private void ViewPrivacy_Click(object sender, RoutedEventArgs e)
        => ShowLegalText("Privacy.txt", "SmartDNS — Privacy Policy");

    private void ShowLegalText(string resourceSuffix, string title)
    {
        try
        {
            var asm = Assembly.GetExecutingAssembly();
            // If no resource ends with the suffix, the method returns without showing anything.
            // Any exception below is ignored the same way.
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceSuffix));
            if (name is null) return;
            using var stream = asm.GetManifestResourceStream(name)!;
            using var reader = new StreamReader(stream);
            // The window is owned by the page's window and centered on it, and ShowDialog blocks
            // until it is closed.
            var win = new Window
            {
                Title = title,
                Width = 620, Height = 540,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var scroll = new System.Windows.Controls.ScrollViewer { Margin = new Thickness(24) };
            var text = new System.Windows.Controls.TextBlock
            {
                Text = reader.ReadToEnd(),
                FontSize = 12, TextWrapping = TextWrapping.Wrap,
                LineHeight = 20
            };
            // A resource reference, so the text color follows theme changes made while the window
            // is open.
            text.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "SecondaryText");
            scroll.Content = text;
            win.Content = scroll;
            win.ShowDialog();
        }
        catch { /* ignore */ }
    }

    /// <summary>
    /// Adds or removes the current user's Run value. If the key can't be opened or any call throws,
    /// nothing changes and no error surfaces.
    /// </summary>
    private static void SetStartupRegistry(bool enable)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", writable: true);
            if (key is null) return;
            if (enable)
            {
                // ProcessPath can be null; in that case a fixed file name in the app base
                // directory is used.
                var exe = Environment.ProcessPath
                    ?? Path.Combine(AppContext.BaseDirectory, "SmartDNS.exe");
                // Quoted so that a path containing spaces is read as a single command.
                key.SetValue("SmartDNS", $"\"{exe}\"");
            }
            else
            {
                // Doesn't throw when the value is already absent, so disabling twice is harmless.
                key.DeleteValue("SmartDNS", throwOnMissingValue: false);
            }
        }
        catch { /* ignore */ }
    }
}
