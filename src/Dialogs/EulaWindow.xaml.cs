/*
 * Shows the license text and returns the user's choice through DialogResult. The text comes from
 * an embedded resource, Accept is enabled only while the checkbox is ticked, and each button
 * closes the window with true or false.
 */
using System.Windows;

namespace SmartDNS.Dialogs;

public partial class EulaWindow : Window
{
    public EulaWindow()
    {
        InitializeComponent();
        EulaText.Text = LoadEula();
        // Unchecking disables Accept again, so the box must be ticked at the moment of the click.
        AcceptCheck.Checked   += (_, _) => AcceptBtn.IsEnabled = true;
        AcceptCheck.Unchecked += (_, _) => AcceptBtn.IsEnabled = false;
    }

    private static string LoadEula()
    {
        try
        {
            var asm    = System.Reflection.Assembly.GetExecutingAssembly();
            var name   = asm.GetManifestResourceNames()
                            .FirstOrDefault(n => n.EndsWith("EULA.txt"));
            // The first resource whose name ends with the suffix is used, so namespace prefixes
            // don't matter. If there is none, or reading fails, a fixed fallback message is
            // returned instead of throwing.
            if (name is null) return "License text unavailable. Visit dns.example for details.";
            using var s = asm.GetManifestResourceStream(name)!;
            using var r = new System.IO.StreamReader(s);
            return r.ReadToEnd();
        }
        catch { return "License text unavailable. Visit dns.example for details."; }
    }

    private void Accept_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Decline_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
