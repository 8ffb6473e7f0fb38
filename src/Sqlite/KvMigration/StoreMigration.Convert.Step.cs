using Base;
using Sqlite.Kv;
using Sqlite.KvConvert;

namespace Sqlite.KvMigration;

internal static partial class StoreMigration
{
	// The longest path the converter's working files reach.
	internal static string LongestWorkPath(string dbdir)
	{
		var work = new StorePath(Path.GetFullPath(Converter.WorkPath(TempPath(dbdir).MainFile)));
		// The WAL name is the longest of the working files, so checking it covers the others.
		return work.Wal;
	}

	// How much space the convert needs, and the precheck that grants it. Refusing NEVER
	// touches the destination -- the file is created when a conversion begins
	// and that is after this returns.
	internal static PrecheckResult Precheck(string dbdir, long? forcedavailable, int maxpath)
	{
		// Checked before sizing the LevelDB so an unopenable path is refused without walking the
		// source.
		if (LongestWorkPath(dbdir).Length > maxpath)
		{
			return new PrecheckResult(PrecheckVerdict.PathTooLong,
				$"the data directory path is too long: '{LongestWorkPath(dbdir)}' is over {maxpath} characters, which SQLite cannot open without Windows long paths",
				0, 0, 0);
		}

		var leveldbBytes = _DirectorySize(LevelDbPath(dbdir));
		// -1 marks a source that could not be measured; it is reported rather than treated as zero
		// bytes.
		var required = leveldbBytes < 0 ? -1 : RequiredBytes(leveldbBytes);
		var available = _AvailableBytes(dbdir);
		// An explicit forcedavailable wins over the command-line simulation.
		if ((forcedavailable ?? SimulatedLowDisk()) is { } simulated)
		{
			Log.WriteWarning($"[sqlitemigration] free space {simulated} in place of the observed {available}");
			available = simulated;
		}

		// Both must be known; an unknown size or free space refuses rather than proceeds.
		if (required >= 0 && available >= required)
			return new PrecheckResult(PrecheckVerdict.Proceed, null, leveldbBytes, required, available);

		var message = required < 0 ? "could not measure the LevelDB at '" + LevelDbPath(dbdir) + "'"
			: available < 0 ? "could not determine the free space for " + dbdir
			: $"insufficient free space: need {required:N0} bytes " +
			  $"({FREE_SPACE_MULTIPLIER}x the {leveldbBytes:N0}-byte LevelDB plus a {FREE_SPACE_FLOOR:N0}-byte floor), have {available:N0}";
		return new PrecheckResult(PrecheckVerdict.TooLittleSpace, message, leveldbBytes, required, available);
	}

	internal sealed record PrecheckResult(PrecheckVerdict Verdict, string Message,
		long LevelDbBytes, long RequiredBytes, long AvailableBytes);

	internal enum PrecheckVerdict
	{
		Proceed = 0,
		PathTooLong = 1,
		TooLittleSpace = 2,
	}
}
