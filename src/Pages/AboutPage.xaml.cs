using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace SmartDNS.Pages
{
    public partial class AboutPage : UserControl
    {
        public AboutPage()
        {
            InitializeComponent();
            VersionText.Text    = "Version " + App.BUILD_NUMBER;
            BuildText.Text      = $"Build {App.BUILD_NUMBER} · private/alderel_FBL_DNS(velbeno)";
            CopyrightText.Text  = "Copyright © 2026 Sollafen. All rights reserved.";
        }

        private void Website_Click(object sender, RoutedEventArgs e)
            => Open("https://dns.sollafen.com");

        /// <summary>
        /// Window.GetWindow finds the hosting window. If that window is not a MainWindow, the
        /// null-conditional makes the click do nothing.
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
            => (Window.GetWindow(this) as MainWindow)?.NavigateTo("connect");

        private void Test_Click(object sender, RoutedEventArgs e)
            => (Window.GetWindow(this) as MainWindow)?.NavigateTo("test");

        private void Eula_Click(object sender, RoutedEventArgs e)
            => (Window.GetWindow(this) as MainWindow)?.NavigateTo("settings");   // Settings page has the Agreement

        private void Privacy_Click(object sender, RoutedEventArgs e)
            => Open("https://dns.sollafen.com/privacy");

        /// <summary>
        /// UseShellExecute = true hands the address to the shell, which opens it in the default
        /// handler. Without it, Process.Start treats the string as an executable path.
        /// </summary>
        private static void Open(string url)
            => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
