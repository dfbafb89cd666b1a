/*
 * Holds the process-wide state: settings loaded from a JSON file under the user's roaming AppData,
 * and one lazily created WebView2 environment that every caller shares. OnStartup loads the
 * settings before applying their theme, so the first theme comes from the saved file. Other code
 * reads and changes the static Settings object directly and calls SaveSettings to persist it. A
 * theme switch replaces a single resource dictionary kept at the front of the application's merged
 * dictionaries.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Runtime.Versioning;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;
using SmartDNS.Models;

namespace SmartDNS
{
    public partial class App : Application
    {
        public const string APP_NAME      = "SmartDNS";
        public const string BUILD_NUMBER  = "0.1.014";
        public const string BUILD_LAB     = "private/lab_FBL_DNS(jordan)";
        public const string COPYRIGHT     = "Copyright © 2026 Jordan Sample. All rights reserved.";
        public const string WEBSITE       = "https://dns.jordansample.example";
        public const string LINKS_URL     = "https://links.jordansample.example";
        public const string TEST_URL      = "https://dns.jordansample.example/test";

        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "SmartDNS", "settings.json");

        private static readonly JsonSerializerOptions _json = new() { WriteIndented = true };

        /// <summary>
        /// LoadSettings replaces this object as a whole, so a reference taken before loading goes
        /// stale; read App.Settings each time it is needed.
        /// </summary>
        public static AppSettings Settings { get; private set; } = new();
        private static CoreWebView2Environment? _webViewEnv;
        private static bool _webViewEnvReady = false;
        private static readonly SemaphoreSlim _webViewEnvLock = new(1, 1);

        /// <summary>
        /// The first caller creates the environment while holding the semaphore and later callers
        /// wait for it; the second check inside the lock stops a waiter from creating another one.
        /// The ready flag is set in finally whether creation succeeded or threw, so a failed
        /// creation is cached as null and every later call returns null without retrying.
        /// </summary>
        public static async Task<CoreWebView2Environment?> GetWebViewEnvironmentAsync()
        {
            if (_webViewEnvReady) return _webViewEnv;
            await _webViewEnvLock.WaitAsync();
            try
            {
                if (_webViewEnvReady) return _webViewEnv;
                var userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    App.APP_NAME, "WebView2Cache");
                // These Chromium switches turn off the browser's own DNS-over-HTTPS and async
                // resolver, so name lookups inside the WebView go through the system resolver
                // whose DNS settings this program changes.
                var options = new CoreWebView2EnvironmentOptions
                {
                    AdditionalBrowserArguments = "--disable-features=DnsOverHttps,AsyncDns"
                };
                _webViewEnv = await CoreWebView2Environment.CreateAsync(
                    browserExecutableFolder: null,
                    userDataFolder: userDataFolder,
                    options: options);
            }
            catch { _webViewEnv = null; }
            finally { _webViewEnvReady = true; _webViewEnvLock.Release(); }
            return _webViewEnv;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LoadSettings();
            ApplyTheme(Settings.Theme);
        }

        // ─── Settings ───────────────────────────────────────────────────────────
        public static void LoadSettings()
        {
            // A missing file keeps the current defaults; unreadable or invalid JSON, or a JSON
            // null, falls back to a fresh AppSettings.
            try
            {
                if (File.Exists(SettingsPath))
                    Settings = JsonSerializer.Deserialize<AppSettings>(
                        File.ReadAllText(SettingsPath)) ?? new AppSettings();
            }
            catch { Settings = new AppSettings(); }

            // An empty SettingsVersion marks a first run or a file saved without one; only then is
            // the theme forced to Dark and the file written, so choices in a versioned file are
            // left alone.
            if (string.IsNullOrEmpty(Settings.SettingsVersion))
            {
                Settings.Theme           = "Dark";
                Settings.SettingsVersion = BUILD_NUMBER;
                SaveSettings();
            }
        }

        public static void SaveSettings()
        {
            try
            {
                // The folder may not exist on the first save, so it is created each time; any
                // error is swallowed, and a failed save changes only the in-memory settings.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
                File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Settings, _json));
            }
            catch { }
        }

        // ─── Theme ──────────────────────────────────────────────────────────────
        public static void ApplyTheme(string theme)
        {
            // The requested value is stored, which may be "System" rather than the resolved theme,
            // so the choice is kept; it is not saved here.
            Settings.Theme = theme;
            var resolved = theme == "System" ? GetSystemTheme() : theme;
            var list = Current.Resources.MergedDictionaries;
            // The theme dictionary is assumed to sit at index 0, so whatever is there is removed
            // and the new one is put back at that index; other merged dictionaries must come after
            // it. Any resolved value other than "Dark" loads the light theme.
            if (list.Count > 0) list.RemoveAt(0);
            var uri = resolved == "Dark"
                ? new Uri("Themes/DarkTheme.xaml",  UriKind.Relative)
                : new Uri("Themes/LightTheme.xaml", UriKind.Relative);
            list.Insert(0, new ResourceDictionary { Source = uri });
        }

        public static string GetSystemTheme()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
                var val = key?.GetValue("AppsUseLightTheme");
                // AppsUseLightTheme equal to 0 gives Dark; a missing key, a missing value or any
                // other value gives Light, while a registry exception gives Dark.
                return (val is int v && v == 0) ? "Dark" : "Light";
            }
            catch { return "Dark"; }
        }
    }
}
