using System;

namespace Base;

/// <summary>
/// Names a child process's exit code for the log: 0 is a normal exit; any other code is named by
/// the caller's fallback where it knows the code, else reported as an error exit.
/// </summary>
public static class ExitCodes
{
    public static string Classify(int code, Func<int, string> fallback = null)
    {
        if (code == 0)
            return "normal exit";
        return fallback?.Invoke(code) ?? "error exit";
    }
}
