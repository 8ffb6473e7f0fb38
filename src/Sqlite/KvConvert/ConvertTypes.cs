using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Sqlite.Kv;

namespace Sqlite.KvConvert;

/// <summary>
/// ExitCode travels with the message so a caller can end the process with a code that depends on
/// the failure.
/// </summary>
public class ConvertException : Exception { public readonly int ExitCode; public ConvertException(int exitCode, string message) : base(message) { ExitCode = exitCode; } }

public sealed class SourceOpenException : ConvertException {
	public readonly bool HeldLock;
	public SourceOpenException(string dir, Exception native) : base(3, _Describe(dir, native, out var held)) { HeldLock = held; }
	private static string _Describe(string dir, Exception native, out bool held) {
		var m = native.Message ?? "";
		// A held lock is recognised by either of two message shapes: one starting "IO error: lock
		// ", or one starting "IO error: " and ending "Could not lock file.". Other messages leave
		// held false.
		held = m.StartsWith("IO error: lock ", StringComparison.Ordinal)
			|| (m.StartsWith("IO error: ", StringComparison.Ordinal) && m.EndsWith("Could not lock file.", StringComparison.Ordinal));
		// The copy-not-original note is always appended, because opening the source can write to
		// it even when no lock is held.
		return $"could not open LevelDB at '{dir}': {native.Message}\n"
			+ (held ? "  If a broker is running against this database, stop it.\n" : "")
			+ "  Note that converting an ORIGINAL is unsafe anyway: opening a LevelDB replays\n  its log and may compact, so reading the source writes to it. Convert a COPY.";
	}
}

public class ConvertOptions
{
	public string Source;							// Required.
	public string Dest;								// Required.
	public bool Verify = true;
	/// <summary>
	/// Any other negative value is not given a meaning here.
	/// </summary>
	public int Sample = 1000;						// entries to spot-check against the source; -1 = every entry
	public PublishSteps Publish;
	public int PageSize;							// 0 = DatabaseOptions.EnsurePublished's safe default (64 KiB); any other value must be a power of two in [512, 65536]
	public int BatchMB = 64;						// flush cadence by buffered bytes
	public bool StatOnly;
	public bool AllowEmpty;
	internal bool LeakBuffersForCanaryTest;			// TEST ONLY, set via the NativeMemory canary: compact 0, AllowEmpty, no PublishMemtable - leak every destination buffer so the canary must break
	public bool Cleanup;
	public string RunTag;					        // scratch-file prefix; generate unique ones in any parallel caller
	internal int ThrowAfterRowsForTest;				// TEST ONLY: > 0 makes DoCopy throw once at least this many entries are buffered,
													// while it holds unfinished native iterators - the in-flight-throw scenario the abort
													// path exists for. Clears itself so the abort path's own cleanup runs unmolested.
	internal System.Action AfterReadbackOpenForTest;	// TEST ONLY: invoked between VERIFY's two readback Database.Open calls, so a test can pin
	                                                // the v23->v24 BuildResult contract: the first handle's finalizer must join before VERIFY
	                                                // proceeds, with no GC.WaitForPendingFinalizers - i.e. no LSAN reports on the fatal path.
	internal System.Func<string, Database> OpenReadbackForTest;	// TEST ONLY: replaces the Database.Open a verify/sample pass uses for the BUILT db; lets a test substitute a
	                                                // connection whose open outlasts the wall-clock pass limit, to drive the timeout -> retire path.
	public TextWriter Log = Console.Out;
}

public class PrefixStat { public long Entries, KeyBytes, ValBytes; public int MaxValBytes; }

public class ConvertResult
{
	public string Source, Dest;
	public long Entries, KeyBytes, ValBytes, EmptyKeys;
	/// <summary>
	/// Keyed by a key's first byte. Keys with no first byte are counted in EmptyKeys instead.
	/// </summary>
	public SortedDictionary<byte, PrefixStat> Prefixes = new SortedDictionary<byte, PrefixStat>();
	/// <summary>
	/// Populated only for keys shaped records/&lt;n&gt;/, keyed by the parsed n; other keys count
	/// only under Prefixes.
	/// </summary>
	public SortedDictionary<int, PrefixStat> RecordTypes = new SortedDictionary<int, PrefixStat>();	// keys only: records/<n>/
	public TimeSpan CopyElapsed, VerifyElapsed;
	public long VerifiedEntries;
	public int SampleChecked;
	/// <summary>
	/// -1 means the destination file size was never measured.
	/// </summary>
	public long DestFileBytes = -1;
}
