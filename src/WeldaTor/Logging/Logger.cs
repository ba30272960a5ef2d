using System;
using System.IO;

namespace WeldaTor.Logging;

/// <summary>
/// Appends timestamped lines to WeldaTor.log in the WeldaTor folder under the user's local
/// application data; safe to call from several threads.
/// </summary>
public static class Logger
{
    private static readonly object _sync = new object();

    private static readonly string _logFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WeldaTor", "WeldaTor.log");

    /// <summary>
    /// Writes one line with the current time.
    /// </summary>
    /// <param name="message">The message.</param>
    public static void Log(string message)
    {
        lock (_sync)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_logFile)!);
            File.AppendAllText(_logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
        }
    }
}
