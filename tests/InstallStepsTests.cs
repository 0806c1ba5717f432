/*
 * Exercises setup's install steps against real files and processes. One test appends a 32-byte
 * trailer to copies of the setup assembly and reads back the build ID and API host that
 * BuildConfig finds in each copy. Another points the config folder elsewhere and checks when
 * InstallerBridge writes init.json. The rest run shell scripts at installer and updater paths,
 * then read each script's mark file for its working folder and arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class InstallStepsTests
{
    [Fact]
    public void TrailerGivesBuildIdAndApiHost()
    {
        using (var folder = new TempFolder())
        {
            // A 16-character ID with no hyphen and channel 2 gives that ID and the test host; a
            // hyphen in the ID yields a null ID and the default host.
            Assert.Equal(new[] { "Abcdefgh12345678", "https://api.aldarix.test" }, LoadWithTrailer(folder, "Abcdefgh12345678", 2));
            Assert.Equal(new[] { null, "https://api.aldarix.com" }, LoadWithTrailer(folder, "Abcdefgh-2345678", 2));
        }
    }

    // Loads a copy of Setup.exe that ends with the trailer, and reads its BuildConfig there.
    private static string[] LoadWithTrailer(TempFolder folder, string buildId, byte channel)
    {
        // Naming the copy after the build ID keeps the two calls apart, since File.Copy without
        // overwrite would throw on a second file of the same name.
        string copy = Path.Combine(folder.Path, buildId + ".exe");
        File.Copy(typeof(BuildConfig).Assembly.Location, copy);
        // Trailer layout: the ASCII build ID fills bytes 0 to 15 and the channel byte sits at
        // offset 16.
        byte[] trailer = new byte[32];
        Encoding.ASCII.GetBytes(buildId).CopyTo(trailer, 0);
        trailer[16] = channel;
        using (var stream = new FileStream(copy, FileMode.Append))
        {
            stream.Write(trailer, 0, trailer.Length);
        }
        // LoadFile loads from the copy's own path, so the type comes from the file that carries
        // the trailer rather than from the assembly already loaded.
        Type type = Assembly.LoadFile(copy).GetType("BuildConfig");
        object config = type.GetMethod("LoadFromExecutable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        // Both values are private instance fields, read by reflection and returned in the order
        // BuildId, ApiUrl.
        return new[] { "BuildId", "ApiUrl" }.Select(name => (string)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(config)).ToArray();
    }

    [Fact]
    public void InstallerTokenIsWrittenOnceAndOnlyWhenValid()
    {
        // Under Mono the application-data folder follows XDG_CONFIG_HOME, so pointing it at a
        // fresh folder makes init.json appear inside it.
        using (var appData = new TempFolder("XDG_CONFIG_HOME"))
        {
            string initFile = Path.Combine(appData.Path, "Wand", "App", "init.json");
            var bridge = new InstallerBridge(null, null, null);
            // A token with a hyphen is refused and no file appears; the next valid token creates
            // the file, and a later save of another token leaves it unchanged.
            bridge.SetInstallerToken("abc-123");
            Assert.False(File.Exists(initFile));
            bridge.SetInstallerToken("Abc123");
            InstallerBridge.SaveInstallerToken("Other456");
            Assert.Equal("exists", InstallerBridge.GetInitStatus());
            // The file holds compact JSON with the brand and the first accepted token.
            Assert.Equal("{\"brand\":\"aldarix\",\"installerToken\":\"Abc123\"}", File.ReadAllText(initFile));
        }
        using (var appData = new TempFolder("XDG_CONFIG_HOME"))
        {
            // With the other app's folder already present the status reads "legacy", and saving a
            // token then creates no new folder.
            Directory.CreateDirectory(Path.Combine(appData.Path, "AldaRix"));
            InstallerBridge.SaveInstallerToken("Abc123");
            Assert.Equal("legacy", InstallerBridge.GetInitStatus());
            Assert.False(Directory.Exists(Path.Combine(appData.Path, "Wand")));
        }
    }

    [Fact]
    public async Task InstallerRunsSilentlyAndReportsItsExit()
    {
        using (var folder = new TempFolder())
        {
            string mark = Path.Combine(folder.Path, "mark");
            using (var installer = new SetupInstaller(folder.Script("passes.exe", mark, 0)))
            {
                Assert.True(await installer.RunSilentlyAsync());
                Assert.Equal("--silent", File.ReadAllLines(mark)[1]);
            }
            // Disposing the installer deletes the installer file.
            Assert.False(File.Exists(Path.Combine(folder.Path, "passes.exe")));
            // A nonzero exit code and a missing file both report false instead of throwing.
            Assert.False(await new SetupInstaller(folder.Script("fails.exe", mark, 1)).RunSilentlyAsync());
            Assert.False(await new SetupInstaller(Path.Combine(folder.Path, "missing.exe")).RunSilentlyAsync());
        }
    }

    [Fact]
    public void ProtocolUrlGoesThroughWandUpdate()
    {
        using (var localAppData = new TempFolder("XDG_DATA_HOME"))
        {
            string mark = Path.Combine(localAppData.Path, "mark");
            // The script placed at the updater path under XDG_DATA_HOME records how it is called.
            localAppData.Script(Path.Combine("Wand", "Update.exe"), mark);
            Assert.True(ProcessLauncher.LaunchProtocolUrl("aldarix://open?q=\"x\""));
            // Skip(1) drops the working-folder line; the quotes in the URL reach the updater
            // percent-encoded as %22.
            Assert.Equal(new[] { "--processStart", "Wand.exe", "--process-start-args", "aldarix://open?q=%22x%22" }, TempFolder.WaitFor(mark).Skip(1));
        }
    }
}
