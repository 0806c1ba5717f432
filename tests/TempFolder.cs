using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A temporary folder, optionally named by an environment variable until it is disposed.
/// </summary>
internal sealed class TempFolder : IDisposable
{
    internal readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string _variable;
    private readonly string _previous;

    internal TempFolder(string variable = null)
    {
        Directory.CreateDirectory(Path);
        _variable = variable;
        if (variable != null)
        {
            _previous = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, Path);
        }
    }

    /// <summary>
    /// Writes a shell script with its run bit that plays an installed program: it leaves its
    /// working folder and arguments, a line each, in the file mark and exits with exitCode.
    /// </summary>
    internal string Script(string relativePath, string mark, int exitCode = 0)
    {
        string file = System.IO.Path.Combine(Path, relativePath);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
        File.WriteAllText(file, string.Format("#!/bin/sh\nprintf '%s\\n' \"$PWD\" \"$@\" > '{0}.tmp'\nmv '{0}.tmp' '{0}'\nexit {1}\n", mark, exitCode));
        Process.Start("chmod", "+x " + file).WaitForExit();
        return file;
    }

    internal static string[] WaitFor(string mark)
    {
        for (int i = 0; i < 200 && !File.Exists(mark); i++)
            Thread.Sleep(50);
        return File.ReadAllLines(mark);
    }

    public void Dispose()
    {
        if (_variable != null)
            Environment.SetEnvironmentVariable(_variable, _previous);
        Directory.Delete(Path, true);
    }
}
