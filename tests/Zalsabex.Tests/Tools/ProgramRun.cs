using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Zalsabex.Tests.Tools
{
    /// <summary>
    /// Runs a program the tests reference (its dll beside the test assembly) as its users do, in a
    /// working directory of the test's, and ends it by its process id if it outlives the limit.
    /// </summary>
    static class ProgramRun
    {
        public static (int Exit, string Out, string Err) Run(string program, string workdir, params string[] args) =>
            Run(program, workdir, new Dictionary<string, string>(), args);

        /// <summary>The same run with variables of the user's environment set, as a shell sets them.</summary>
        public static (int Exit, string Out, string Err) Run(string program, string workdir, IDictionary<string, string> env, params string[] args)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = workdir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["NO_COLOR"] = "1";
            foreach (var kv in env)
                start.Environment[kv.Key] = kv.Value;
            using var process = System.Diagnostics.Process.Start(start);
            var stdout = process.StandardOutput.ReadToEndAsync();
            var stderr = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(TimeSpan.FromSeconds(50)))
            {
                process.Kill();
                process.WaitForExit();
            }
            return (process.ExitCode, stdout.Result, stderr.Result);
        }
    }
}
