/*
 * Entry point that starts an already installed Wand or AldaRix executable from the local
 * application data folder when the conditions allow, and otherwise shows the setup window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal static class Launcher
{
    [STAThread]
    private static void Main(string[] args)
    {
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string wandPath = Path.Combine(localAppData, "Wand", "Wand.exe");
        string aldarixPath = Path.Combine(localAppData, "AldaRix", "AldaRix.exe");
        // AldaRix launches directly only when it is installed and Wand is absent. If Wand exists,
        // this branch is skipped.
        if (!File.Exists(wandPath) && File.Exists(aldarixPath))
        {
            Process.Start(new ProcessStartInfo(aldarixPath)
            {
                WorkingDirectory = Path.Combine(localAppData, "AldaRix"),
            });
            return;
        }
        // The flag only matters when Wand.exe exists; without the flag the setup form runs even if
        // Wand is installed.
        if (args.Contains("--no-reinstall") && File.Exists(wandPath))
        {
            Process.Start(new ProcessStartInfo(wandPath)
            {
                WorkingDirectory = Path.Combine(localAppData, "Wand"),
            });
            return;
        }
        // Both calls must come before any window is created, so they precede Application.Run.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new SetupForm());
    }
}
