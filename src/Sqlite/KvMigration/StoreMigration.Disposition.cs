/*
 * Publishes a converted SQLite file and cleans up around it. MoveIntoPlace checks the temp file
 * against the known storage version, moves it onto the destination and reports whether the rename
 * is durable. _DeleteTemp removes a temp store's files and has the converter remove its working
 * files. _FreezeLevelDb renames the LevelDB to its .bak name and syncs the directory. LogWriter
 * forwards converter output lines to the log.
 */
using System.Text;
using Base;
using Base.IO;
using Sqlite.Kv;
using Sqlite.KvConvert;

namespace Sqlite.KvMigration;

internal static partial class StoreMigration
{
	internal static bool MoveIntoPlace(StorePath tmp, StorePath dest) => MoveIntoPlace(tmp, dest, PublishSteps.Native);

	// Checks the converted file, then moves it onto the destination. False when the file is in
	// place but its rename may not be durable.
	internal static bool MoveIntoPlace(StorePath tmp, StorePath dest, PublishSteps publish)
	{
		// The check runs before any rename, so a file that fails it never reaches the destination.
		Database.RequireConvertedFile(tmp, KnownStorageVersion);
		bool durable;
		try
		{
			durable = tmp.MoveOnto(dest, publish);
		}
		catch (IOException e)
		{
			// The rethrow names the temp file and keeps the original exception as the inner one.
			throw new IOException("could not move '" + tmp.MainFile + "' into place: " + e.Message, e);
		}

		if (durable)
			return true;

		Log.WriteError("[sqlitemigration] {0} is in place, but its rename may not be durable; not freezing the LevelDB now.", dest.MainFile);
		return false;
	}

	private static void _DeleteTemp(StorePath tmp)
	{
		// Each file is tried on its own; a failed delete is logged and the loop goes on.
		foreach (var file in tmp.Files)
		{
			try
			{
				if (File.Exists(file))
				{
					Log.WriteInfo("[sqlitemigration] deleting file from interrupted migration: " + file);
					File.Delete(file);
				}
			}
			catch (Exception e)
			{
				Log.WriteWarning("[sqlitemigration] could not delete " + file + ": " + e.Message);
			}
		}

		try
		{
			// Cleanup mode with the same Dest lets the converter find its working files beside the
			// temp file.
			Converter.Run(new ConvertOptions
			{
				Dest = tmp.MainFile,
				Cleanup = true,
				Log = new LogWriter(),
			});
		}
		catch (Exception e)
		{
			Log.WriteWarning("[sqlitemigration] could not delete the converter's working files beside " + tmp.MainFile + ": " + e.Message);
		}
	}

	private static void _FreezeLevelDb(string dbdir, string reason)
	{
		Log.WriteInfo("[sqlitemigration] renaming {0} to {1}: {2}", LevelDbPath(dbdir), FrozenLevelDbPath(dbdir), reason);
		try
		{
			Directory.Move(LevelDbPath(dbdir), FrozenLevelDbPath(dbdir));
			try
			{
				// Syncing the parent directory makes the rename persist. A sync failure is only
				// warned about because the rename has already happened.
				NativeFile.FsyncDirectory(dbdir);
			}
			catch (Exception fsync)
			{
				Log.WriteWarning("[sqlitemigration] could not fsync {0} after the rename: {1}", dbdir, fsync.Message);
			}
		}
		catch (Exception e)
		{
			// The failure is logged, not thrown, because the SQLite file is already published by
			// this point.
			Log.WriteError("[sqlitemigration] migration completed but {0} could not be renamed to {1}; continuing on SQLite, and the next login edge renames it. {2}",
				LevelDbPath(dbdir), FrozenLevelDbPath(dbdir), e);
		}
	}

	private class LogWriter : TextWriter
	{
		public override Encoding Encoding => Encoding.UTF8;

		public override void WriteLine(string value)
		{
			// Blank and whitespace-only lines are dropped.
			if (!string.IsNullOrWhiteSpace(value))
			{
				Log.WriteInfo($"[sqlitemigration] {value}");
			}
		}

		/// <summary>
		/// Single characters are discarded; only whole lines written through WriteLine(string)
		/// reach the log.
		/// </summary>
		public override void Write(char value)
		{
		}
	}
}
