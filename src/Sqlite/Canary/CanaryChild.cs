using System;
using System.Text;
using System.Text.Json;
using Zalsabex;
using Eldelin;

namespace Sqlite.Canary
{
    // The child host's main: run the shared runner's work and print its result
    // as one line of JSON on stdout.
    public static class CanaryChild
    {
        public const string ArgumentPrefix = "-sqlitecanary=";
        public const string FaultPrefix = "-sqlitecanaryfault=";

        public static int Run(string[] argv)
        {
            string dir = CanaryChildArgument.GetDirectory(argv);
            var fault = CanaryFault.None;
            foreach (var argument in argv)
            {
                // The last recognised fault argument wins; unknown names leave None.
                if (argument.StartsWith(FaultPrefix, StringComparison.Ordinal)
                    && CanaryNames.TryParseFault(argument.Substring(FaultPrefix.Length), out var f))
                    fault = f;
            }

            // Keep a faulted child quiet: no crash dialog.
            WindowsCrashDialog.DisableWindowsCrashDialog();

            // Run never throws, so a line is always printed unless a fault ends the process.
            var result = CanaryRunner.Run(dir, fault);

            // Raw stdout gets explicit UTF-8 bytes and one newline, so the parent reads exactly
            // one line.
            using var stdout = Console.OpenStandardOutput();
            var line = Encoding.UTF8.GetBytes(result.ToJsonLine() + "\n");
            stdout.Write(line, 0, line.Length);
            stdout.Flush();
            // Mirror the outcome in the exit code too.
            return result.Result == "pass" ? 0 : 1;
        }

    }
}
