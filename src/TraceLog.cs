/*
 * Wraps the Android log: each method formats with string.Format and logs at its level under the
 * given tag, and Unexpected logs an exception's type, message and place at error level.
 */
using Android.Util;

namespace GaldaLin.TouchApp.Viewer.Android;

public static class TraceLog
{
    /// <summary>
    /// A brace in format that is not a placeholder must be doubled, or string.Format throws.
    /// </summary>
    public static void Verbose(string tag, string format, params object[] args) => Log.Verbose(tag, string.Format(format, args));
    public static void Debug(string tag, string format, params object[] args) => Log.Debug(tag, string.Format(format, args));
    public static void Info(string tag, string format, params object[] args) => Log.Info(tag, string.Format(format, args));
    public static void Warn(string tag, string format, params object[] args) => Log.Warn(tag, string.Format(format, args));
    public static void Error(string tag, string format, params object[] args) => Log.Error(tag, string.Format(format, args));
    public static void Unexpected(string tag, Exception ex, string where) => Log.Error(tag, $"Unexpected {ex.GetType().Name} in {where}: {ex.Message}");
}
