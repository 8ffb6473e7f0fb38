using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalsabex
{
	// Pure helpers for detecting whether a process' on-disk executable has been
	// replaced since the process started.
	public static class RunningExecutableIdentity
	{
		/// <summary>
		/// Multiline makes ^ and $ match per line, so the key is found anywhere in multi-line
		/// lsappinfo output.
		/// </summary>
		static readonly Regex ExecutableInodeKey = new Regex(@"^\s*""CFBundleExecutablePathINode""=(\d+)\s*$", RegexOptions.Multiline);
		static readonly Regex ExecutablePathKey = new Regex(@"^\s*""CFBundleExecutablePath""=""(.+)""\s*$", RegexOptions.Multiline);

		// Argument string for `lsappinfo info`.
		public static string LsAppInfoArguments(int pid)
		{
			return "info -long " + pid;
		}

		// Argument string for reading a path's inode (stat -f %i prints just the number).
		public static string StatInodeArguments(string path)
		{
			return "-f %i " + QuoteArgument(path);
		}

		// Arguments are passed as a single pre-joined string, so the path is quoted,
		// escaping quotes and backslashes.
		static string QuoteArgument(string arg)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('"');
			int pending = 0;
			foreach (char c in arg) {
				if (c == '\\') {
					pending++;
				} else {
					if (c == '"') {
						sb.Append('\\', pending * 2 + 1);
					} else {
						sb.Append('\\', pending);
					}
					sb.Append(c);
					pending = 0;
				}
			}
			// Trailing backslashes are doubled so they don't escape the closing quote.
			sb.Append('\\', pending * 2);
			sb.Append('"');
			return sb.ToString();
		}

		public static ulong? ParseExecutableInode(string lsappinfoOutput)
		{
			var match = ExecutableInodeKey.Match(lsappinfoOutput ?? "");
			ulong v;
			// NumberStyles.None rejects signs, spaces and separators, so only plain digits parse;
			// anything else gives null.
			if (match.Success && ulong.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out v)) {
				return v;
			}
			return null;
		}

		// The running executable's path as reported by lsappinfo.
		public static string ParseExecutablePath(string lsappinfoOutput)
		{
			var match = ExecutablePathKey.Match(lsappinfoOutput ?? "");
			if (match.Success) {
				return match.Groups[1].Value;
			}
			return null;
		}

		public static ulong? ParseStatInode(string statOutput)
		{
			ulong v;
			// Trim is needed because stat output ends with a newline.
			if (ulong.TryParse((statOutput ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out v)) {
				return v;
			}
			return null;
		}

		// A missing inode is not evidence of change, so it never triggers a restart.
		public static bool RestartNeeded(ulong? runningInode, ulong? onDiskInode)
		{
			return runningInode != null && onDiskInode != null && runningInode.Value != onDiskInode.Value;
		}

		// True if an update is already in progress or applied-but-not-yet-restarted
		// (staged-update path still exists, or the update lock is held). The checks
		// are passed in as delegates.
		public static bool UpdateInProgress(Func<bool> stagedUpdateExists, Func<bool> updateLockAvailable)
		{
			// The lock check runs only when no staged update exists, due to short-circuit
			// evaluation.
			return stagedUpdateExists() || !updateLockAvailable();
		}

		public static bool RestartAllowed(bool restart, Func<bool> stagedUpdateExists, Func<bool> updateLockAvailable)
		{
			return restart && !UpdateInProgress(stagedUpdateExists, updateLockAvailable);
		}

		public static string ServerStagedUpdatePath(string serverExecutablePath)
		{
			// Resolves to the staged update beside the executable's directory, e.g. /A/MacOS/srv
			// gives /A/TeldeVel.app/update.
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(serverExecutablePath), "..", "TeldeVel.app", "update"));
		}

		public static string ClientStagedUpdatePath(string clientExecutablePath)
		{
			// Two levels up from the executable, e.g. /X.app/Contents/MacOS/c gives /X.app/update.
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(clientExecutablePath), "..", "..", "update"));
		}

		// The .app bundle for an executable at <bundle>/Contents/MacOS/<name>.
		public static string BundlePathForExecutable(string executablePath)
		{
			return System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(executablePath), "..", ".."));
		}

		public static bool SameExecutablePath(string a, string b)
		{
			// Ordinal comparison, so paths differing only in case count as different.
			return string.Equals(System.IO.Path.GetFullPath(a), System.IO.Path.GetFullPath(b), StringComparison.Ordinal);
		}
	}
}
