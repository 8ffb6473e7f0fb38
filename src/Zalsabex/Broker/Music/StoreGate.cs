using Base;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Sqlite.Kv;
using Messaging;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Opens a versioned store read-only, decides whether it may be migrated,
/// and verifies that this build's row mapping keeps every known field of
/// each stored record before the upgrade writes anything.
///
/// For every record still held as a blob, the message is rebuilt from the
/// rows the mapping captures off it and compared with the decoded blob. If
/// the two differ, the rows cannot be the whole record, and the store is
/// refused while it is still at its old version and still has every blob.
/// </summary>
internal static class StoreGate
{
	/// <summary>
	/// What a gate over a store that has nothing to refuse found among the
	/// records still held as blobs.
	/// </summary>
	/// <param name="Records">
	/// How many blob records the pass read.
	/// </param>
	/// <param name="WithUnknownFields">
	/// Of those, how many carry fields this build does not know.
	/// </param>
	/// <param name="OlderEncoding">
	/// Of those, how many are stored in an encoding other than the one this
	/// build writes.
	/// </param>
	internal readonly record struct Counts(long Records, long WithUnknownFields, long OlderEncoding);

	/// <summary>
	/// A test seam. Given the type and the message rebuilt from the rows,
	/// it returns the message the rest of the gate checks instead, so a
	/// test can hand in one that has lost a field and watch the gate refuse
	/// the store on it.
	/// </summary>
	internal static Func<byte, IMessage, IMessage> RoundTripFault;

	/// <summary>
	/// A test seam. Given the type and the message the rows rebuild without
	/// its blob, it returns the message the gate checks instead.
	/// </summary>
	internal static Func<byte, IMessage, IMessage> RebuildFault;


	/// <summary>
	/// Refuses a store this build may not open or upgrade, and counts the
	/// records still held as blobs.
	/// </summary>
	internal static Counts Check(StorePath store, int topVersion)
	{
		// Read-only with pooling off, so the gate cannot change the store and leaves no pooled
		// handle open on the file once the upgrade takes it over.
		var builder = new SqliteConnectionStringBuilder
		              {
		                          DataSource = store.MainFile,
		                          Mode = SqliteOpenMode.ReadOnly,
		                          Pooling = false
		              };

		using var conn = SqliteEngine.Connect(builder.ToString());
		conn.Open();

		long version;
		using (var cmd = conn.CreateCommand())
		{
			cmd.CommandText = "PRAGMA user_version";
			version = Convert.ToInt64(cmd.ExecuteScalar(),
			                          CultureInfo.InvariantCulture);
		}

		// Stays null when the store has no music metadata record, which the migration gate
		// receives as it is.
		int? musicVersion = null;
		var meta = _KvGet(conn, MusicDatabase.KEY(0));
		if (meta != null)
		{
			var pos = 0;
			musicVersion = BinaryHelper.ReadInteger(meta, ref pos);
		}

		// A missing path entry reaches the gate as an empty string rather than null.
		var path = _KvGet(conn, MusicDatabase.KEY(91));
		var path_text = path == null ? "" : Encoding.UTF8.GetString(path);

		var verdict = MigrationGate.Decide(version, musicVersion, path_text,
		                                    topVersion);
		// A refusal throws from _Refuse, so nothing below runs for a store the gate turns down.
		if (verdict.IsFailure)
		{
			_Refuse(MigrationGate.ReasonOf(verdict),
			        $"the store at '{store.MainFile}' (storage version {version}) is refused: {verdict.ErrorText}");
		}

		// A null music version fails this comparison and falls through to the blob pass with
		// version 0.
		if (musicVersion >= 10)
		{
			// An already upgraded store: only its filled columns are checked.
			_CheckFilledColumns(conn, musicVersion.Value);
			// No blob pass runs here, so every count comes back zero.
			return default;
		}

		long records = 0;
		long unknown = 0;
		long older = 0;

		foreach (var type in PromotedAccessors.PromotedRecordTypes)
		{
			// Only the record types whose rows step ten fills are compared
			// blob by blob.
			if (!MusicDatabase.FillsRowsAtStepTen(type))
			{
				continue;
			}

			// A null music version reads as 0 here, which takes the kv range in _Blobs.
			foreach (var row in _Blobs(conn, type, musicVersion.GetValueOrDefault()))
			{
				var key = row.Key;
				var blob = row.Value;
				records++;

				var msg       = _DecodeRecord(type, key, blob);
				// Rebuilt from the values as captured, not in the shape SQLite returns them;
				// CheckRecord covers that shape.
				var rebuilt   = _RoundTrip(type, msg, key);

				// One lossy record refuses the whole store, and the throw stops the pass before
				// any later record is read.
				if (!PromotedAccessors.KnownFieldsEqual(type, msg, rebuilt))
				{
					_Refuse(DatabaseRefusal.CannotOpen,
					        $"the rows of record type {type} do not keep every known field of key {Convert.ToHexStringLower(key)}; "
					      + "this build's mapping loses data, and the store is left unchanged");
				}

				if (PromotedAccessors.HasUnknownFields(type, msg))
				{
					unknown++;
				}

				// A blob that re-encodes to different bytes was written by another encoding; it
				// still decodes, so it is only counted.
				if (!MusicDatabase.Encode(msg).AsSpan().SequenceEqual(blob))
				{
					older++;
				}
			}
		}

		// Runs after the blob comparison, so a model loss found above is always reported first.
		_CheckFilledColumns(conn, musicVersion.GetValueOrDefault());

		return new Counts(records, unknown, older);
	}


	/// <summary>
	/// The record one row's blob decodes to; a blob that cannot be read as
	/// the record its slot names raises a corruption error.
	/// </summary>
	private static IMessage _DecodeRecord(byte recordtype, byte[] key, byte[] blob)
	{
		// Decode leaves fault set whenever it returns null, so fault is not dereferenced on
		// success.
		return Decode(recordtype, key, blob, out var fault)
		    ?? throw _Corrupt(fault.Reason, fault.Inner);
	}

	/// <summary>
	/// The message one row's blob decodes to, or null with the reason it
	/// could not be read in <paramref name="fault"/>: a blob that does not
	/// load and a blob that holds a different type both surface there,
	/// without raising anything.
	/// </summary>
	internal static IMessage? Decode(byte recordtype, byte[] key, byte[] blob, out RecordFault fault)
	{
		var name = _Name(recordtype, key);

		IMessage? msg;
		try
		{
			msg = global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(blob);
		}
		catch (Exception e)
		{
			fault = new RecordFault($"{name} does not decode: {e.Message}",
			                        false, e);
			return null;
		}

		// A null message and a message of another type both land here; the text then shows an
		// empty name for the null case.
		if (msg is null || msg.MessageTypeName != PromotedAccessors.MessageTypeName(recordtype))
		{
			fault = new RecordFault(
			    $"{name} holds a '{msg?.MessageTypeName}', not a '{PromotedAccessors.MessageTypeName(recordtype)}'",
			    false, null);
			return null;
		}

		// Only read when null is returned, so the null-forgiving value is never used.
		fault = null!;
		return msg;
	}


	/// <summary>
	/// Checks the columns of each promoted record type whose check applies
	/// below the store's music version.
	/// </summary>
	private static void _CheckFilledColumns(SqliteConnection conn, int musicVersion)
	{
		foreach (var type in PromotedAccessors.PromotedRecordTypes)
		{
			// A type with no cutoff returns null and is skipped; the check runs only while the
			// store is still below that version.
			if (_CheckedBelow(type) is int below && musicVersion < below)
			{
				_CheckColumns(conn, type, musicVersion);
			}
		}
	}


	/// <summary>
	/// The music version below which a record type's columns are checked:
	/// 19 for record type 20, otherwise the version the database merges
	/// that type's reads at.
	/// </summary>
	private static int? _CheckedBelow(byte recordtype)
	{
		if (recordtype != 20)
		{
			return MusicDatabase.MergedReadVersion(recordtype);
		}

		// Type 20 uses a fixed cutoff of 19 instead of the merged-read version.
		return 19;
	}


	/// <summary>
	/// One record type's rows, checked against its blobs. A record whose
	/// mapping loses data refuses the store; any other damage is counted
	/// and logged for a cloud cache, and raised as corruption for every
	/// other record type.
	/// </summary>
	private static void _CheckColumns(SqliteConnection conn, byte recordtype, int musicVersion)
	{
		long dropped = 0;
		string? first = null;

		foreach (var pair in _Blobs(conn, recordtype, musicVersion))
		{
			var key  = pair.Key;
			var blob = pair.Value;

			// A lossy fault refuses before the cloud-cache test, so data loss is never merely
			// counted.
			if (CheckRecord(recordtype, key, blob) is { } fault)
			{
				if (fault.Lossy)
				{
					_Refuse(DatabaseRefusal.CannotOpen, fault.Reason
					      + "; this build's mapping loses data, and the store is left unchanged");
				}

				// Damage in anything but a cloud cache stops the check as corruption; cached
				// records can be fetched again, so they are counted.
				if (!MusicDatabase.IsCloudCache(recordtype))
				{
					throw _Corrupt(fault.Reason, fault.Inner);
				}

				dropped++;
				// Only the first reason is kept, to keep the warning to one line per type.
				first ??= fault.Reason;
			}
		}

		// Logs nothing when dropped is zero.
		LogDamaged("gate", "kept", recordtype, dropped, first);
	}


	/// <summary>
	/// Logs how many damaged cloud-cache records of one record type a pass
	/// found, what it did with them, and the first reason.
	/// </summary>
	internal static void LogDamaged(string site, string action, byte recordtype,
	                                long count, string? first)
	{
		if (count > 0)
		{
			Base.Log.WriteWarning($"[music/db] {site}: {action} {count} damaged cloud-cache records of record type {recordtype}; the first: {first}");
		}
	}


	/// <summary>
	/// One record's rejection from <see cref="CheckRecord"/>: what it is
	/// in words, whether this build's mapping loses data, and the exception
	/// behind it.
	/// </summary>
	internal sealed record RecordFault(string Reason, bool Lossy, Exception? Inner);


	/// <summary>
	/// A record whose rows cannot be encoded.
	/// </summary>
	internal static RecordFault Unencodable(byte recordtype, byte[] key, InvalidOperationException e)
	{
		return new RecordFault(
		    $"{_Name(recordtype, key)} has a column that cannot be encoded: {e.Message}",
		    false, e);
	}


	/// <summary>
	/// Names a record by its record type and its key in lowercase hex.
	/// </summary>
	private static string _Name(byte recordtype, byte[] key)
	{
		return $"record type {recordtype} key {Convert.ToHexStringLower(key)}";
	}


	/// <summary>
	/// What this build's mapping does to one stored record: null when its
	/// rows give back every field of the message, otherwise the fault. A
	/// blob that does not decode, is not the message its slot names, or
	/// has a column the mapping cannot encode, is not lossy; rows that do
	/// not give back or rebuild every field are.
	/// </summary>
	internal static RecordFault? CheckRecord(byte recordtype, byte[] key, byte[] blob)
	{
		if (Decode(recordtype, key, blob, out var fault) is not { } msg)
		{
			return fault;
		}

		object?[] values;
		List<object?[]>[] children;
		try
		{
			var map = PromotedAccessors.CaptureRows(recordtype, msg, key);
			// Captured values are converted to the shape SQLite hands back, so the comparison sees
			// what a read of the rows would return.
			values = map.Parent.Select(c => _AsSqliteReturns(c.Value)).ToArray();
			children = map.Children.Select(rows => rows.Select(r =>
			    r.Select(c => _AsSqliteReturns(c.Value)).ToArray()).ToList()).ToArray();
		}
		catch (InvalidOperationException e)
		{
			return Unencodable(recordtype, key, e);
		}

		// Defaults go on the decoded message before comparing, so fields the columns fill with
		// defaults do not count as lost.
		PromotedAccessors.ApplyDefaults(recordtype, msg);
		if (RoundTripFault is not null)
		{
			msg = RoundTripFault(recordtype, msg);
		}

		string? lost;
		try
		{
			lost = PromotedAccessors.ColumnsRoundTrip(recordtype, msg,
			                                          values, children);
		}
		catch (InvalidOperationException e)
		{
			return new RecordFault(
			    $"{_Name(recordtype, key)} has a field that cannot be compared with its column: {e.Message}",
			    false, e);
		}

		if (lost is not null)
		{
			return new RecordFault(
			    $"the columns of {_Name(recordtype, key)} do not give back every field (column {lost})",
			    true, null);
		}

		// A partial projection cannot rebuild the message from its rows.
		if (!PromotedAccessors.CoversEveryField(recordtype))
		{
			return null;
		}

		// The first parent value is replaced with the key tail of the message's own key column, so
		// the rebuild gets the key in the form the rows store it.
		values[0] = PromotedAccessors.ToKeyTail(PromotedAccessors.Capture(recordtype, msg)[0]);
		// Writes the row values back onto the message so both sides compared below come from the
		// same values.
		PromotedAccessors.Apply(recordtype, msg, values, children);

		return PromotedAccessors.KnownFieldsEqual(recordtype, msg, _Rebuilt(recordtype, values, children))
		     ? null
		     : new RecordFault(
		           $"the rows of {_Name(recordtype, key)} do not rebuild every known field without its blob",
		           true, null);
	}


	/// <summary>
	/// The message the rows rebuild without any blob.
	/// </summary>
	private static IMessage _Rebuilt(byte recordtype, object?[] values,
	                                 List<object?[]>[] children)
	{
		var rebuilt = MusicDatabase.FromRows(recordtype, values, children);
		if (RebuildFault is not null)
		{
			rebuilt = RebuildFault(recordtype, rebuilt);
		}

		return rebuilt;
	}


	/// <summary>
	/// A bound value in the shape SQLite returns it: booleans and integers
	/// as <c>long</c>, doubles as the database stores them, anything else
	/// as it is.
	/// </summary>
	private static object _AsSqliteReturns(object? v)
	{
		// SQLite gives integers back as Int64, so 1 for true and 7 for int 7 both return as long;
		// without this a bound value would not match what a read returns.
		return v switch
		{
		    bool b   => (long)(b ? 1 : 0),
		    int n    => (long)n,
		    double d => MusicDatabase.AsStored(d)!,
		    _        => v!,
		};
	}


	/// <summary>
	/// The message rebuilt from the rows the mapping captures off
	/// <paramref name="msg"/>, with the values as they were bound.
	/// </summary>
	private static IMessage _RoundTrip(byte recordtype, IMessage msg, byte[] key)
	{
		var map = PromotedAccessors.CaptureRows(recordtype, msg, key);
		var values = map.Parent.Select(c => c.Value).ToArray();
		var children = map.Children.Select(rows => rows.Select(r =>
		    r.Select(c => c.Value).ToArray()).ToList()).ToArray();
		var back = MusicDatabase.FromRows(recordtype, values, children);
		return RoundTripFault is null ? back : RoundTripFault(recordtype, back);
	}


	/// <summary>
	/// The key and blob of every stored record of one record type: from
	/// <c>kv</c> up to music version 8, then from the type's blob table or,
	/// failing that, from the non-null blob column of its own table. A type
	/// with neither yields nothing more.
	/// </summary>
	private static IEnumerable<KeyValuePair<byte[], byte[]>> _Blobs(SqliteConnection conn,
	                                                                byte recordtype, int musicVersion)
	{
		if (musicVersion <= 8)
		{
			// kv keys for a type run from prefix 3,type up to 3,type+1; type 5 covers 03 05 .. up
			// to but not 03 06.
			var lo = new byte[] { 3, recordtype };
			// At type 255 the cast wraps to 0, so the upper bound falls below the lower one and
			// the range is empty.
			var hi = new byte[] { 3, (byte)(recordtype + 1) };
			foreach (var row in _Query(conn,
			                           "SELECT k, v FROM kv WHERE k >= @lo AND k < @hi",
			                           ("@lo", lo), ("@hi", hi)))
			{
				yield return new KeyValuePair<byte[], byte[]>(
				    ((byte[])row.key)[2..], (byte[])row.value);
			}
		}

		// The first column of a type is taken as its key column.
		var key_col = PromotedAccessors.Columns(recordtype)[0];
		var sibling = PromotedAccessors.BlobTable(recordtype);
		var table   = PromotedAccessors.TableName(recordtype);
		string? sql = null;
		// The blob table wins; the own table is read only when no blob table exists.
		if (_HasTable(conn, sibling))
		{
			sql = $"SELECT \"{key_col}\", \"Blob\" FROM \"{sibling}\"";
		}
		else if (_HasColumn(conn, table, "Blob"))
		{
			sql = $"SELECT \"{key_col}\", \"Blob\" FROM \"{table}\" "
			    + "WHERE \"Blob\" IS NOT NULL";
		}
		if (sql is null)
		{
			yield break;
		}
		foreach (var row in _Query(conn, sql))
		{
			yield return new KeyValuePair<byte[], byte[]>((byte[])row.key, (byte[])row.value);
		}
	}


	private static void _Refuse(DatabaseRefusal why, string reason)
	{
		var message = "[music/gate] " + reason;
		Base.Log.WriteError(message);
		throw new IncompatibleDatabaseVersionException(why, message);
	}


	/// <summary>
	/// Logs a corrupt stored record and returns the exception to throw
	/// for it.
	/// </summary>
	private static StoredRecordCorruptException _Corrupt(string reason, Exception? inner)
	{
		var message = "[music/gate] " + reason;
		Base.Log.WriteError(message);
		return new StoredRecordCorruptException(message, inner);
	}


	private static byte[]? _KvGet(SqliteConnection conn, byte[] musicKey)
	{
		var key = new byte[musicKey.Length + 1];
		// Music keys are stored in kv under prefix byte 3, the same prefix _Blobs ranges over.
		key[0] = 3;
		Array.Copy(musicKey, 0, key, 1, musicKey.Length);
		foreach (var row in _Query(conn, "SELECT k, v FROM kv WHERE k = @k", ("@k", key)))
		{
			// Returns the first match; an empty result gives null.
			return (byte[])row.value;
		}
		return null;
	}


	private static bool _HasTable(SqliteConnection conn, string table)
	{
		// Both columns select name only because _Query reads exactly two columns per row.
		return _Query(conn,
		              "SELECT name, name FROM sqlite_master WHERE type = 'table' AND name = @n",
		              ("@n", table)).Any();
	}


	private static bool _HasColumn(SqliteConnection conn, string table, string column)
	{
		return _Query(conn,
		              "SELECT name, type FROM pragma_table_info(@t) WHERE name = @c",
		              ("@t", table), ("@c", column)).Any();
	}


	/// <summary>
	/// Runs <paramref name="sql"/> and yields each row's two columns as
	/// SQLite returned them.
	/// </summary>
	private static IEnumerable<(object key, object value)> _Query(SqliteConnection conn, string sql,
	                                                              params (string name, object value)[] args)
	{
		using var cmd = conn.CreateCommand();
		cmd.CommandText = sql;
		foreach (var (name, value) in args)
		{
			cmd.Parameters.AddWithValue(name, value);
		}

		using var reader = cmd.ExecuteReader();
		// Lazy: the command and reader stay open until the caller finishes or leaves the loop.
		while (reader.Read())
		{
			yield return (reader.GetValue(0), reader.GetValue(1));
		}
	}
}
