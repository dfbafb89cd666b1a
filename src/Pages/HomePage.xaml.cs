/*
 * Shows a summary of relay node status each time the page is visited, and offers shortcuts to the
 * DNS and test pages. It fetches the server list and counts the nodes that are online. When any
 * are online, it shows the details of one picked at random. Otherwise it explains whether every
 * node is down or the service could not be reached.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmartDNS.Models;
using SmartDNS.Services;

namespace SmartDNS.Pages
{
    public partial class HomePage : UserControl
    {
        public HomePage()
        {
            InitializeComponent();
        }

        public async void OnNavigatedTo()
        {
            StatusText.Text = "Loading…";
            // The dot starts in the offline colour while loading, so a slow or failed fetch never
            // looks online.
            StatusDot.Fill  = (System.Windows.Media.SolidColorBrush)FindResource("OfflineBrush");

            var servers = await ApiService.GetServersAsync();
            var online  = servers.Where(s => s.IsOnline).ToList();

            // For example, 2 online out of 5 gives "2 of 5 relay node(s) online".
            ServerCountText.Text = $"{online.Count} of {servers.Count} relay node(s) online";

            if (online.Count > 0)
            {
                StatusText.Text = $"Online — {online.Count} relay node(s) active";
                StatusDot.Fill  = (System.Windows.Media.SolidColorBrush)FindResource("SuccessBrush");

                // Pick a random online server to display
                var pick = online[new Random().Next(online.Count)];
                SrvName.Text     = pick.Name;
                SrvLocation.Text = pick.Location;
                // Missing addresses show a dash instead of an empty field.
                SrvIPv4.Text     = string.IsNullOrWhiteSpace(pick.IPv4) ? "—" : pick.IPv4;
                SrvIPv6.Text     = string.IsNullOrWhiteSpace(pick.IPv6) ? "—" : pick.IPv6;
            }
            else
            {
                // An empty list is read as the service being unreachable, while a non-empty list
                // with nothing online means every node is down.
                StatusText.Text = servers.Count > 0
                    ? "All relay nodes currently offline."
                    : "Unable to reach dns.sollafen.com";
                StatusDot.Fill  = (System.Windows.Media.SolidColorBrush)FindResource("ErrorBrush");
            }
        }

        private void SetupDnsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow w)
                w.NavigateTo("dns");
        }

        private void TestCard_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow w)
                w.NavigateTo("test");
        }

        private void DnsCard_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (Window.GetWindow(this) is MainWindow w)
                w.NavigateTo("dns");
        }
    }
}
