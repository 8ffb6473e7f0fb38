using System;
using Sqlite.KvMigration;

namespace RaldaVel;

/// <summary>
/// Command-line entry point; delegates to <see cref="StoreMigrationCli"/> with the
/// console output and error writers and returns its exit code.
/// </summary>
public static class Program
{
    /// <summary>
    /// The exit code returned by the shared routine becomes the process exit code unchanged.
    /// </summary>
    public static int Main(string[] args)
        => StoreMigrationCli.Main(args, Console.Out, Console.Error);
}
