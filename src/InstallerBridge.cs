/*
 * Exposes install actions to the setup page's script through the WebBrowser scripting object, and
 * reports progress back by calling the page's handleInstallState function. Install downloads the
 * package from the URL given at construction into a temporary installer file, reports percent
 * progress, runs the installer silently, then opens a protocol URL and closes the form. Every
 * report sets a state string, so Install runs at most once per bridge. A static diagnostics string
 * records the outcome of writing an init file that holds an installer token, and it is folded into
 * download error details.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// COM visibility is required for the WebBrowser control to accept this object as
/// ObjectForScripting, so that page script can call its public methods.
/// </summary>
[ComVisible(true)]
public sealed class InstallerBridge
{
    private readonly SetupForm _setupForm;
    private readonly WebBrowser _webBrowser;
    private readonly string _url;
    /// <summary>
    /// Becomes written, exists, legacy or error plus an exception type name once SaveInstallerToken
    /// runs. It is static so it survives the new bridge created on each page load.
    /// </summary>
    private static string _initFileDiagnostics = "not_attempted";
    private sealed class IncompleteDownloadException : Exception
    {
        public IncompleteDownloadException(long received, long expected) : base(string.Format("Incomplete download ({0} of {1} bytes).", received, expected)) { }
    }

    private sealed class HttpStatusException : Exception
    {
        private readonly int _statusCode;
        public HttpStatusException(int statusCode) : base(string.Format("HTTP {0}.", statusCode)) { _statusCode = statusCode; }
        public int StatusCode { get { return _statusCode; } }
    }
    /// <summary>
    /// Null until the first report, then holds the state name passed to the page.
    /// </summary>
    private string _state;
    /// <summary>
    /// Highest rounded-up percent reported so far. Progress goes to the page only when this rises.
    /// </summary>
    private int _lastReportedPercent;

    internal static string GetInitStatus()
    {
        return _initFileDiagnostics;
    }

    public InstallerBridge(SetupForm setupForm, WebBrowser webBrowser, string url)
    {
        _setupForm = setupForm;
        _webBrowser = webBrowser;
        _url = url;
    }

    /// <summary>
    /// Touches the browser document, so it must run on the UI thread.
    /// </summary>
    private void UpdateInstallState(params object[] parameters)
    {
        _state = parameters[0] as string;
        _webBrowser.Document.InvokeScript("handleInstallState", parameters);
    }

    private void ReportDownloadProgress(long downloadedBytes, long totalBytes)
    {
        UpdateInstallState("downloading", downloadedBytes, totalBytes);
    }

    private void ReportInstallation()
    {
        UpdateInstallState("installing");
    }

    private void ReportInstallationError(string error)
    {
        UpdateInstallState("failed", error, _url);
    }

    private void ReportInstallationError(string error, string detail)
    {
        UpdateInstallState("failed", error, _url, detail);
    }

    /// <summary>
    /// Called from page script with no awaiting caller. The url parameter is only appended to the
    /// protocol launch; the download always uses the URL captured at construction.
    /// </summary>
    public async void Install(string url)
    {
        // Any earlier report leaves _state non-null, so repeated calls do nothing, even after a
        // failure.
        if (_state == null)
        {
            UpdateInstallState("downloading");

            using (SetupInstaller installer = SetupInstaller.CreateTempInstaller())
            {
                try
                {
                    // Resumes on the UI thread so the reports that follow can reach the browser
                    // document.
                    await this.DownloadFileAsync(_url, installer.FilePath).ConfigureAwait(true);
                }
                catch (Exception exception)
                {
                    ReportInstallationError("download_error", CreateInitDiagnostics(exception));
                    return;
                }

                ReportInstallation();

                if (!await installer.RunSilentlyAsync(true))
                {
                    ReportInstallationError("installation_error");
                    return;
                }

                // The form closes whether or not this launch succeeds, since the returned bool is
                // ignored.
                ProcessLauncher.LaunchProtocolUrl("aldarix://" + url);
            }
            // CloseForm removes the confirmation handler, so this close skips the cancel prompt.
            _setupForm.CloseForm();
        }
    }

    public void Cancel()
    {
        // Close raises FormClosing, so the user is asked to confirm.
        _setupForm.Close();
    }

    public void OpenUrl(string url)
    {
        _setupForm.OpenUrl(url);
    }

    public void SetInstallerToken(string token)
    {
        if (string.IsNullOrEmpty(token))
            return;
        // Rejects the whole token if any character is not a letter or digit; nothing is saved and
        // the diagnostics stay unchanged.
        for (int i = 0; i < token.Length; i++)
        {
            if (!Char.IsLetterOrDigit(token[i]))
                return;
        }
        SaveInstallerToken(token);
    }

    private void ReportProgressPercent(long totalBytes, long downloadedBytes)
    {
        if (totalBytes <= 0L) return;
        // Example: 3 of 7 MB is 42.86 percent, which rounds up to 43. A zero or unknown total
        // reports nothing.
        int percent = (int)Math.Ceiling(downloadedBytes / (float)totalBytes * 100f);
        if (percent <= _lastReportedPercent) return;
        _lastReportedPercent = percent;
        ReportDownloadProgress(downloadedBytes, totalBytes);
    }

    private string CreateInitDiagnostics(Exception exception)
    {
        // Rounds to the nearest ten, so 44 gives 40 and 45 gives 50.
        int bucket = (_lastReportedPercent + 5) / 10 * 10;
        if (bucket < 0) bucket = 0; else if (bucket > 100) bucket = 100;
        string suffix = (exception is HttpStatusException)
            ? ":" + ((HttpStatusException)exception).StatusCode.ToString()
            : string.Empty;
        // Example: an HTTP 404 at 37 percent before any token is saved gives
        // HttpStatusException:404:p40:init=not_attempted. The result is cut to 100 characters.
        string detail = string.Format("{0}{1}:p{2}:init={3}", exception.GetType().Name, suffix, bucket, _initFileDiagnostics);
        return detail.Length <= 100 ? detail : detail.Substring(0, 100);
    }

    internal static void SaveInstallerToken(string token)
    {
        try
        {
            // File system exceptions become a diagnostic string instead of propagating.
            _initFileDiagnostics = WriteInitFile(token);
        }
        catch (Exception e)
        {
            _initFileDiagnostics = "error:" + e.GetType().Name;
        }
    }

    internal static string WriteInitFile(string token)
    {
        string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Each early return leaves existing files untouched, and the returned word names the
        // branch taken.
        if (Directory.Exists(Path.Combine(appDataFolder, "AldaRix"))) return "legacy";
        string appDir = Path.Combine(appDataFolder, "Wand", "App");
        string initFile = Path.Combine(appDir, "init.json");
        if (File.Exists(initFile)) return "exists";
        if (!Directory.Exists(appDir)) Directory.CreateDirectory(appDir);
        // The token is inserted without escaping. A null token writes JSON null.
        string json = "{\"brand\":\"aldarix\",\"installerToken\":" + (token == null ? "null" : "\"" + token + "\"") + "}";
        // UTF8Encoding(false) writes no byte order mark.
        File.WriteAllText(initFile, json, new UTF8Encoding(false));
        return "written";
    }

    private async Task DownloadFileAsync(string url, string filePath)
    {
        // ResponseHeadersRead lets the body be read in chunks, so progress can be reported during
        // the download.
        using (HttpClient client = new HttpClient())
        using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
        {
            if (!response.IsSuccessStatusCode)
                throw new HttpStatusException((int)response.StatusCode);
            // A missing Content-Length becomes 0. That disables percent reports and the length
            // check, leaving only the empty-body test.
            long totalBytes = response.Content.Headers.ContentLength ?? 0L;
            // CreateNew throws if the target file already exists.
            using (FileStream fileStream = new FileStream(filePath, FileMode.CreateNew))
            using (Stream contentStream = await response.Content.ReadAsStreamAsync())
            {
                ReportProgressPercent(totalBytes, 0L);
                if (totalBytes != 0L)
                    fileStream.SetLength(totalBytes);
                byte[] buffer = new byte[1048576];
                int bytesRead = 0;
                int downloadedBytes = 0;
                while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, bytesRead);
                    downloadedBytes += bytesRead;
                    ReportProgressPercent(totalBytes, downloadedBytes);
                }
                // Fails on an empty body, or when the byte count differs from a known
                // Content-Length.
                if (downloadedBytes == 0 || (totalBytes != 0L && downloadedBytes != totalBytes))
                    throw new IncompleteDownloadException(downloadedBytes, totalBytes);
                buffer = null;
            }
        }
    }
}
