/// <summary>
/// Holds the brand key, display name and identifier, plus a fixed list of executable path suffixes,
/// as shared constants.
/// </summary>
internal static class BrandConstants
{
    internal const string BrandKey = "aldarix";
    internal const string BrandName = "AldaRix";
    internal const string BrandId = "aldarix";
    internal static readonly string[] ExecutablePaths = new[] { "\\aldarix.exe", "\\wemodauxiliaryservice.exe", "\\aldarix\\update.exe", "\\wand.exe", "\\wandauxiliaryservice.exe", "\\wand\\update.exe" };
}
