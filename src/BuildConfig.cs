/*
 * Holds a build identifier and release channel read from the last 32 bytes of the running
 * executable, and derives the API base address from the channel's top-level domain.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

internal class BuildConfig
{
    internal const byte ChannelCom = 0;
    internal const byte ChannelIo = 1;
    internal const byte ChannelTest = 2;
    internal readonly string BuildId;
    internal readonly byte Channel;
    internal readonly string ApiUrl;

    internal BuildConfig(string buildId, byte channel)
    {
        BuildId = buildId;
        Channel = channel;
        // Channel is assigned first because GetTopLevelDomain reads it.
        ApiUrl = "https://api.aldarix." + GetTopLevelDomain();
    }

    private string GetTopLevelDomain()
    {
        switch (Channel)
        {
        case ChannelIo:
            return "io";
        case ChannelTest:
            return "test";
        // Any channel byte other than 1 or 2, such as 7, falls back to "com".
        default:
            return "com";
        }
    }

    internal static BuildConfig LoadFromExecutable()
    {
        using (FileStream fileStream = new FileStream(Assembly.GetExecutingAssembly().Location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 16, true))
        {
            byte[] trailer = new byte[32];
            fileStream.Seek(-trailer.Length, SeekOrigin.End);
            fileStream.Read(trailer, 0, trailer.Length);
            string buildId = Encoding.ASCII.GetString(trailer, 0, 16);
            // If the first 16 trailer bytes are not all ASCII letters or digits (for example, one
            // is a zero byte), the build id becomes null. The channel byte at offset 16 is then
            // ignored in favour of ChannelCom.
            buildId = (buildId.All(char.IsLetterOrDigit) ? buildId : null);
            return new BuildConfig(buildId, (buildId == null) ? ChannelCom : trailer[16]);
        }
    }
}
