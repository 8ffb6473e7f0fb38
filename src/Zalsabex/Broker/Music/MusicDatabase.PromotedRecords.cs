/*
 * Builds the byte keys for the music store's records and routes writes, reads and deletes either
 * to the plain key-value store or, for record types PromotedAccessors marks as promoted, to typed
 * SQL tables. Each key built here starts with the byte passed as first. The promoted paths strip
 * that byte to get the tail, which becomes the value of the table's first column, and the same
 * column order drives row building, the select text and deletes. When the store is promoted,
 * writing already-encoded bytes to a promoted type is refused, since that row's columns come from
 * the message. A migration step moves committed promoted records into the typed tables in batches,
 * dropping and rebuilding indexes around the move, and a preflight runs the same checks without
 * writing.
 */
using System;
using System.Linq;
using Messaging;
using Sqlite.KvMigration;

namespace Zalsabex.Broker.Music;

public partial class MusicDatabase : System.IDisposable
{
	/// <summary>
	/// Layout: first, a 4-byte UTF-8 length of str, the UTF-8 bytes, a 4-byte length of the Sooid,
	/// then the Sooid bytes. BitConverter writes the lengths in the machine's byte order. For
	/// example, str "ab" with a 3-byte Sooid gives 1+4+2+4+3 = 14 bytes. The length prefixes make
	/// the split between str and the Sooid unambiguous.
	/// </summary>
	public static byte[] KEY(byte first, string str, Sooid sooid)
	{
		// The buffer is sized by the UTF-8 byte count, not str.Length, because a non-ASCII
		// character takes more than one byte.
		var strLength = System.Text.Encoding.UTF8.GetByteCount(str);
		var sooidLength = sooid.ArrayLength;
		var result = new byte[5 + strLength + 4 + sooidLength];
		var offset = 0;
		result[offset++] = first;
		// The TryWriteBytes result can be ignored because the span is exactly the four bytes of an
		// int.
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), strLength);
		offset += 4;
		_ = System.Text.Encoding.UTF8.GetBytes(str, 0, str.Length, result, offset);
		offset += strLength;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), sooidLength);
		offset += 4;
		sooid.CopyTo(result, offset);
		return result;
	}

	/// <summary>
	/// Uses the same string prefix as the Sooid overload, followed by the id as eight BitConverter
	/// bytes. For example, str "ab" gives 1+4+2+8 = 15 bytes.
	/// </summary>
	public static byte[] KEY(byte first, string str, long id)
	{
		var strLength = System.Text.Encoding.UTF8.GetByteCount(str);
		var result = new byte[5 + strLength + 8];
		var offset = 0;
		result[offset++] = first;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), strLength);
		offset += 4;
		_ = System.Text.Encoding.UTF8.GetBytes(str, 0, str.Length, result, offset);
		offset += strLength;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 8), id);
		return result;
	}

	/// <summary>
	/// Layout: first, the 20-byte hash at offset 1, the Guid in a span of
	/// MigrationVersionWithWaveformLyrics bytes, a 4-byte fk length, then fk. The fixed 41 must
	/// equal 1 + 20 + that span + 4, or the offsets will not fit the array.
	/// </summary>
	public static byte[] KEY(byte first, Base.SHA1Hash sig, Guid sbid, Sooid fk)
	{
		var fkLength = fk.ArrayLength;
		var result = new byte[41 + fkLength];
		var offset = 0;
		result[offset++] = first;
		sig.WriteTo(result, offset);
		offset += 20;
		_ = sbid.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, MigrationVersionWithWaveformLyrics));
		offset += MigrationVersionWithWaveformLyrics;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), fkLength);
		offset += 4;
		fk.CopyTo(result, offset);
		return result;
	}

	/// <summary>
	/// Holds the type byte plus the 20 bytes the hash writes at offset 1, so the key is 21 bytes in
	/// all.
	/// </summary>
	public static byte[] KEY(byte first, Base.SHA1Hash hash)
	{
		var result = new byte[21];
		result[0] = first;
		hash.WriteTo(result, 1);
		return result;
	}

	/// <summary>
	/// Fixed at 18 bytes: first, then id0 and id1, each spread over eight slots starting with the
	/// low byte, then the mapping type. The shifts fix this byte order regardless of the machine,
	/// unlike the BitConverter overloads. A negative id is written as its two's-complement bytes.
	/// Only the enum's low byte is kept.
	/// </summary>
	public static byte[] KEY(byte first, long id0, long id1, PerformerMappingType t)
	{
		return new byte[18]
		{
			first,
			(byte)(id0 & 0xFFL),
			(byte)(((ulong)id0 >> 8) & 0xFFL),
			(byte)(((ulong)id0 >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)id0 >> 24) & 0xFFL),
			(byte)(((ulong)id0 >> 32) & 0xFFL),
			(byte)(((ulong)id0 >> 40) & 0xFFL),
			(byte)(((ulong)id0 >> 48) & 0xFFL),
			(byte)(((ulong)id0 >> 56) & 0xFFL),
			(byte)(id1 & 0xFFL),
			(byte)(((ulong)id1 >> 8) & 0xFFL),
			(byte)(((ulong)id1 >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)id1 >> 24) & 0xFFL),
			(byte)(((ulong)id1 >> 32) & 0xFFL),
			(byte)(((ulong)id1 >> 40) & 0xFFL),
			(byte)(((ulong)id1 >> 48) & 0xFFL),
			(byte)(((ulong)id1 >> 56) & 0xFFL),
			(byte)t
		};
	}

	/// <summary>
	/// Same 18-byte layout as the mapping-type overload, but the last byte is 1 for true and 0 for
	/// false.
	/// </summary>
	public static byte[] KEY(byte first, long id0, long id1, bool b)
	{
		return new byte[18]
		{
			first,
			(byte)(id0 & 0xFFL),
			(byte)(((ulong)id0 >> 8) & 0xFFL),
			(byte)(((ulong)id0 >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)id0 >> 24) & 0xFFL),
			(byte)(((ulong)id0 >> 32) & 0xFFL),
			(byte)(((ulong)id0 >> 40) & 0xFFL),
			(byte)(((ulong)id0 >> 48) & 0xFFL),
			(byte)(((ulong)id0 >> 56) & 0xFFL),
			(byte)(id1 & 0xFFL),
			(byte)(((ulong)id1 >> 8) & 0xFFL),
			(byte)(((ulong)id1 >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)id1 >> 24) & 0xFFL),
			(byte)(((ulong)id1 >> 32) & 0xFFL),
			(byte)(((ulong)id1 >> 40) & 0xFFL),
			(byte)(((ulong)id1 >> 48) & 0xFFL),
			(byte)(((ulong)id1 >> 56) & 0xFFL),
			(byte)(b ? 1 : 0)
		};
	}

	/// <summary>
	/// Same layout as the 18-byte overloads without the trailing byte. It is therefore a prefix of
	/// their keys when first, id0 and id1 match.
	/// </summary>
	public static byte[] KEY(byte first, long id0, long id1)
	{
		return new byte[17]
		{
			first,
			(byte)(id0 & 0xFFL),
			(byte)(((ulong)id0 >> 8) & 0xFFL),
			(byte)(((ulong)id0 >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)id0 >> 24) & 0xFFL),
			(byte)(((ulong)id0 >> 32) & 0xFFL),
			(byte)(((ulong)id0 >> 40) & 0xFFL),
			(byte)(((ulong)id0 >> 48) & 0xFFL),
			(byte)(((ulong)id0 >> 56) & 0xFFL),
			(byte)(id1 & 0xFFL),
			(byte)(((ulong)id1 >> 8) & 0xFFL),
			(byte)(((ulong)id1 >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)id1 >> 24) & 0xFFL),
			(byte)(((ulong)id1 >> 32) & 0xFFL),
			(byte)(((ulong)id1 >> 40) & 0xFFL),
			(byte)(((ulong)id1 >> 48) & 0xFFL),
			(byte)(((ulong)id1 >> 56) & 0xFFL)
		};
	}

	/// <summary>
	/// 29 bytes: first, the 20-byte hash at offset 1, then trackid at offset 21 as eight
	/// BitConverter bytes.
	/// </summary>
	public static byte[] KEY(byte first, Base.SHA1Hash hash, long trackid)
	{
		var result = new byte[29];
		result[0] = first;
		hash.WriteTo(result, 1);
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, 21, 8), trackid);
		return result;
	}

	/// <summary>
	/// Nine bytes: first, then val starting with the low byte. For val 1 that is first, 01, then
	/// seven zero bytes.
	/// </summary>
	public static byte[] KEY(byte first, long val)
	{
		return new byte[9]
		{
			first,
			(byte)(val & 0xFFL),
			(byte)(((ulong)val >> 8) & 0xFFL),
			(byte)(((ulong)val >> MigrationVersionWithWaveformLyrics) & 0xFFL),
			(byte)(((ulong)val >> 24) & 0xFFL),
			(byte)(((ulong)val >> 32) & 0xFFL),
			(byte)(((ulong)val >> 40) & 0xFFL),
			(byte)(((ulong)val >> 48) & 0xFFL),
			(byte)(((ulong)val >> 56) & 0xFFL)
		};
	}

	/// <summary>
	/// Holds first, the Sooid length as four bytes starting at offset 1, then the Sooid from offset
	/// 5. A 3-byte Sooid gives 8 bytes.
	/// </summary>
	public static byte[] KEY(byte first, Sooid val)
	{
		var valLength = val.ArrayLength;
		var result = new byte[5 + valLength];
		result[0] = first;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, 1, 4), valLength);
		val.CopyTo(result, 5);
		return result;
	}

	/// <summary>
	/// Two length-prefixed Sooids follow the type byte, for 1+4+key+4+val bytes.
	/// </summary>
	public static byte[] KEY(byte first, Sooid key, Sooid val)
	{
		var keyLength = key.ArrayLength;
		var valLength = val.ArrayLength;
		var result = new byte[5 + keyLength + 4 + valLength];
		var offset = 0;
		result[offset++] = first;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), keyLength);
		offset += 4;
		key.CopyTo(result, offset);
		offset += keyLength;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), valLength);
		offset += 4;
		val.CopyTo(result, offset);
		return result;
	}

	/// <summary>
	/// Holds first, the Guid, a 4-byte fk length, then fk. The fixed 21 must equal 1 + the Guid
	/// span + 4.
	/// </summary>
	public static byte[] KEY(byte first, Guid sbid, Sooid fk)
	{
		var fkLength = fk.ArrayLength;
		var result = new byte[21 + fkLength];
		var offset = 0;
		result[offset++] = first;
		_ = sbid.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, MigrationVersionWithWaveformLyrics));
		offset += MigrationVersionWithWaveformLyrics;
		_ = System.BitConverter.TryWriteBytes(System.MemoryExtensions.AsSpan(result, offset, 4), fkLength);
		offset += 4;
		fk.CopyTo(result, offset);
		return result;
	}

	/// <summary>
	/// The array length MigrationVersionWithMetadataTrack must be at least one more than
	/// MigrationVersionWithWaveformLyrics, or the Guid span starting at offset 1 would run past the
	/// end.
	/// </summary>
	public static byte[] KEY(byte first, Guid sbid)
	{
		var result = new byte[MigrationVersionWithMetadataTrack];
		result[0] = first;
		_ = sbid.TryWriteBytes(System.MemoryExtensions.AsSpan(result, 1, MigrationVersionWithWaveformLyrics));
		return result;
	}

	/// <summary>
	/// Returns without effect when the store is not promoted, when the key is null or empty, or
	/// when its first byte is not a promoted type. Otherwise it throws NotSupportedException,
	/// because a promoted row's columns are taken from a message and raw bytes carry none.
	/// </summary>
	private void _RejectPreSerializedPromotedWrite(byte[] key, string via)
	{
		if (!IsPromoted || key == null || key.Length == 0)
		{
			return;
		}
		if (!PromotedAccessors.IsPromoted(key[0]))
		{
			return;
		}
		throw new System.NotSupportedException($"[music/db] {via} cannot write promoted record type {key[0]}: it takes bytes that are " + $"already encoded, and the row for '{PromotedAccessors.TableName(key[0])}' is built from " + "the message. Write it through the IMessage overload.");
	}

	private void _PutCommitted(byte[] key, Base.ByteBuffer bbuf)
	{
		// The check runs before the store write, so a refused key leaves the store unchanged.
		_RejectPreSerializedPromotedWrite(key, "_PutCommitted");
		_store.PutCommitted(key, bbuf);
	}

	private void _Put(byte[] key, Base.ByteBuffer bbuf)
	{
		// Every ByteBuffer write goes through this rejection, including the Sooid and long
		// overloads, which wrap their value in a ByteBuffer.
		_RejectPreSerializedPromotedWrite(key, "_Put(ByteBuffer)");
		_store.Put(key, bbuf);
	}

	/// <summary>
	/// Goes through the ByteBuffer _Put, so a test can see a promoted key refused. The finally
	/// releases the buffer whether the write succeeds or throws.
	/// </summary>
	internal void PutPromotedBytesForTest(byte[] key, byte[] bytes)
	{
		var buffer = Base.ByteBuffer.Get(bytes);
		try
		{
			_Put(key, buffer);
		}
		finally
		{
			buffer.Release();
		}
	}

	internal void PutMessageForTest(byte[] key, global::Messaging.IMessage msg)
	{
		// Uses the message overload, which routes promoted keys to the typed tables.
		_Put(key, msg);
	}

	internal void DeleteForTest(byte[] key)
	{
		_Delete(key);
	}

	internal void LoadPrefixedByCommittedForTest(byte[] prefix)
	{
		_LoadPrefixedByCommitted(prefix);
	}

	private void _Put(byte[] key, Sooid val)
	{
		if (_trace)
		{
			Eldelin.Debug.WriteTrace("[music/db] Put {0} => {1}", Convert.ToHexStringLower(key), val);
		}
		// The stored value is the Sooid's ToByteArray bytes, written through the ByteBuffer path,
		// so a promoted key throws here.
		_Put(key, Base.ByteBuffer.Get(val.ToByteArray()));
	}

	private void _Put(byte[] key, long val)
	{
		if (_trace)
		{
			Eldelin.Debug.WriteTrace("[music/db] Put {0} => {1}", Convert.ToHexStringLower(key), val);
		}
		// The stored value is val's eight BitConverter bytes, written through the ByteBuffer path.
		_Put(key, Base.ByteBuffer.Get(System.BitConverter.GetBytes(val)));
	}

	private void _Put(byte[] key, global::Messaging.IMessage msg)
	{
		if (_trace)
		{
			Eldelin.Debug.WriteTrace("[music/db] Put {0} => {1}", Convert.ToHexStringLower(key), msg.GetType());
		}
		// The promoted route applies only when the store is promoted. Only then is key[0] read, so
		// an empty key throws only in that case. Other keys store the serialized blob, and the
		// buffer is released after the put.
		if (IsPromoted && PromotedAccessors.IsPromoted(key[0]))
		{
			_PutPromoted(key, msg);
			return;
		}
		var bbuf = global::Messaging.PELRAVIAMessageHelper.ToByteBuffer(msg);
		_store.Put(key, bbuf);
		bbuf.Release();
	}

	/// <summary>
	/// Without a typed transaction the record is stored as a plain blob under its full key.
	/// Otherwise there are three routes: row-backed types go through _PutRows, side-blob types get
	/// a column row plus a companion blob row, and the rest get one row whose last column is the
	/// blob. The tail, which is the key minus its type byte, is the row key.
	/// </summary>
	private void _PutPromoted(byte[] key, global::Messaging.IMessage msg)
	{
		var bbuf = global::Messaging.PELRAVIAMessageHelper.ToByteBuffer(msg);
		if (_TypedTx == null)
		{
			_store.Put(key, bbuf);
			bbuf.Release();
			return;
		}
		// The bytes are copied out before the buffer is released, because every route below uses
		// the array afterwards.
		var bytes = bbuf.ToArray();
		bbuf.Release();
		// Types that read from their rows require a rows read first. The write is made with
		// keepSideBlob: false.
		if (_ReadsFromItsRows(key[0]))
		{
			_RequireRowsRead(key[0]);
			_PutRows(key, msg, bytes, keepSideBlob: false);
			return;
		}
		var recordtype = key[0];
		var tableName = PromotedAccessors.TableName(recordtype);
		var tail = _KeyTail(key);
		if (PromotedAccessors.HasSideBlob(recordtype))
		{
			// SideBlob.Set names the companion table, the key column and the Blob column, so the
			// blob is stored beside the row, not in it.
			_PutSideBlobRecord(recordtype, msg, tail, Sqlite.Kv.SideBlob.Set(PromotedAccessors.BlobTable(recordtype), _KeyColumn(recordtype), "Blob", bytes));
			return;
		}
		var row = _BuildPromotedRow(recordtype, msg, tail, bytes);
		// row[0].Key is the first column's name. _BuildPromotedRow keeps PromotedAccessors order,
		// and the selects match the key on columns[0].
		_store.PutPromoted(tableName, row[0].Key, row);
	}

	/// <summary>
	/// Re-read on every use because it can be null. The move step re-reads it after each Flush and
	/// continues on whatever transaction the store then holds.
	/// </summary>
	private Sqlite.Kv.Transaction? _TypedTx => _store.TypedTransactionOrNull;

	/// <summary>
	/// NaN becomes null. -0.0 becomes 0.0, because -0.0 == 0.0 is true. Null and all other values
	/// pass through unchanged.
	/// </summary>
	internal static double? AsStored(double? d)
	{
		if (d.HasValue && double.IsNaN(d.GetValueOrDefault()))
		{
			return null;
		}
		if (d == 0.0)
		{
			return 0.0;
		}
		return d;
	}

	/// <summary>
	/// Non-nullable counterpart of AsStored: any NaN payload comes back as double.NaN and -0.0 as
	/// 0.0. Two values that differ only in NaN payload or zero sign therefore end up identical.
	/// </summary>
	internal static double AsReadBack(double d)
	{
		if (double.IsNaN(d))
		{
			return double.NaN;
		}
		if (d == 0.0)
		{
			return 0.0;
		}
		return d;
	}

	/// <summary>
	/// Rewrites the track in place before storing. A missing IsDeleted becomes false, and the
	/// nullable gain and peak values go through AsStored. The R128 values are not nullable, so they
	/// go through AsReadBack, which keeps NaN; their peak lists are rewritten element by element.
	/// </summary>
	private static void _NormalizeForStore(MusicDb.LocalTrack local)
	{
		if (!local.IsDeleted.HasValue)
		{
			local.IsDeleted = false;
		}
		local.Gain = AsStored(local.Gain);
		local.Peak = AsStored(local.Peak);
		MusicDb.ReplayGainData replayGainData = local.LocalMetadata?.ReplayGainData;
		if (replayGainData != null)
		{
			replayGainData.TrackGainDb = AsStored(replayGainData.TrackGainDb);
			replayGainData.TrackPeakLinear = AsStored(replayGainData.TrackPeakLinear);
			replayGainData.AlbumGainDb = AsStored(replayGainData.AlbumGainDb);
			replayGainData.AlbumPeakLinear = AsStored(replayGainData.AlbumPeakLinear);
			replayGainData.ReferenceLoudnessLUFS = AsStored(replayGainData.ReferenceLoudnessLUFS);
		}
		MusicDb.R128Data r128Data = local.R128Data;
		if (r128Data != null)
		{
			r128Data.Loudness = AsReadBack(r128Data.Loudness);
			r128Data.LoudnessRange = AsReadBack(r128Data.LoudnessRange);
			for (var i = 0; i < r128Data.TruePeak.Count; i++)
			{
				r128Data.TruePeak[i] = AsReadBack(r128Data.TruePeak[i]);
			}
			for (var j = 0; j < r128Data.SamplePeak.Count; j++)
			{
				r128Data.SamplePeak[j] = AsReadBack(r128Data.SamplePeak[j]);
			}
		}
	}

	private static void _NormalizeForStore(Eldelin.Msg.Metadata.Track metadata)
	{
		// The metadata's four nullable doubles get the same AsStored rules, in place.
		metadata.TrackGain = AsStored(metadata.TrackGain);
		metadata.TrackPeak = AsStored(metadata.TrackPeak);
		metadata.Popularity = AsStored(metadata.Popularity);
		metadata.Weight = AsStored(metadata.Weight);
	}

	private void _MovePromotedRecordsToTypedTables()
	{
		// Does nothing without a typed transaction. For each promoted type it drops the declared
		// indexes, copies committed records batch by batch into the table (and its blob table
		// where used), deletes each moved key, then recreates the indexes from the final storage
		// definition.
		var typedTransaction = _TypedTx;
		if (typedTransaction == null)
		{
			return;
		}
		var chain = StoreMigration.StorageChain();
		// chain[^1] is the last storage definition; its declared indexes are the ones dropped and
		// later recreated.
		var definition = chain[^1];
		foreach (var recordtype in PromotedAccessors.PromotedRecordTypes)
		{
			var tableName = PromotedAccessors.TableName(recordtype);
			long moved = 0L;
			long skipped = 0L;
			long damaged = 0L;
			string? damagedFirstFault = null;
			// The pending writes are flushed before the drop, and the transaction is re-read after
			// every Flush in this loop.
			Flush();
			typedTransaction = _TypedTx;
			typedTransaction!.DropDeclaredIndexes(definition, tableName);
			// MigrationFault is an optional hook invoked at named points, receiving the record
			// type or the batch number.
			MigrationFault?.Invoke(MigrationPoint.AfterMoveIndexDrop, recordtype);
			var batch = 0;
			foreach (var keys in _CommittedKeyBatches(recordtype))
			{
				foreach (var key in keys)
				{
					// A key the range scan listed that can no longer be read is counted as
					// vanished, not as an error.
					if (!_store.TryGetValueCommitted(key, out var bbuf))
					{
						skipped++;
						continue;
					}
					try
					{
						_MaybeNotifyUpgrading();
						var tail = _KeyTail(key);
						var blob = bbuf.ToArray();
						System.Collections.Generic.KeyValuePair<string, object>[]? row = null;
						// A cloud-cache record that fails to decode or encode is deleted and
						// counted as damaged instead of stopping the move. Only the first fault
						// text is kept for the log.
						if (IsCloudCache(recordtype))
						{
							if ((row = _CloudCacheRow(recordtype, tail, blob, out var fault)) == null)
							{
								_Delete(key);
								damaged++;
								damagedFirstFault ??= fault;
								continue;
							}
						}
						// These types get a key-only row in the main table and the whole blob in
						// the blob table. The message type is still checked, so a blob of the
						// wrong type throws.
						if (FillsRowsAtStepTen(recordtype))
						{
							_RequirePromotedType(recordtype, key, DecodeBinaryMessage(bbuf));
							var keyColumn = _KeyColumn(recordtype);
							typedTransaction.EnlistTypedInsert(tableName, new System.Collections.Generic.KeyValuePair<string, object>[1]
							{
							new(keyColumn, tail)
							});
							typedTransaction.EnlistTypedInsert(PromotedAccessors.BlobTable(recordtype), new System.Collections.Generic.KeyValuePair<string, object>[2]
							{
							new(keyColumn, tail),
							new("Blob", blob)
							});
						}
						else
						{
							// Reuses the cloud-cache row built above if there is one; otherwise
							// the row must build, or the move throws with the record's key.
							var builtRow = row ?? _RequireBuildablePromotedRow(recordtype, key, DecodeBinaryMessage(bbuf), tail, blob);
							typedTransaction.EnlistTypedInsert(tableName, builtRow);
							if (PromotedAccessors.HasSideBlob(recordtype))
							{
								typedTransaction.EnlistTypedInsert(PromotedAccessors.BlobTable(recordtype), new System.Collections.Generic.KeyValuePair<string, object>[2]
								{
								new(_KeyColumn(recordtype), tail),
								new("Blob", blob)
								});
							}
						}
						// The source key is deleted only after its inserts are enlisted; the Flush
						// after the batch commits both.
						_Delete(key);
						moved++;
					}
					finally
					{
						bbuf.Release();
					}
				}
				// Each batch's inserts and deletes are committed here. The batch number passed to
				// the hook counts from zero.
				Flush();
				typedTransaction = _TypedTx;
				MigrationFault?.Invoke(MigrationPoint.AfterMoveBatchCommit, batch++);
			}
			Flush();
			typedTransaction = _TypedTx;
			MigrationFault?.Invoke(MigrationPoint.BeforeMoveIndexCreate, recordtype);
			// The indexes are rebuilt once, after the last batch. A fault before this point leaves
			// the table without its declared indexes.
			typedTransaction!.CreateDeclaredIndexes(definition, tableName);
			MigrationFault?.Invoke(MigrationPoint.AfterMoveIndexCreate, recordtype);
			// Placeholder {4} is the step text; the others are the moved count, record type, table
			// name and vanished count.
			Eldelin.Debug.WriteInfo("[music/database] {4}: moved {0} records of type {1} into {2} ({3} vanished)", moved, recordtype, tableName, skipped, _StepText);
			StoreGate.LogDamaged(_StepText, "deleted", recordtype, damaged, damagedFirstFault);
		}
	}

	/// <summary>Throws for any committed promoted record, other than the cloud caches, that the move to typed tables would refuse.</summary>
	private void _PreflightPromotedRecords()
	{
		// Reads every committed record of each non-cloud-cache promoted type and runs the move's
		// type and row checks without writing anything. Cloud caches are skipped because the move
		// deletes their damaged records instead of throwing.
		foreach (var recordtype in PromotedAccessors.PromotedRecordTypes)
		{
			if (IsCloudCache(recordtype))
			{
				continue;
			}
			foreach (var keys in _CommittedKeyBatches(recordtype))
			{
				foreach (var key in keys)
				{
					if (!_store.TryGetValueCommitted(key, out var bbuf))
					{
						continue;
					}
					try
					{
						// Row-filled types are only type-checked, because the move never builds a
						// row for them.
						if (FillsRowsAtStepTen(recordtype))
						{
							_RequirePromotedType(recordtype, key, DecodeBinaryMessage(bbuf));
							continue;
						}
						// tail and blob are omitted, so the row is built with empty arrays and
						// thrown away; only whether it builds matters.
						_RequireBuildablePromotedRow(recordtype, key, DecodeBinaryMessage(bbuf));
					}
					finally
					{
						bbuf.Release();
					}
				}
			}
		}
	}

	/// <summary>Returns the row's columns, or null with <paramref name="fault"/> set where the record cannot be decoded or its columns cannot be encoded.</summary>
	private static System.Collections.Generic.KeyValuePair<string, object>[]? _CloudCacheRow(byte recordtype, byte[] tail, byte[] blob, out string? fault)
	{
		// A decode failure returns the error's reason. A build that throws
		// InvalidOperationException returns StoreGate's unencodable reason. Other exceptions
		// propagate.
		var decoded = StoreGate.Decode(recordtype, tail, blob, out var error);
		if (decoded == null)
		{
			fault = error!.Reason;
			return null;
		}
		try
		{
			fault = null;
			return _BuildPromotedRow(recordtype, decoded, tail, blob);
		}
		catch (System.InvalidOperationException ex)
		{
			fault = StoreGate.Unencodable(recordtype, tail, ex).Reason;
			return null;
		}
	}

	/// <summary>
	/// Checks the message type, then builds the row. An InvalidOperationException from encoding is
	/// rethrown with the step, record type and hex key, and the original becomes the inner
	/// exception. A missing tail or blob becomes an empty array.
	/// </summary>
	private System.Collections.Generic.KeyValuePair<string, object>[] _RequireBuildablePromotedRow(byte recordtype, byte[] key, global::Messaging.IMessage? msg, byte[]? tail = null, byte[]? blob = null)
	{
		_RequirePromotedType(recordtype, key, msg);
		try
		{
			return _BuildPromotedRow(recordtype, msg!, tail ?? System.Array.Empty<byte>(), blob ?? System.Array.Empty<byte>());
		}
		catch (System.InvalidOperationException innerException)
		{
			throw new System.InvalidOperationException("[music/db] " + _StepText + ": record type " + recordtype + " has a column that cannot be encoded (key=" + Convert.ToHexStringLower(key) + ").", innerException);
		}
	}

	private System.Collections.Generic.IEnumerable<System.Collections.Generic.List<byte[]>> _CommittedKeyBatches(byte recordtype)
	{
		// Pages through one type's committed keys, at most MoveBatch per page, and stops at the
		// first empty page. One list instance is cleared and refilled on each page, so the caller
		// must be finished with a page before asking for the next.
		var startInclusive = KEY(recordtype);
		var keys = new System.Collections.Generic.List<byte[]>(MoveBatch);
		while (true)
		{
			keys.Clear();
			foreach (var key in _store.KeysInRangeCommitted(startInclusive, KEY(recordtype)))
			{
				keys.Add(key);
				if (keys.Count >= MoveBatch)
				{
					break;
				}
			}
			if (keys.Count == 0)
			{
				break;
			}
			var last = keys[keys.Count - 1];
			// Each page starts at the last key plus one zero byte, so 05 AA gives 05 AA 00. In
			// byte-wise order no key falls between the two, so a page resumes right after the
			// previous one even when its keys were deleted.
			startInclusive = new byte[last.Length + 1];
			System.Array.Copy(last, startInclusive, last.Length);
			yield return keys;
		}
	}

	/// <summary>
	/// Passes only when the message is non-null and names exactly the type PromotedAccessors gives
	/// for this record type. An undecodable blob or any other type throws with the hex key.
	/// </summary>
	private void _RequirePromotedType(byte recordtype, byte[] key, global::Messaging.IMessage? msg)
	{
		if (msg != null && msg.MessageTypeName == PromotedAccessors.MessageTypeName(recordtype))
		{
			return;
		}
		throw new System.InvalidOperationException("[music/db] " + _StepText + ": record type " + recordtype + " holds a blob naming '" + (msg == null ? "<undecodable>" : msg.MessageTypeName) + "' rather than '" + PromotedAccessors.MessageTypeName(recordtype) + "' (key=" + Convert.ToHexStringLower(key) + "). A promoted keyspace holds one message type by construction, so this is a broken invariant rather than a record to skip.");
	}

	/// <summary>
	/// Drops the type byte. A one-byte key gives an empty tail, and an empty key throws because the
	/// length would be -1.
	/// </summary>
	private static byte[] _KeyTail(byte[] key)
	{
		var tail = new byte[key.Length - 1];
		System.Array.Copy(key, 1, tail, 0, tail.Length);
		return tail;
	}

	/// <summary>
	/// Columns follow PromotedAccessors order, and each value is converted from the captured
	/// message values with the tail passed in. A type without a side blob gets one extra trailing
	/// Blob entry: three columns give four entries, with Blob at index 3.
	/// </summary>
	internal static System.Collections.Generic.KeyValuePair<string, object>[] _BuildPromotedRow(byte recordtype, global::Messaging.IMessage msg, byte[] tail, byte[] blob)
	{
		var columns = PromotedAccessors.Columns(recordtype);
		var values = PromotedAccessors.Capture(recordtype, msg);
		// A side-blob type keeps its blob in its companion table, so its row has no Blob column.
		var sideBlob = PromotedAccessors.HasSideBlob(recordtype);
		var row = new System.Collections.Generic.KeyValuePair<string, object>[sideBlob ? columns.Length : columns.Length + 1];
		for (var i = 0; i < columns.Length; i++)
		{
			row[i] = new System.Collections.Generic.KeyValuePair<string, object>(columns[i], PromotedAccessors.ToColumnValue(recordtype, i, values, tail));
		}
		if (!sideBlob)
		{
			row[columns.Length] = new System.Collections.Generic.KeyValuePair<string, object>("Blob", blob);
		}
		return row;
	}

	private static string _PromotedSelect(byte recordtype)
	{
		// The SQL text is built once per record type and cached in _promoted_select. @pk is bound
		// to the key tail and matched against the first column.
		return _promoted_select.GetOrAdd(recordtype, (byte rt) =>
		{
			var columns = PromotedAccessors.Columns(rt);
			// A side-blob type's Blob is read from its companion table.
			var table = (PromotedAccessors.HasSideBlob(rt) ? PromotedAccessors.BlobTable(rt) : PromotedAccessors.TableName(rt));
			return "SELECT \"Blob\" FROM \"" + table + "\" WHERE \"" + columns[0] + "\" = @pk";
		});
	}

	private static string _MergedSelect(byte recordtype)
	{
		// Cached per type. The left join keeps a row that has no blob row and returns its Blob as
		// null, at the index just after the row's own columns.
		return _merged_select.GetOrAdd(recordtype, (byte rt) => "SELECT r.*, b.\"Blob\" FROM (" + PromotedAccessors.RowsSelect(rt) + ") r LEFT JOIN \"" + PromotedAccessors.BlobTable(rt) + "\" b ON b.\"" + PromotedAccessors.Columns(rt)[0] + "\" = @pk");
	}

	private bool _TryGetPromoted<T>(object traceid, byte[] key, out T? msg) where T : class, global::Messaging.IMessage
	{
		// Returns false when there is no typed transaction, the row is missing, the blob does not
		// decode or the message is not a T. Merged types take the merged read; the others read
		// only the Blob.
		msg = null;
		var typedTransaction = _TypedTx;
		if (typedTransaction == null)
		{
			return false;
		}
		var recordtype = key[0];
		var tail = _KeyTail(key);
		if (IsMergedRead(recordtype))
		{
			return _TryGetMerged<T>(traceid, typedTransaction, recordtype, tail, out msg);
		}
		if (!typedTransaction.TryQueryRowCommitted(_PromotedSelect(recordtype), tail, 0, out var row, out var bytes))
		{
			if (_trace)
			{
				Eldelin.Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => NotFound (typed, key={2})", typeof(T), traceid, Base.Utils.ConvertToBase16(key));
			}
			return false;
		}
		var decoded = DecodeBinaryMessage(Base.ByteBuffer.Get(bytes!));
		if (decoded == null)
		{
			return false;
		}
		// A message of another type decodes fine, but the as-cast yields null, so false is
		// returned.
		msg = (decoded as T);
		if (_trace)
		{
			Eldelin.Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => {2} (typed)", typeof(T), traceid, (msg == null) ? "null" : msg.GetType().ToString());
		}
		return msg != null;
	}

	private bool _TryGetMerged<T>(object traceid, Sqlite.Kv.Transaction typed, byte recordtype, byte[] tail, out T? msg) where T : class, global::Messaging.IMessage
	{
		// Reads the row, its child queries and the joined blob in one committed read. The callback
		// classifies the outcome, and the switch maps that outcome to a return value or an
		// exception. With BoxedMergedRead set, the object-array version runs instead.
		if (BoxedMergedRead)
		{
			return _TryGetMergedBoxed<T>(traceid, typed, recordtype, tail, out msg);
		}
		msg = null;
		var columns = PromotedAccessors.RowsColumnCount(recordtype);
		var item = typed.ReadRecordCommitted<(MergedRead Kind, global::Messaging.IMessage? Message, PromotedAccessors.UnknownEnumNameException? Exception)>(_MergedSelect(recordtype), _ChildQueries(recordtype), tail, delegate (Sqlite.Kv.RecordCursor cursor)
		{
			PromotedAccessors.CheckChildCounts(recordtype, cursor);
			// The Blob column is at index columns, right after the row columns. A blob present
			// means decode it, then read the row values onto it, but only when the blob's type
			// matches.
			if (!cursor.IsNull(columns))
			{
				var decoded = DecodeBinaryMessage(Base.ByteBuffer.Get(cursor.Blob(columns)));
				if (decoded == null)
				{
					return (MergedRead.Unloadable, null, null);
				}
				// A blob of another type is returned without the row overlay, and the cast to T
				// decides the result.
				if (decoded.MessageTypeName == PromotedAccessors.MessageTypeName(recordtype))
				{
					PromotedAccessors.ReadOnto(recordtype, decoded, cursor);
				}
				return (MergedRead.Message, decoded, null);
			}
			// Without a blob, the row alone can rebuild the message only if the accessors cover
			// every field. Otherwise the missing blob is treated as corruption.
			if (!PromotedAccessors.CoversEveryField(recordtype))
			{
				return (MergedRead.NoBlob, null, null);
			}
			try
			{
				var created = PromotedAccessors.Create(recordtype, cursor);
				PromotedAccessors.ReadOnto(recordtype, created, cursor);
				return (MergedRead.Message, created, null);
			}
			catch (PromotedAccessors.UnknownEnumNameException exception)
			{
				return (MergedRead.Unloadable, null, exception);
			}
		});
		var kind = item.Kind;
		var message = item.Message;
		var unloadable = item.Exception;
		switch (kind)
		{
			case MergedRead.NotFound:
				if (_trace)
				{
					Eldelin.Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => NotFound (merged, key={2})", typeof(T), traceid, Base.Utils.ConvertToBase16(new byte[1] { recordtype }.Concat(tail).ToArray()));
				}
				return false;
			case MergedRead.NoBlob:
				// _NoBlobRow reports the corruption to _db before this throw.
				throw _NoBlobRow(recordtype, tail);
			case MergedRead.Unloadable:
				if (unloadable != null)
				{
					_WarnNoBlobUnloadable(recordtype, tail, unloadable);
				}
				return false;
			default:
				if (message == null)
				{
					return false;
				}
				msg = (message as T);
				if (_trace)
				{
					Eldelin.Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => {2} (merged)", typeof(T), traceid, (msg == null) ? "null" : msg.GetType().ToString());
				}
				return msg != null;
		}
	}

	/// <summary>
	/// Hands the exception to _db.OnCorruptionDetected, then returns it so the caller throws it
	/// where the problem was found.
	/// </summary>
	private StoredRecordCorruptException _NoBlobRow(byte recordtype, byte[] tail)
	{
		var e = new StoredRecordCorruptException($"[music/db] the {PromotedAccessors.TableName(recordtype)} row {Convert.ToHexStringLower(tail)} has no {PromotedAccessors.BlobTable(recordtype)} row", null);
		_db.OnCorruptionDetected(e);
		return e;
	}

	private static void _WarnNoBlobUnloadable(byte recordtype, byte[] tail, PromotedAccessors.UnknownEnumNameException e)
	{
		Eldelin.Debug.WriteWarning("[music/db] the {0} row {1} has no blob and does not load: {2}", PromotedAccessors.TableName(recordtype), Convert.ToHexStringLower(tail), e.Message);
	}

	/// <summary>
	/// Makes the same decisions as _TryGetMerged over object arrays. The Blob sits at index columns
	/// of the parent row, so columns + 1 values are read. A null result means not found.
	/// </summary>
	private bool _TryGetMergedBoxed<T>(object traceid, Sqlite.Kv.Transaction typed, byte recordtype, byte[] tail, out T? msg) where T : class, global::Messaging.IMessage
	{
		msg = null;
		var columns = PromotedAccessors.RowsColumnCount(recordtype);
		var recordRows = typed.QueryRecordCommitted(_MergedSelect(recordtype), columns + 1, _ChildQueries(recordtype), tail);
		if (recordRows == null)
		{
			if (_trace)
			{
				Eldelin.Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => NotFound (merged, key={2})", typeof(T), traceid, Base.Utils.ConvertToBase16(new byte[1] { recordtype }.Concat(tail).ToArray()));
			}
			return false;
		}
		PromotedAccessors.CheckChildCounts(recordtype, (object[])recordRows.Parent!, recordRows.Children!);
		global::Messaging.IMessage? decoded;
		if (((object[])recordRows.Parent!)[columns] is byte[] bytes)
		{
			decoded = DecodeBinaryMessage(Base.ByteBuffer.Get(bytes));
			if (decoded == null)
			{
				return false;
			}
			if (decoded.MessageTypeName == PromotedAccessors.MessageTypeName(recordtype))
			{
				PromotedAccessors.Apply(recordtype, decoded, (object[])recordRows.Parent!, recordRows.Children!);
			}
		}
		else
		{
			if (!PromotedAccessors.CoversEveryField(recordtype))
			{
				// Unlike the callback version, this throws directly instead of returning a NoBlob
				// kind.
				throw _NoBlobRow(recordtype, tail);
			}
			try
			{
				decoded = PromotedAccessors.Create(recordtype, (object[])recordRows.Parent!);
				PromotedAccessors.Apply(recordtype, decoded, (object[])recordRows.Parent!, recordRows.Children!);
			}
			catch (PromotedAccessors.UnknownEnumNameException exception)
			{
				_WarnNoBlobUnloadable(recordtype, tail, exception);
				return false;
			}
		}
		msg = (decoded as T);
		if (_trace)
		{
			Eldelin.Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => {2} (merged)", typeof(T), traceid, (msg == null) ? "null" : msg.GetType().ToString());
		}
		return msg != null;
	}

	/// <summary>
	/// With a typed transaction, covering and side-blob promoted types go through _DeleteRows;
	/// other promoted types delete the row whose first column equals the tail. Without a typed
	/// transaction a promoted key is deleted as a plain key, matching _PutPromoted's plain-blob
	/// fallback.
	/// </summary>
	private void _Delete(byte[] key)
	{
		if (_trace)
		{
			Eldelin.Debug.WriteTrace("[music/db] Delete {0}", Convert.ToHexStringLower(key));
		}
		if (IsPromoted && PromotedAccessors.IsPromoted(key[0]) && _TypedTx != null)
		{
			if (PromotedAccessors.CoversEveryField(key[0]) || PromotedAccessors.HasSideBlob(key[0]))
			{
				_DeleteRows(key);
				return;
			}
			var columns = PromotedAccessors.Columns(key[0]);
			var tail = _KeyTail(key);
			_store.DeletePromoted(PromotedAccessors.TableName(key[0]), columns[0], tail);
		}
		else
		{
			_store.Delete(key);
		}
	}

	/// <summary>
	/// Goes straight to the store without consulting the typed tables.
	/// </summary>
	private bool _TryGetValue(byte[] key, out Base.ByteBuffer? bbuf)
	{
		return _store.TryGetValue(key, out bbuf);
	}

	private bool _TryGetValue(byte[] key, out byte[]? val)
	{
		return _store.TryGetValue(key, out val);
	}

	private System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<byte[], Base.ByteBuffer>> _LoadPrefixedByUnordered(byte[] prefix)
	{
		// Both prefix loads pass the prefix to _RejectPromotedEnumeration, labelled with the
		// caller's name, before scanning.
		_RejectPromotedEnumeration(prefix, "_LoadPrefixedByUnordered");
		return _store.LoadPrefixedByUnordered(prefix);
	}

	private System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<byte[], Base.ByteBuffer>> _LoadPrefixedByCommitted(byte[] prefix)
	{
		_RejectPromotedEnumeration(prefix, "_LoadPrefixedByCommitted");
		return _store.LoadPrefixedByCommitted(prefix);
	}

	/// <summary>
	/// A prefix scan read one entry at a time: each MoveNext hands out the next key and value.
	/// </summary>
	private PrefixCursor _LoadPrefixed(byte[] prefix)
	{
		// Wraps the unordered enumeration, so entries come back in no set order.
		return new PrefixCursor(_LoadPrefixedByUnordered(prefix).GetEnumerator());
	}

	/// <summary>
	/// MoveNext sets kvp to the next entry and returns true, or sets kvp to default and returns
	/// false when the entries run out.
	/// </summary>
	private sealed class PrefixCursor
	{
		private readonly System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<byte[], Base.ByteBuffer>> _entries;

		public PrefixCursor(System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<byte[], Base.ByteBuffer>> entries)
		{
			_entries = entries;
		}

		public bool MoveNext(out System.Collections.Generic.KeyValuePair<byte[], Base.ByteBuffer> kvp)
		{
			if (_entries.MoveNext())
			{
				kvp = _entries.Current;
				return true;
			}
			kvp = default;
			return false;
		}
	}
}
