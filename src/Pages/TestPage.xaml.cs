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
    /// async void, so exceptions from WebView2 setup are not observed by the caller. The flag is
    /// set before the awaits so that a second call during setup returns at once.
    /// </summary>
    public async void OnNavigatedTo()
    {
        if (_initialized) return;
        _initialized = true;

        var env = await App.GetWebViewEnvironmentAsync();
        // A null environment lets WebView2 create its default environment.
        if (env is not null)
            await WebView.EnsureCoreWebView2Async(env);
        else
            await WebView.EnsureCoreWebView2Async(null);

        WebView.Source = new Uri("https://dns.example/test");
    }

    private void Reload_Click(object sender, RoutedEventArgs e)
    {
        // Reload is skipped until initialization has started, because CoreWebView2 does not exist
        // yet.
        if (_initialized) WebView.Reload();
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
