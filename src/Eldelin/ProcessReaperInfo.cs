using System;
using System.IO;

namespace Eldelin;

/// <summary>
/// Where the standalone reaper executable lies: beside the running program.
/// </summary>
public static class ProcessReaperInfo
{
	public static string Exe => Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "ProcessReaper.exe" : "ProcessReaper");
}
