using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace SmartDNS.Pages;

/// <summary>
/// Hosts the DNS benchmark page loaded live from the web.
/// Requires internet access. The connection is protected by HTTPS.
/// </summary>
public partial class TestPage : System.Windows.Controls.UserControl
{
    private bool _initialized;

    public TestPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// async void, so exceptions from WebView2 setup are caught here; a failed setup clears the
    /// flag so the next visit tries again. The flag is set before the awaits so that a second
    /// call during setup returns at once.
    /// </summary>
    public async void OnNavigatedTo()
    {
        if (_initialized) return;
        _initialized = true;

        try
        {
            var env = await App.GetWebViewEnvironmentAsync();
            // A null environment lets WebView2 create its default environment.
            if (env is not null)
                await WebView.EnsureCoreWebView2Async(env);
            else
                await WebView.EnsureCoreWebView2Async(null);

            WebView.Source = new Uri("https://dns.example/test");
        }
        catch { _initialized = false; }
    }

    private void Reload_Click(object sender, RoutedEventArgs e)
    {
        // Reload is skipped until initialization has finished, because CoreWebView2 does not
        // exist before that.
        if (WebView.CoreWebView2 is not null) WebView.Reload();
    }

    private void OpenBrowser_Click(object sender, RoutedEventArgs e)
    {
        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo("https://dns.example/test") { UseShellExecute = true });
    }

    private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        => LoadingOverlay.Visibility = Visibility.Visible;

    private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        => LoadingOverlay.Visibility = Visibility.Collapsed;
}
