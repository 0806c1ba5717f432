/*
 * Opens a protocol URL, preferring to pass it as start arguments to an updater executable in local
 * app data and falling back to the shell. Returns false only if the final launch throws.
 */
using System;
using System.Diagnostics;

static class ProcessLauncher
{
    internal static bool LaunchProtocolUrl(string url)
    {
        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        try
        {
            if (string.IsNullOrEmpty(localAppData))
            {
                Process.Start(url);
                return true;
            }
            // Double quotes are percent-encoded so the URL cannot end the quoted argument.
            string quotedUrl = url == null ? null : url.Replace("\"", "%22");
            try { Process.Start(localAppData + "\\Wand\\Update.exe", "--processStart \"Wand.exe\" --process-start-args \"" + quotedUrl + "\""); }
            catch { Process.Start(url); }
            return true;
        }
        catch { return false; }
    }
}
