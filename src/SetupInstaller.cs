/*
 * Manages a setup executable at a given path, such as the temp-folder name CreateTempInstaller
 * builds. It runs the file silently, reports success through a task, and deletes the file on
 * Dispose. A nonzero exit triggers one retry after killing other processes whose paths match the
 * brand's executable suffixes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

internal class SetupInstaller : IDisposable
{
    internal string FilePath
    {
        get
        {
            return filePath;
        }
    }

    private readonly string filePath;

    internal SetupInstaller(string path)
    {
        filePath = path;
    }

    internal static SetupInstaller CreateTempInstaller()
    {
        // GetTempPath ends with a separator, so plain concatenation forms the path; the UTC tick
        // count keeps names distinct between runs.
        return new SetupInstaller(string.Format("{0}{1}-Setup-{2}.exe", Path.GetTempPath(), BrandConstants.BrandName, DateTime.UtcNow.Ticks));
    }

    /// <summary>
    /// Deletion errors, such as the file still being in use, are swallowed.
    /// </summary>
    public void Dispose()
    {
        try
        {
            File.Delete(FilePath);
        }
        catch (Exception)
        {
        }
    }

    internal Task<bool> RunSilentlyAsync(bool killOnRetry = true)
    {
        ExitWatcher watcher = new ExitWatcher();
        watcher.KillOnRetry = killOnRetry;
        watcher.Owner = this;
        try
        {
            watcher.Process = Process.Start(new ProcessStartInfo
            {
                FileName = FilePath,
                Arguments = "--silent",
                CreateNoWindow = true,
                UseShellExecute = false,
            });
        }
        catch (Exception)
        {
            // A launch failure, such as a missing file, completes the task with false at once
            // instead of throwing.
            return Task.FromResult(false);
        }
        watcher.Completion = new TaskCompletionSource<bool>(TaskContinuationOptions.LongRunning);
        // Completion must be set and the handler attached before raising events is enabled, since
        // OnProcessExited reads both.
        watcher.Process.Exited += watcher.OnProcessExited;
        watcher.Process.EnableRaisingEvents = true;
        return watcher.Completion.Task;
    }

    private bool KillRunningInstances()
    {
        bool killed = false;
        int currentId = Process.GetCurrentProcess().Id;
        Process[] processes;
        try
        {
            processes = Process.GetProcesses();
        }
        catch (Exception)
        {
            return false;
        }
        foreach (Process process in processes)
        {
            if (process.Id != currentId)
            {
                foreach (string path in BrandConstants.ExecutablePaths)
                {
                    try
                    {
                        // A process whose main module cannot be read throws here and is skipped.
                        // Matching compares the lowercased full path against each suffix exactly
                        // as stored.
                        if (process.MainModule.FileName.ToLowerInvariant().EndsWith(path))
                        {
                            process.Kill();
                            killed = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        return killed;
    }

    private sealed class ExitWatcher
    {
        public Process Process;
        public TaskCompletionSource<bool> Completion;
        public bool KillOnRetry;
        public SetupInstaller Owner;

        /// <summary>
        /// Exit code 0 succeeds. Otherwise, when retry is allowed and at least one instance was
        /// killed, the installer reruns once with retry disabled. For example, exit 1, one process
        /// killed, and a rerun that exits 0 gives true.
        /// </summary>
        internal async void OnProcessExited(object sender, EventArgs e)
        {
            int exitCode = Process.ExitCode;
            Process.Dispose();
            bool succeeded = exitCode == 0;
            if (!succeeded)
            {
                succeeded = KillOnRetry && Owner.KillRunningInstances() && await Owner.RunSilentlyAsync(false);
            }
            Completion.SetResult(succeeded);
        }
    }
}
