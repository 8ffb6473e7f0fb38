#nullable enable

using System;

namespace Zalsabex;

/// <summary>
/// Marks a canary child-process invocation: the server re-executes its own
/// binary with this argument so that an operation runs in a separate process.
/// </summary>
public static class CanaryChildArgument {
    // An argument of the form Prefix + <directory-path>, e.g.
    //   "-sqlitecanary=" + "/var/lib/sqlite_rw"
    public const string Prefix = "-sqlitecanary=";
    /// <summary>
    /// Run returns this code when the child's work throws.
    /// </summary>
    public const int CrashExitCode = 70;

    /// <summary>
    /// The directory of a canary-child argument, or null when argv does not
    /// carry the argument at all. Last occurrence wins, matching
    /// CommandLine's option parsing.
    /// </summary>
    public static string? GetDirectory(string[] argv) {
        string? dir = null;
        foreach(var arg in argv)
            if(arg.StartsWith(Prefix, StringComparison.Ordinal))
                dir = arg.Substring(Prefix.Length);
        return dir;
    }

    /// <summary>
    /// The child-entry guard: run the child's work and return its exit code,
    /// mapping an escaped managed exception to CrashExitCode.
    /// </summary>
    public static int Run(string[] argv, Func<string[], int> entry) {
        // Every exception is swallowed, so a child failure shows only as the exit code.
        try {
            return entry(argv);
        }
        catch {
            return CrashExitCode;
        }
    }
}
