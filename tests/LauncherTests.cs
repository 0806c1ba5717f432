/*
 * Runs the setup assembly under mono as its own process, with XDG_DATA_HOME pointed at a temporary
 * folder that holds scripts at the installed apps' paths. The first line of the mark then shows
 * which script ran and in which working folder.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void StartRunsTheInstalledAppInItsFolder()
    {
        using (var data = new TempFolder())
        {
            string mark = Path.Combine(data.Path, "mark");
            data.Script(Path.Combine("AldaRix", "AldaRix.exe"), mark);
            // With no arguments and only this app present, setup starts it in its own folder.
            RunSetup(data, "");
            Assert.Equal(Path.Combine(data.Path, "AldaRix"), TempFolder.WaitFor(mark)[0]);
        }
        // With Wand installed AldaRix is passed over, and --no-reinstall starts Wand.
        using (var data = new TempFolder())
        {
            string mark = Path.Combine(data.Path, "mark");
            data.Script(Path.Combine("AldaRix", "AldaRix.exe"), mark);
            data.Script(Path.Combine("Wand", "Wand.exe"), mark);
            RunSetup(data, "--no-reinstall");
            Assert.Equal(Path.Combine(data.Path, "Wand"), TempFolder.WaitFor(mark)[0]);
        }
    }

    private static void RunSetup(TempFolder localAppData, string arguments)
    {
        // The path is quoted so a space in it stays one argument; EnvironmentVariables only apply
        // when UseShellExecute is false.
        var startInfo = new ProcessStartInfo("mono", "\"" + typeof(BuildConfig).Assembly.Location + "\" " + arguments) { UseShellExecute = false };
        startInfo.EnvironmentVariables["XDG_DATA_HOME"] = localAppData.Path;
        using (Process setup = Process.Start(startInfo))
        {
            // Fails if setup has not exited within 30 seconds.
            Assert.True(setup.WaitForExit(30000));
        }
    }
}
