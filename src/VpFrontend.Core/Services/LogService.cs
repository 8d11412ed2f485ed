using System.IO;

namespace VpFrontend.Core.Services;

/// <summary>
/// Appends timestamped lines to VpFrontend.log in a VpFrontend folder under the user's
/// application-data folder. Callers on any thread may log, and logging never throws.
/// </summary>
public static class LogService
{
    private static readonly object Sync = new();

    private static readonly string LogFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VpFrontend", "VpFrontend.log");

    public static void Log(string message)
    {
        Write("INFO", message);
    }

    public static void LogError(string message, Exception? exception)
    {
        Write("ERROR", exception == null ? message : $"{message}: {exception}");
    }

    private static void Write(string level, string message)
    {
        try
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath)!);
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // A log that cannot be written is dropped, so logging never breaks its caller.
        }
    }
}
