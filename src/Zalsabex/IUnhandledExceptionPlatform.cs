namespace Zalsabex;

using System;
using System.Text;

/// <summary>
/// Platform glue for the unhandled-error path: runtime and UI-thread hooks plus hardware details
/// for reports.
/// </summary>
public interface IUnhandledExceptionPlatform
{
    /// <summary>
    /// Watch the runtime for unhandled exceptions and pass them to the handler.
    /// </summary>
    void WatchRuntime(Action<Exception> handler);

    /// <summary>
    /// Add a delegate to be called for exceptions raised on the UI thread.
    /// </summary>
    void AddUiThreadHook(Action<Exception> handler);

    /// <summary>
    /// Append platform specific hardware version string to StringBuilder
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    void AppendHardwareVersion(StringBuilder sb);

}
