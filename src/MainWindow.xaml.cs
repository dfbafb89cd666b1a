/*
 * Main window shell: several page controls share one window and NavigateTo shows one at a time,
 * while a tray icon takes the place of the taskbar entry when minimize-to-tray is on. On load it
 * sets the window icon and blocks on the licence dialog until it is accepted. It then restores the
 * last saved page and checks for an update, showing a banner if a newer build is published. The
 * window reads and writes App.Settings directly, saves through App.SaveSettings, and follows the
 * Windows app theme while the saved theme is "System".
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using SmartDNS.Dialogs;
using SmartDNS.Pages;
using SmartDNS.Services;
using DrawingIcon    = System.Drawing.Icon;
using FormsNotify    = System.Windows.Forms.NotifyIcon;
using FormsContextMenuStrip = System.Windows.Forms.ContextMenuStrip;

namespace SmartDNS
{
    public partial class MainWindow : Window
    {
        private string? _currentPage = "home";
        /// <summary>
        /// Set only when a newer version is found; while it is null or blank the download button
        /// does nothing.
        /// </summary>
        private string? _updateUrl;
        /// <summary>
        /// Assigned by InitTrayIcon during construction and disposed when the window closes.
        /// </summary>
        private FormsNotify _trayIcon = null!;

        public MainWindow()
        {
            InitializeComponent();
            VersionLabel.Text = "v" + App.BUILD_NUMBER;
            InitTrayIcon();

            // SystemEvents is static, so its handler keeps this window referenced until the Closed
            // handler removes it. The tray icon is hidden before it is disposed there.
            SystemEvents.UserPreferenceChanged += OnSystemThemeChanged;
            Closed += (_, _) =>
            {
                SystemEvents.UserPreferenceChanged -= OnSystemThemeChanged;
                _trayIcon.Visible = false;
                _trayIcon.Dispose();
            };

            Loaded += async (_, _) =>
            {
                // Set window icon from the exe embedded icon
                try
                {
                    // If any step fails or the path is unknown, the window keeps its default icon.
                    var exePath = Environment.ProcessPath;
                    if (!string.IsNullOrEmpty(exePath) && File.Exists(exePath))
                    {
                        using var icon = DrawingIcon.ExtractAssociatedIcon(exePath);
                        if (icon is not null)
                        {
                            Icon = Imaging.CreateBitmapSourceFromHIcon(
                                icon.Handle,
                                Int32Rect.Empty,
                                BitmapSizeOptions.FromEmptyOptions());
                        }
                    }
                }
                catch { }

                // The licence gate runs before any page is shown. Any result other than true,
                // including just closing the dialog, shuts the whole application down. Acceptance
                // is saved at once, so the dialog appears only until it is first accepted.
                if (!App.Settings.EulaAccepted)
                {
                    var eula = new EulaWindow { Owner = this };
                    if (eula.ShowDialog() != true)
                    {
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }
                    App.Settings.EulaAccepted = true;
                    App.SaveSettings();
                }

                // quiet: true restores the saved page without writing LastPage back, so startup
                // causes no settings write. The update check starts only after the page is shown.
                NavigateTo(App.Settings.LastPage, quiet: true);
                await CheckUpdateAsync();
            };
        }

        private void InitTrayIcon()
        {
            // The icon stays hidden except while the window is hidden. Every menu entry that opens
            // a page restores the window first, and Exit hides the icon before shutting the
            // application down.
            var icon = LoadAppIcon();
            _trayIcon = new FormsNotify
            {
                Icon           = icon,
                Text           = "SmartDNS",
                Visible        = false
            };
            _trayIcon.DoubleClick += (_, _) => RestoreFromTray();

            var menu = new FormsContextMenuStrip();
            menu.Items.Add("Open SmartDNS",    null, (_, _) => RestoreFromTray());
            menu.Items.Add("DNS Manager",      null, (_, _) => { RestoreFromTray(); NavigateTo("dns");  });
            menu.Items.Add("Ad Block Test",    null, (_, _) => { RestoreFromTray(); NavigateTo("test"); });
            menu.Items.Add("-");
            menu.Items.Add("Exit",             null, (_, _) =>
            {
                _trayIcon.Visible = false;
                System.Windows.Application.Current.Shutdown();
            });
            _trayIcon.ContextMenuStrip = menu;

            // Minimizing by any route, such as the taskbar or keyboard and not only MinBtn,
            // arrives here. With MinimizeToTray on, the window is hidden instead of being left on
            // the taskbar.
            StateChanged += (_, _) =>
            {
                if (WindowState == WindowState.Minimized && App.Settings.MinimizeToTray)
                {
                    Hide();
                    _trayIcon.Visible = true;
                }
            };
        }

        /// <summary>
        /// Show comes before setting Normal so that a hidden, minimized window comes back, and
        /// Activate brings it to the front. The tray icon is hidden again, so the user sees either
        /// the window or the icon, not both.
        /// </summary>
        private void RestoreFromTray()
        {
            Show();
            WindowState       = WindowState.Normal;
            _trayIcon.Visible = false;
            Activate();
        }

        /// <summary>
        /// Uses the icon embedded in the running executable. When the path is unknown or missing,
        /// or extraction fails, the generic application icon is returned, so the tray icon always
        /// has an image.
        /// </summary>
        private static DrawingIcon LoadAppIcon()
        {
            try
            {
                var exePath = Environment.ProcessPath;
                if (!string.IsNullOrEmpty(exePath) && File.Exists(exePath))
                {
                    var extracted = DrawingIcon.ExtractAssociatedIcon(exePath);
                    if (extracted is not null) return extracted;
                }
            }
            catch { }
            return System.Drawing.SystemIcons.Application;
        }

        private void OnSystemThemeChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Reacts only to General preference changes and only while the saved theme is
            // "System", so a fixed Light or Dark choice is never overridden. Dispatcher.Invoke
            // runs the swap on this window's UI thread, which owns the application resources.
            if (e.Category == UserPreferenceCategory.General &&
                App.Settings.Theme == "System")
            {
                Dispatcher.Invoke(() => App.ApplyTheme("System"));
            }
        }

        // ─── Nav ─────────────────────────────────────────────────────────────────
        private void Nav_Click(object sender, RoutedEventArgs e)
        {
            // Each nav button carries its page key in Tag; a sender without a string Tag is
            // ignored.
            if (sender is Button btn && btn.Tag is string page)
                NavigateTo(page);
        }

        /// <summary>
        /// All pages are collapsed and all nav buttons reset to NavBtn first; then exactly one page
        /// and one button are switched on, so nothing from the previous page carries over.
        /// </summary>
        public void NavigateTo(string page, bool quiet = false)
        {
            _currentPage = page;

            PageHome.Visibility     = Visibility.Collapsed;
            PageDns.Visibility      = Visibility.Collapsed;
            PageTest.Visibility     = Visibility.Collapsed;
            PageConnect.Visibility  = Visibility.Collapsed;
            PageSettings.Visibility = Visibility.Collapsed;
            PageAbout.Visibility    = Visibility.Collapsed;

            foreach (var b in new[] { NavHome,NavDns,NavTest,NavConnect,NavSettings,NavAbout })
                b.Style = (System.Windows.Style)FindResource("NavBtn");

            // Any key that matches no case, including "home" and misspelled keys, shows Home,
            // though the raw key is still stored in LastPage. The four pages with an OnNavigatedTo
            // call get it on every visit, including repeat visits; Settings and About get none.
            switch (page)
            {
                case "dns":
                    PageDns.Visibility = Visibility.Visible;
                    NavDns.Style       = (System.Windows.Style)FindResource("NavBtnActive");
                    PageTitle.Text     = "DNS Manager";
                    PageDns.OnNavigatedTo();
                    break;
                case "test":
                    PageTest.Visibility = Visibility.Visible;
                    NavTest.Style       = (System.Windows.Style)FindResource("NavBtnActive");
                    PageTitle.Text      = "Ad Block Test";
                    PageTest.OnNavigatedTo();
                    break;
                case "connect":
                    PageConnect.Visibility = Visibility.Visible;
                    NavConnect.Style       = (System.Windows.Style)FindResource("NavBtnActive");
                    PageTitle.Text         = "Connect with Jordan";
                    PageConnect.OnNavigatedTo();
                    break;
                case "settings":
                    PageSettings.Visibility = Visibility.Visible;
                    NavSettings.Style       = (System.Windows.Style)FindResource("NavBtnActive");
                    PageTitle.Text          = "Settings";
                    break;
                case "about":
                    PageAbout.Visibility = Visibility.Visible;
                    NavAbout.Style       = (System.Windows.Style)FindResource("NavBtnActive");
                    PageTitle.Text       = "About SmartDNS";
                    break;
                default:
                    PageHome.Visibility = Visibility.Visible;
                    NavHome.Style       = (System.Windows.Style)FindResource("NavBtnActive");
                    PageTitle.Text      = "Home";
                    PageHome.OnNavigatedTo();
                    break;
            }

            // Each non-quiet navigation saves LastPage at once, so every click writes the settings
            // file.
            if (!quiet)
            {
                App.Settings.LastPage = page;
                App.SaveSettings();
            }
        }

        // ─── Update check ────────────────────────────────────────────────────────
        private async System.Threading.Tasks.Task CheckUpdateAsync()
        {
            // A failed check returns null and shows nothing. The banner appears only when both
            // versions parse and the remote one is strictly greater: remote "0.1.020" against
            // build "0.1.014" compares as 0.1.20 > 0.1.14 and shows "Update available: v0.1.020",
            // with " — " and the notes added when the notes are not blank.
            var update = await UpdateService.CheckAsync();
            if (update is null) return;
            if (!UpdateService.IsNewer(update.Version, App.BUILD_NUMBER)) return;

            _updateUrl       = update.Url;
            var notes        = string.IsNullOrWhiteSpace(update.Notes) ? "" : " — " + update.Notes;
            UpdateText.Text  = $"Update available: v{update.Version}{notes}";
            UpdateBanner.Visibility = Visibility.Visible;
        }

        private void UpdateDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_updateUrl))
                UpdateService.LaunchDownload(_updateUrl);
        }

        /// <summary>
        /// Only hides the banner for this run; the next launch checks again.
        /// </summary>
        private void DismissUpdate_Click(object sender, RoutedEventArgs e)
            => UpdateBanner.Visibility = Visibility.Collapsed;

        // ─── Window chrome ───────────────────────────────────────────────────────
        private void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is held, so presses of other buttons are
            // ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left) DragMove();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Matches the StateChanged path, except that the window is hidden directly and never
            // passes through Minimized.
            if (App.Settings.MinimizeToTray) { Hide(); _trayIcon.Visible = true; }
            else WindowState = WindowState.Minimized;
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
            => WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal : WindowState.Maximized;

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Saving before Close writes in-memory changes to disk, such as a theme applied
            // without being saved.
            App.SaveSettings();
            Close();
        }
    }
}
