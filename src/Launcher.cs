using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Entry point that picks between launching an installed copy and showing the setup window.
/// </summary>
internal static class Launcher
{
    [STAThread]
    private static void Main(string[] args)
    {
        string text = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string text2 = Path.Combine(text, "Wand", "Wand.exe");
        string text3 = Path.Combine(text, "AldaRix", "AldaRix.exe");
        // AldaRix launches directly only when it is installed and Wand is absent. If Wand exists,
        // this branch is skipped.
        if (!File.Exists(text2) && File.Exists(text3))
        {
            Process.Start(new ProcessStartInfo(text3)
            {
                WorkingDirectory = Path.Combine(text, "AldaRix"),
            });
            return;
        }
        // Without --no-reinstall, an existing Wand install still falls through to the setup
        // window.
        if (args.Contains("--no-reinstall") && File.Exists(text2))
        {
            Process.Start(new ProcessStartInfo(text2)
            {
                WorkingDirectory = Path.Combine(text, "Wand"),
            });
            return;
        }
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new SetupForm());
    }
}
