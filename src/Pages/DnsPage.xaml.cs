/*
 * Lets the user point every network adapter at a pair of relay servers chosen from the online
 * list, and later roll back to the saved original DNS. Each visit fetches servers from ApiService,
 * shuffles the online ones, and shows a primary and a secondary. It then lists the adapters and
 * the backup state from DnsService. Apply and Restore run their DnsService work on a thread-pool
 * thread. Afterwards they reload the adapters and the backup status so the page reflects the
 * change. The chosen pair is kept in fields so that Apply uses the same servers shown on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartDNS.Models;
using SmartDNS.Services;

namespace SmartDNS.Pages
{
    /// <summary>View model for one network adapter row.</summary>
    public sealed class AdapterViewModel
    {
        public string InterfaceName  { get; init; } = "";
        public string Description    { get; init; } = "";
        public string DnsLabel       { get; init; } = "";
        /// <summary>
        /// HasSmartDns drives both the badge visibility and the status colour set in LoadAdapters.
        /// </summary>
        public bool   HasSmartDns    { get; init; }
        public Visibility SmartDnsVisibility => HasSmartDns ? Visibility.Visible : Visibility.Collapsed;
        public System.Windows.Media.SolidColorBrush StatusColor { get; init; } = System.Windows.Media.Brushes.Gray;
    }

    public partial class DnsPage : UserControl
    {
        private List<DnsServer> _servers = new();
        /// <summary>
        /// Set only when at least one server is online. Apply_Click returns early while it is null.
        /// </summary>
        private DnsServer?      _primaryServer;
        private DnsServer?      _secondaryServer;

        public DnsPage()
        {
            InitializeComponent();
        }

        public async void OnNavigatedTo()
        {
            await LoadServersAndAdapters();
        }

        // ------------------------------------------------------------------
        #region Data loading

        private async System.Threading.Tasks.Task LoadServersAndAdapters()
        {
            // Apply stays disabled until a new pair is chosen, so it cannot be clicked while the
            // fetch is still running.
            ApplyBtn.IsEnabled = false;
            PrimaryV4.Text = "Fetching…";

            _servers = await ApiService.GetServersAsync();
            // Ordering by a fresh Guid per element shuffles the online servers, so each refresh
            // can show a different pair.
            var online = _servers.Where(s => s.IsOnline).OrderBy(_ => Guid.NewGuid()).ToList();

            if (online.Count > 0)
            {
                _primaryServer   = online[0];
                // With one online server, primary and secondary are the same node. For example, 1
                // online gives online[0] twice, and 3 online gives the first two of the shuffle.
                _secondaryServer = online.Count >= 2 ? online[1] : online[0];

                PrimaryV4.Text   = _primaryServer.IPv4;
                SecondaryV4.Text = _secondaryServer.IPv4;
                // A blank IPv6 address is shown as a dash here. Apply_Click turns the same blank
                // value into null.
                PrimaryV6.Text   = string.IsNullOrWhiteSpace(_primaryServer.IPv6) ? "—" : _primaryServer.IPv6;
                SecondaryV6.Text = string.IsNullOrWhiteSpace(_secondaryServer.IPv6) ? "—" : _secondaryServer.IPv6;

                ApplyBtn.IsEnabled = true;
            }
            else
            {
                // The other address boxes and the server fields keep their earlier values, but
                // Apply stays disabled from the start of the load.
                PrimaryV4.Text = "No servers online";
            }

            // Load adapters
            LoadAdapters();
            UpdateBackupStatus();
        }

        private void LoadAdapters()
        {
            var adapters = DnsService.GetAdapters();
            // An adapter with no IPv4 DNS entries is labelled automatic. Adapters already using
            // SmartDNS get a blue status colour and the others get green.
            var vms = adapters.Select(a => new AdapterViewModel
            {
                InterfaceName = a.InterfaceName,
                Description   = a.Description,
                DnsLabel      = a.CurrentIPv4Dns.Length > 0
                                    ? "DNS: " + string.Join(", ", a.CurrentIPv4Dns)
                                    : "DNS: (automatic / DHCP)",
                HasSmartDns   = a.HasSmartDns,
                StatusColor   = a.HasSmartDns
                                    ? (SolidColorBrush)new BrushConverter().ConvertFrom("#007AFF")!
                                    : (SolidColorBrush)new BrushConverter().ConvertFrom("#34C759")!
            }).ToList();

            AdaptersList.ItemsSource = vms;
        }

        private void UpdateBackupStatus()
        {
            // Restore is enabled only while DnsService reports a saved backup.
            bool hasBackup = DnsService.HasBackup();
            RestoreBtn.IsEnabled = hasBackup;
            BackupStatus.Text = hasBackup
                ? "✓ Backup saved — original DNS can be restored."
                : "No backup on file.";
        }
        #endregion
        // ------------------------------------------------------------------
        #region Events

        private void RefreshServers_Click(object sender, RoutedEventArgs e)
            => LoadServersAndAdapters();

        private async void Apply_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks made before any server has been loaded.
            if (_primaryServer == null) return;

            ApplyBtn.IsEnabled  = false;
            ApplyBtn.Content    = "Applying…";
            // An empty message hides any banner left from an earlier action.
            ShowStatus("", null);

            // The adapter change runs off the UI thread so the window stays responsive. Blank IPv6
            // addresses are passed as null, and the returned message and success flag feed
            // ShowStatus.
            var result = await System.Threading.Tasks.Task.Run(() =>
                DnsService.ApplySmartDns(
                    _primaryServer!.IPv4,
                    _secondaryServer?.IPv4,
                    string.IsNullOrWhiteSpace(_primaryServer.IPv6) ? null : _primaryServer.IPv6,
                    string.IsNullOrWhiteSpace(_secondaryServer?.IPv6) ? null : _secondaryServer!.IPv6));

            ApplyBtn.Content   = "⚡  Apply SmartDNS to All Adapters";
            ApplyBtn.IsEnabled = true;

            ShowStatus(result.message, result.success);
            // Reloading after the change makes the adapter rows and the Restore button show the
            // new settings.
            LoadAdapters();
            UpdateBackupStatus();
        }

        private async void Restore_Click(object sender, RoutedEventArgs e)
        {
            var confirm = MessageBox.Show(
                "Restore your original DNS settings? SmartDNS will no longer be active.",
                "Restore DNS", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm != MessageBoxResult.Yes) return;

            // The button stays disabled during the work. UpdateBackupStatus re-enables it only if
            // a backup still exists.
            RestoreBtn.IsEnabled = false;
            var result = await System.Threading.Tasks.Task.Run(DnsService.RestoreDns);
            ShowStatus(result.message, result.success);
            LoadAdapters();
            UpdateBackupStatus();
        }

        private void ShowStatus(string message, bool? success)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                StatusBorder.Visibility = Visibility.Collapsed;
                return;
            }

            StatusMsg.Text      = message;
            // true selects SuccessBrush, false selects ErrorBrush, and null selects the neutral
            // PrimaryText brush. FindResource throws if a key cannot be found.
            StatusMsg.Foreground = (success == true)  ? (System.Windows.Media.SolidColorBrush)FindResource("SuccessBrush")
                                 : (success == false) ? (System.Windows.Media.SolidColorBrush)FindResource("ErrorBrush")
                                 : (System.Windows.Media.SolidColorBrush)FindResource("PrimaryText");
            StatusBorder.Visibility = Visibility.Visible;
        }
        #endregion
    }
}
