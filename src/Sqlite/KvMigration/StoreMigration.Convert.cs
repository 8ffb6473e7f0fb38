/*
 * Runs the in-app LevelDB-to-SQLite conversion and two older directory chores. Convert clears
 * leftovers of an earlier attempt, runs Precheck, converts into the temp path with verification,
 * publishes the result with MoveIntoPlace and then freezes the LevelDB. Refusals and failures of
 * the conversion or publish come back as a ConversionFailure on the returned outcome rather than
 * as thrown exceptions. MigrateToV4IfNeeded renames the broker_1 to broker_3 directories forward
 * to broker_4. RefuseIfInterruptedVacuum stops the boot when a vacuum's .prev or .tmp copy exists
 * without the live directory.
 */
using System.Diagnostics;
using Base;
using Zalsabex.Kv;
using Sqlite.Kv;
using Sqlite.KvConvert;

namespace Sqlite.KvMigration;

internal static partial class StoreMigration
{
	// Runs the converter with its checks on into a temporary file, then moves the destination
	// into place and renames the LevelDB aside.
	internal static ConversionOutcome Convert(string dbdir, long? forcedavailable, int? maxpath, PublishSteps publish, Func<bool> mayFreeze = null)
	{
		var src = LevelDbPath(dbdir);
		var dst = SqlitePath(dbdir);
		var tmp = TempPath(dbdir);
		var stopwatch = Stopwatch.StartNew();
		var result = new ConversionOutcome();

		Log.WriteInfo("[sqlitemigration] ==================================================================");
		Log.WriteInfo("[sqlitemigration] ===[ Database Migration (LevelDB -> SQLite) ]=====================");
		Log.WriteInfo("[sqlitemigration] ==================================================================");

		// Leftover temp files live in dbdir, so clearing them first also returns their space
		// before Precheck measures what is free.
		_DeleteTemp(tmp); // A previous attempt that did not finish.

		// With no maxpath given, MaxSqlitePath is 251 on Windows and int.MaxValue elsewhere, so
		// the length check can only refuse on Windows.
		var precheck = Precheck(dbdir, forcedavailable, maxpath ?? MaxSqlitePath);
		result.RequiredBytes = precheck.RequiredBytes;
		result.AvailableBytes = precheck.AvailableBytes;
		// A refusal returns before the converter starts, so no temp file, destination file or
		// LevelDB rename results from this call.
		if (precheck.Verdict != PrecheckVerdict.Proceed)
		{
			result.Failure = precheck.Verdict == PrecheckVerdict.PathTooLong
				? ConversionFailure.PathTooLong
				: ConversionFailure.TooLittleSpace;
			result.Message = precheck.Message;
			Log.WriteWarning("[sqlitemigration] REFUSED: " + result.Message);
			return result;
		}
		var leveldbBytes = precheck.LevelDbBytes;

		try
		{
			// The converter writes to the temp path, not the destination. A crash mid-run leaves
			// only temp files, which the next call's _DeleteTemp removes. AllowEmpty lets an empty
			// source still produce a file.
			var r = Converter.Run(new ConvertOptions
			{
				Source = src,
				Dest = tmp.MainFile,
				Verify = true,
				AllowEmpty = true,
				Log = new LogWriter(),
				RunTag = "inapp",
			});
			result.Entries = r.Entries;

			// False means the file is in place but its rename may not be durable. In that case the
			// LevelDB is left unfrozen, yet the outcome below still reports success.
			if (MoveIntoPlace(tmp, dst, publish))
			{
				// mayFreeze is consulted only after the publish, so a caller can withdraw
				// permission while the conversion ran. Declining leaves the LevelDB live beside
				// the published file.
				if (mayFreeze is null || mayFreeze())
				{
					_FreezeLevelDb(dbdir, "the migration completed");
				}
				else
				{
					Log.WriteWarning("[sqlitemigration] not freezing {0}: the caller no longer allows it",
						LevelDbPath(dbdir));
				}
			}

			result.Failure = ConversionFailure.None;
			result.Elapsed = stopwatch.Elapsed;
			Log.WriteInfo("[sqlitemigration] migrated {0:N0} entries in {1}; "
				+ "{2:N0} bytes out of {3:N0} in",
				r.Entries,
				stopwatch.Elapsed,
				new FileInfo(dst.MainFile).Length,
				leveldbBytes);
			return result;
		}
		catch (PublishAbandonedException e)
		{
			result.Message = e.Message;

			result.Failure = ConversionFailure.Abandoned;
			Log.WriteError("[sqlitemigration] ABANDONED: " + result.Message);
			return result;
		}
		catch (Exception e)
		{
			result.Message = e.Message;
			Log.WriteError("[sqlitemigration] FAILED: " + e);
			// Only the general failure path deletes the temp files; the abandoned-publish path
			// above returns without touching them.
			_DeleteTemp(tmp);

			// The order matters. A SourceOpenException with HeldLock true is not a source fault,
			// because IsSourceFault returns !HeldLock, so it falls through to SourceLocked. A
			// ConvertException counts as a source fault only with exit code 3 and a message naming
			// src.
			result.Failure = IsSourceFault(e, src) ? ConversionFailure.SourceFault
				: e is SourceOpenException { HeldLock: true } ? ConversionFailure.SourceLocked
				: ConversionFailure.Other;
			return result;
		}
	}

	// Renames the pre-v4 LevelDB directories forward to the v4 name, keeping a dated backup of
	// the oldest one.
	internal static void MigrateToV4IfNeeded(string datadir)
	{
		// First call turns null into 1, later calls add one. The backup names run
		// broker_1.db.<yyyyMMdd>.bak, then .1.bak, .2.bak until one is free.
		static void dot(ref int? v) => _ = v.HasValue ? v++ : v = 1;

		var v1 = Path.Combine(datadir, "broker_1.db");
		var v2 = Path.Combine(datadir, "broker_2.db");
		var v3 = Path.Combine(datadir, "broker_3.db");
		var v4 = Path.Combine(datadir, "broker_4.db");

		if (Directory.Exists(v1))
		{
			Log.WriteDebug("[broker/database] ==================================================================================================");
			Log.WriteDebug("[broker/database] ===[ Database Migration (1.2 -> 1.3) =============================================================");
			Log.WriteDebug("[broker/database] ==================================================================================================");

			// A broker_2.db beside broker_1.db means an earlier copy did not finish, so it is
			// removed and the copy starts clean.
			if (Directory.Exists(v2))
			{
				Log.WriteDebug("[broker/database] deleting directory from interrupted migration: {0}", v2);
				Directory.Delete(v2, true);
			}

			var today = DateTime.UtcNow.ToString("yyyyMMdd");
			int? num = null;
			var backup = Path.Combine(datadir, "broker_1.db." + today + (num.HasValue ? "." + num : "") + ".bak");
			while (Directory.Exists(backup))
			{
				dot(ref num);
				backup = Path.Combine(datadir, "broker_1.db." + today + (num.HasValue ? "." + num : "") + ".bak");
			}

			Log.WriteDebug("[broker/database] copying {0} to {1}", v1, v2);
			// Copying before moving keeps broker_1.db in place until the copy is whole. A crash
			// during the copy leaves the source intact, and the partial copy is deleted on the
			// next run.
			Utils.CopyDirectory(v1, v2);

			Log.WriteDebug("[broker/database] moving {0} to {1} (for backup)", v1, backup);
			Directory.Move(v1, backup);

			Log.WriteDebug("[broker/database] all done!");
			Log.WriteDebug("[broker/database] ==================================================================================================");
			Log.WriteDebug("[broker/database] ==================================================================================================");
			Log.WriteDebug("[broker/database] ==================================================================================================");
		}

		// Each step re-checks existence, so a single call carries broker_1 through broker_2 and
		// broker_3 to broker_4.
		if (Directory.Exists(v2))
		{
			Log.WriteDebug("[broker/database] ===[ Database Migration (v2 => v3 (zalsabex 1.8) ] =========================================================");
			Directory.Move(v2, v3);
		}

		if (Directory.Exists(v3))
		{
			Log.WriteDebug("[broker/database] ===[ Database Migration (v3 => v4 (zalsabex 2.0) ] =========================================================");
			Directory.Move(v3, v4);
		}
	}

	// The vacuum's paths: the live LevelDB, the previous copy and the incoming one.
	internal static (string Current, string Previous, string Incoming) _VacuumPaths(string datadir)
	{
		var current = LevelDbPath(datadir);
		// For example, broker_4.db gives broker_4.db.prev and broker_4.db.tmp.
		return (current, current + ".prev", current + ".tmp");
	}

	// Refuses to boot when a vacuum left its copies behind but no live LevelDB.
	internal static void RefuseIfInterruptedVacuum(string datadir)
	{
		var (current, previous, incoming) = _VacuumPaths(datadir);
		// With the live directory present, leftover vacuum copies do not block the boot.
		if (Directory.Exists(current))
		{
			return;
		}

		// The list keeps the fixed order previous then incoming and names only those that exist,
		// for the message below.
		var markers = (new[] { previous, incoming }).Where(Directory.Exists).ToArray();
		if (markers.Length == 0)
		{
			return;
		}

		throw new StorageOpenRefusedException(
			$"[broker/database] an interrupted vacuum left {string.Join(" and ", markers.Select(d => "'" + Path.GetFileName(d) + "'"))} " +
			$"in '{datadir}', with no '{Path.GetFileName(current)}' beside them. This boot will not choose " +
			$"between them, because a finished vacuum copy and an abandoned one look the same on disk. Nothing has been deleted. An operator can inspect both copies, or restore the library from a backup.");
	}
}
