using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;

namespace SmartDNS.Pages
{
    /// <summary>
    /// WebView2 page.
    /// Shows a loading overlay until the first navigation completes.
    /// </summary>
    public partial class ConnectPage : UserControl
    {
        private bool _initialized = false;

        public ConnectPage()
        {
            InitializeComponent();
        }

        public async void OnNavigatedTo()
        {
            // The flag is set before the first await, so a second navigation made while setup is
            // still running does not start WebView2 a second time.
            if (!_initialized)
            {
                _initialized = true;

                try
                {
                    // Use shared WebView2 environment
                    var env = await App.GetWebViewEnvironmentAsync();
                    // With no shared environment, WebView2 falls back to its default environment
                    // instead of failing.
                    if (env != null)
                        await WebView.EnsureCoreWebView2Async(env);
                    else
                        await WebView.EnsureCoreWebView2Async();

                    // Source is set only after the core is ready, so the first navigation goes
                    // through the chosen environment.
                    WebView.Source = new Uri("https://links.sollafen.com");
                }
                // A failed setup (e.g. no WebView2 runtime) must not escape async void and end the
                // app; the flag is cleared so the next visit tries again.
                catch { _initialized = false; }
            }
        }

        private void OpenBrowser_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://links.sollafen.com")
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Every completed navigation hides the overlay, whether it succeeded or failed, so an
        /// error page is never left hidden behind "Loading…".
        /// </summary>
        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
        }
    }
}
