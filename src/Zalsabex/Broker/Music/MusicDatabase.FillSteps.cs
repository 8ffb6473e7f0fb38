/*
 * Moves music catalog data out of prefixed key-value records into typed table rows, strips blobs
 * that the rows can rebuild, and reads file-key data from KV or the tables depending on IsIndexed.
 * Each migration step works in batches of MoveBatch records. It flushes after every batch, calls
 * the optional MigrationFault hook at named points, and calls _StampMigrationVersion only once its
 * writes and deletes are done. The local-track step first scans the KV index records to plan the
 * work, then fills columns, copies and verifies file-key records, and finally deletes the KV
 * records it has replaced. The lookup helpers merge pending typed writes from the store over
 * committed rows, so callers see uncommitted changes.
 */
using Base;
using MusicDb;
using Eldelin;
using Eldelin.Msg;
using Sqlite;
using Sqlite.Kv;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// MusicDatabase encapsulates storage and persistence management for music catalog.
	/// </summary>
	public partial class MusicDatabase : IDisposable
	{
		/// <summary>
		/// Collects the keys of the KV index records (types 101, 102 and 111) so a later step can
		/// move or delete them. Values are released at once and only keys are kept. Type 102 keys
		/// that local aux files still refer to are counted as kept rather than listed for deletion.
		/// </summary>
		private MusicDatabase.KvIndexRecords _ScanKvIndexRecords() {
			MusicDatabase.KvIndexRecords kvIndexRecords = new MusicDatabase.KvIndexRecords();
			// Holds hex strings, not byte arrays, because a byte[] compares by reference in a
			// HashSet and two equal keys would never match.
			HashSet<string> strs = new HashSet<string>();
			foreach (KeyValuePair<byte[], ByteBuffer> keyValuePair in this._LoadPrefixedByCommitted(MusicDatabase.KEY(27)))
			{
				try
				{
					// A type 27 record that fails to decode or holds another message type throws
					// StoredRecordCorruptException and aborts the scan.
					MusicDb.LocalAuxFile signature = (MusicDb.LocalAuxFile)MusicDatabase._DecodeOrCorrupt(keyValuePair.Key, keyValuePair.Value, "MusicDb.LocalAuxFile", this._StepText);
					Base.SHA1Hash? sHA1Hash = Base.SHA1Hash.Get(signature.Signature);
					// An aux file whose Signature does not yield a SHA1 hash protects no type 102
					// record.
					if (sHA1Hash.HasValue)
					{
						strs.Add(System.Convert.ToHexString(MusicDatabase.KEY(102, sHA1Hash.Value, signature.StorageBackendId, signature.FileKey)));
					}
				}
				finally
				{
					// Runs even when decoding throws, so the buffer is released on every path.
					keyValuePair.Value.Release();
				}
			}
			foreach (KeyValuePair<byte[], ByteBuffer> keyValuePair1 in this._LoadPrefixedByCommitted(MusicDatabase.KEY(101)))
			{
				keyValuePair1.Value.Release();
				kvIndexRecords.FileKeyData.Add(keyValuePair1.Key);
			}
			foreach (KeyValuePair<byte[], ByteBuffer> keyValuePair2 in this._LoadPrefixedByCommitted(MusicDatabase.KEY(102)))
			{
				keyValuePair2.Value.Release();
				// The record is kept only if its full key matches, byte for byte, one rebuilt from
				// an aux file's hash, backend id and file key.
				if (!strs.Contains(System.Convert.ToHexString(keyValuePair2.Key)))
				{
					kvIndexRecords.SignatureFileKey.Add(keyValuePair2.Key);
				}
				else
				{
					kvIndexRecords.AuxSignatureFileKeyKept = kvIndexRecords.AuxSignatureFileKeyKept + 1;
				}
			}
			foreach (KeyValuePair<byte[], ByteBuffer> keyValuePair3 in this._LoadPrefixedByCommitted(MusicDatabase.KEY(111)))
			{
				keyValuePair3.Value.Release();
				kvIndexRecords.AlbumTrack.Add(keyValuePair3.Key);
			}
			return kvIndexRecords;
		}
		/// <summary>
		/// Decodes a stored message and turns any decode failure, a null result or the wrong
		/// MessageTypeName into StoredRecordCorruptException. The message names the step and the
		/// key in lowercase hex, and the original exception is attached as the inner one.
		/// </summary>
		private static global::Messaging.IMessage _DecodeOrCorrupt(byte[] key, ByteBuffer value, string type, string step) {
			global::Messaging.IMessage n;
			try
			{
				n = global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(value);
			}
			catch (Exception exception)
			{
				StoredRecordCorruptException storedRecordCorruptException = new StoredRecordCorruptException(string.Concat(new string[] { "[music/db] ", step, ": the record ", System.Convert.ToHexStringLower(key), " does not decode: ", exception.Message }), exception);
				throw storedRecordCorruptException;
			}
			if (n is null || n.MessageTypeName != type)
			{
				// When n is null the type name concatenates as empty, so the message reads "holds
				// a ''".
				StoredRecordCorruptException storedRecordCorruptException1 = new StoredRecordCorruptException(string.Concat(new string[] { "[music/db] ", step, ": the record ", System.Convert.ToHexStringLower(key), " holds a '", (n != null ? n.MessageTypeName : null), "', not a '", type, "'" }), null);
				throw storedRecordCorruptException1;
			}
			return n;
		}
		/// <summary>
		/// Runs the step that fills the local-track columns, copies the FileKeyData records into
		/// their table and drops the KV index records. Deletes are issued only after filling and
		/// copying, and the version is stamped only after the deletes. Example: if the scan finds
		/// 10 type 101 records and 8 read back exactly, FileKeyDataMoved is 8 and FileKeyDataKept
		/// is 2.
		/// </summary>
		private MusicDatabase.IndexStepCounts _FillLocalTrackColumnsAndDropKvIndexes()
		{
			long timestamp = Stopwatch.GetTimestamp();
			MusicDatabase.KvIndexRecords kvIndexRecord = this._ScanKvIndexRecords();
			TimeSpan elapsedTime = Stopwatch.GetElapsedTime(timestamp);
			Debug.WriteInfo("[music/database] {8} preflight: KV records: {0} of type {1} to move, {2} of type {3} and {4} of type {5} to delete; aux-file entries kept: {6} of type {3}; {7:F1}s", new object[] { kvIndexRecord.FileKeyData.Count, (byte)101, kvIndexRecord.SignatureFileKey.Count, (byte)102, kvIndexRecord.AlbumTrack.Count, (byte)111, kvIndexRecord.AuxSignatureFileKeyKept, elapsedTime.TotalSeconds, this._StepText });
			long timestamp1 = Stopwatch.GetTimestamp();
			// Fills only rows whose IsDeleted column is still NULL, which _FillColumns adds to its
			// WHERE clause ahead of the cursor condition.
			long num = this._FillColumns(20, "m.\"IsDeleted\" IS NULL", MusicDatabase.MigrationPoint.AfterColumnFillCommit, this._StepText);
			List<byte[]> materializedSequence = this._CopyFileKeyData(kvIndexRecord.FileKeyData);
			TimeSpan elapsedTime1 = Stopwatch.GetElapsedTime(timestamp1);
			MusicDatabase.MigrationFault?.Invoke(MusicDatabase.MigrationPoint.BeforeStamp, this._step.Value.Item2);
			// Deletes only the keys _CopyFileKeyData verified; records that failed to decode or
			// read back stay in KV.
			foreach (byte[] numArray in materializedSequence)
			{
				this._Delete(numArray);
			}
			foreach (byte[] bytes1 in kvIndexRecord.SignatureFileKey)
			{
				this._Delete(bytes1);
			}
			foreach (byte[] bytes2 in kvIndexRecord.AlbumTrack)
			{
				this._Delete(bytes2);
			}
			this._StampMigrationVersion();
			MusicDatabase.IndexStepCounts indexStepCount = new MusicDatabase.IndexStepCounts(num, materializedSequence.Count, kvIndexRecord.FileKeyData.Count - materializedSequence.Count, kvIndexRecord.SignatureFileKey.Count, kvIndexRecord.AlbumTrack.Count, kvIndexRecord.AuxSignatureFileKeyKept, elapsedTime, elapsedTime1, Stopwatch.GetElapsedTime(timestamp));
			Debug.WriteInfo("[music/database] done migrating {11}: {0} rows filled, {1} records of type {2} moved and {3} kept in KV, KV records deleted: {4} of type {5}, {6} of type {7}; preflight {8:F1}s, fill {9:F1}s, step {10:F1}s", new object[] { indexStepCount.RowsFilled, indexStepCount.FileKeyDataMoved, (byte)101, indexStepCount.FileKeyDataKept, indexStepCount.SignatureFileKeyDeleted, (byte)102, indexStepCount.AlbumTrackDeleted, (byte)111, indexStepCount.Preflight.TotalSeconds, indexStepCount.Fill.TotalSeconds, indexStepCount.Total.TotalSeconds, this._StepText });
			return indexStepCount;
		}
		/// <summary>
		/// Copies type 101 records into the file-key table in batches and returns only the keys
		/// whose rows re-encode to the exact stored bytes. Each batch is written and flushed first,
		/// and then every row is read back from committed data. nums2 stays index-aligned with the
		/// batch because each key adds exactly one entry: null if decoding failed, or a copy of the
		/// stored bytes.
		/// </summary>
		private List<byte[]> _CopyFileKeyData(List<byte[]> keys) {
			List<byte[]> nums = new List<byte[]>(keys.Count);
			int num = 0;
			int num1 = 0;
			while (num1 < keys.Count)
			{
				List<byte[]> nums1 = keys.GetRange(num1, Math.Min(MusicDatabase.MoveBatch, keys.Count - num1));
				num1 = num1 + nums1.Count;
				List<byte[]> nums2 = new List<byte[]>(nums1.Count);
				foreach (byte[] numArray in nums1)
				{
					ByteBuffer byteBuffer;
					// A key found by the preflight scan must still exist; a missing one throws
					// InvalidOperationException and stops the step.
					if (!this._store.TryGetValueCommitted(numArray, out byteBuffer))
					{
						string[] strArrays = new string[] { "[music/db] ", this._StepText, ": the record ", System.Convert.ToHexStringLower(numArray), " of type ", ((byte)101).ToString(), " vanished during the move" };
						throw new InvalidOperationException(string.Concat(strArrays));
					}
					else
					{
						try
						{
							FileKeyData fileKeyDatum;
							try
							{
								fileKeyDatum = FileKeyData.FromStored(MusicDatabase._KeyTail(numArray), byteBuffer);
							}
							catch (Exception exception) when (exception is Base.InvalidVersionException || exception is IndexOutOfRangeException)
							{
								Debug.WriteWarning("[music/database] {2}: the record {0} of type {1} does not decode; it stays in KV", new object[] { System.Convert.ToHexStringLower(numArray), (byte)101, this._StepText });
								nums2.Add(null);
								// The finally block still releases the buffer on this continue.
								continue;
							}
							this._PutFileKeyRow(fileKeyDatum);
							// Copies the bytes before the finally block releases the buffer.
							nums2.Add(byteBuffer.ToArray());
						}
						finally
						{
							if (byteBuffer != null)
							{
								byteBuffer.Release();
							}
						}
					}
				}
				this.Flush();
				// The hook gets the zero-based batch number, so batch 0 is the first one.
				MusicDatabase.MigrationFault?.Invoke(MusicDatabase.MigrationPoint.AfterFileKeyCopyCommit, num);
				for (int i = 0; i < nums1.Count; i++)
				{
					if (nums2[i] == null)
					{
						continue;
					}
					List<object[]> objArrays = this._TypedTx.QueryRowsCommitted(MusicDatabase.FileKeySelect, MusicDatabase._KeyTail(nums1[i]), MusicDatabase.FileKeyColumns.Length);
					// A missing row gives a null buffer, which fails the comparison below and
					// leaves the record in KV.
					ByteBuffer byteBuffer1 = objArrays.Count == 0 ? null : MusicDatabase._FileKeyOfRow(objArrays[0]).ToStoredValue();
					try
					{
						if (byteBuffer1 != null && byteBuffer1.ToArray().AsSpan().SequenceEqual(nums2[i]))
						{
							nums.Add(nums1[i]);
							continue;
						}
						Debug.WriteWarning("[music/database] {2}: the record {0} of type {1} does not read back as stored; it stays in KV", new object[] { System.Convert.ToHexStringLower(nums1[i]), (byte)101, this._StepText });
					}
					finally
					{
						if (byteBuffer1 != null)
						{
							byteBuffer1.Release();
						}
					}
				}
				num++;
			}
			return nums;
		}
		/// <summary>
		/// Decodes a cloud-cache blob and writes its promoted rows. It returns null on success, or
		/// a RecordFault when decoding fails or CaptureRows throws InvalidOperationException. No
		/// rows are written on a fault.
		/// </summary>
		private StoreGate.RecordFault _FillCloudCacheRecord(byte recordtype, byte[] tail, byte[] blob, SideBlob side) { 
			StoreGate.RecordFault item;
			global::Messaging.IMessage n = StoreGate.Decode(recordtype, tail, blob, out item);
			if (n == null)
			{
				return item;
			}
			PromotedAccessors.RowSet rowSet;
			try
			{
				rowSet = PromotedAccessors.CaptureRows(recordtype, n, tail);
			}
			catch (InvalidOperationException invalidOperationException)
			{
				return StoreGate.Unencodable(recordtype, tail, invalidOperationException);
			}
			this._PutRows(recordtype, rowSet, side);
			return null;
		}
		/// <summary>
		/// Rebuilds a record type's promoted columns from its blob table and returns how many
		/// records were filled. It pages through the main table by key: each query returns up to
		/// MoveBatch rows with keys above the cursor, in key order. The cursor starts as an empty
		/// array, which sorts before every key, and becomes the last key handled. For cloud-cache
		/// types, faulty records are deleted and counted, and only the first fault reason is kept
		/// for the final log.
		/// </summary>
		internal long _FillColumns(byte recordtype, string @where, MusicDatabase.MigrationPoint commitPoint, string step)
		{
			// Type 20 columns come from the blob, so this refuses to run once the database is at
			// or past the blob-strip version.
			if (recordtype == 20 && this._dispatchversion >= MusicDatabase.MigrationVersionWithBlobStrip)
			{
				throw new InvalidOperationException($"[music/db] {step}: the localtrack columns are filled from the blob only below version {MusicDatabase.MigrationVersionWithBlobStrip}, and this database is at {this._dispatchversion}");
			}
			string tableName = PromotedAccessors.TableName(recordtype);
			string str1 = MusicDatabase._KeyColumn(recordtype);
			string str2 = PromotedAccessors.BlobTable(recordtype);
			// A non-null filter is ANDed before the cursor condition; with null, only the cursor
			// bounds the query.
			string str3 = "SELECT m.\"" + str1 + "\", b.\"Blob\" FROM \"" + tableName + "\" m LEFT JOIN \"" + str2 + "\" b ON b.\"" + str1 + "\" = m.\"" + str1 + "\" WHERE " + (@where == null ? "" : @where + " AND ") + "m.\"" + str1 + "\" > @pk ORDER BY m.\"" + str1 + "\" LIMIT " + MusicDatabase.MoveBatch;
			long num = (long)0;
			long num1 = (long)0;
			string str4 = null;
			byte[] emptyArray = Array.Empty<byte>();
			int i = 0;
			while (true)
			{
				List<object[]> objArrays = this._TypedTx.QueryRowsCommitted(str3, emptyArray, 2);
				if (objArrays.Count == 0)
				{
					// The empty page ends the loop, and the damaged count and first reason are
					// logged once, even when both are zero and null.
					StoreGate.LogDamaged(step, "deleted", recordtype, num1, str4);
					break;
				}
				else
				{
					foreach (object[] objArray in objArrays)
					{
						byte[] numArray = (byte[])objArray[0];
						// The LEFT JOIN gives a null Blob when the side row is missing, which is
						// treated as corruption.
						if (!(objArray[1] is byte[] numArray1))
						{
							throw new StoredRecordCorruptException($"[music/db] {step}: the {tableName} row {System.Convert.ToHexStringLower(numArray)} has no {str2} row", null);
						}
						else
						{
							// Builds the full record key by putting the type byte before the table
							// key. Example: type 20 with key 0A0B gives 140A0B.
							byte[] numArray2 = new byte[(int)numArray.Length + 1];
							numArray2[0] = recordtype;
							Array.Copy(numArray, 0, numArray2, 1, (int)numArray.Length);
							emptyArray = numArray;
							if (!MusicDatabase.IsCloudCache(recordtype))
							{
								// A non-cloud-cache record that does not decode aborts the whole
								// fill instead of being deleted.
								global::Messaging.IMessage mlocalaux = MusicDatabase._DecodeOrCorrupt(numArray2, ByteBuffer.Get(numArray1), PromotedAccessors.MessageTypeName(recordtype), step);
								this._PutSideBlobRecord(recordtype, mlocalaux, numArray, SideBlob.Keep(str2, str1, "Blob"));
								num += (long)1;
							}
							else
							{
								StoreGate.RecordFault recordFault = this._FillCloudCacheRecord(recordtype, numArray, numArray1, SideBlob.Keep(str2, str1, "Blob"));
								if (recordFault != null)
								{
									if (str4 is null)
									{
										str4 = recordFault.Reason;
									}
									// A faulty cloud-cache record is deleted under its full key
									// and counted as damaged, not filled.
									this._DeleteRows(numArray2);
									num1 += (long)1;
								}
								else
								{
									num += (long)1;
								}
							}
						}
					}
					// Each page is flushed before the next query, which reads committed data.
					this.Flush();
					MusicDatabase.MigrationFault?.Invoke(commitPoint, i);
					i++;
				}
			}
			return num;
		}
		internal MusicDatabase.FillStepCounts? ScalarStep {
			get;
			private set;
		}
		private MusicDatabase.FillStepCounts _FillLocalTrackScalars(bool moved) {
			return this._FillStep(20, moved, MusicDatabase.MigrationPoint.AfterScalarFillCommit, "the promotion move wrote the columns");
		}
		/// <summary>
		/// Runs one fill step: it fills the columns unless skip is set, then calls the BeforeStamp
		/// hook and stamps the version. A skipped step still stamps and reports zero rows filled.
		/// Its log names skipReason.
		/// </summary>
		private MusicDatabase.FillStepCounts _FillStep(byte recordtype, bool skip, MusicDatabase.MigrationPoint fillCommit, string skipReason) {
			string str;
			str = this._StepText;
			long timestamp = Stopwatch.GetTimestamp();
			long num = (long)0;
			if (!skip)
			{
				num = this._FillColumns(recordtype, null, fillCommit, str);
			}
			TimeSpan elapsedTime = Stopwatch.GetElapsedTime(timestamp);
			MusicDatabase.MigrationFault?.Invoke(MusicDatabase.MigrationPoint.BeforeStamp, this._step.Value.Item2);
			this._StampMigrationVersion();
			MusicDatabase.FillStepCounts fillStepCount = new MusicDatabase.FillStepCounts(num, skip, elapsedTime, Stopwatch.GetElapsedTime(timestamp));
			Debug.WriteInfo("[music/database] done migrating {0}: {1} rows filled, {2}; fill {3:F1}s, step {4:F1}s", new object[] { str, fillStepCount.RowsFilled, (skip ? "fill skipped because " + skipReason : "fill ran"), fillStepCount.Fill.TotalSeconds, fillStepCount.Total.TotalSeconds });
			return fillStepCount;
		}
		internal MusicDatabase.FillStepCounts? LocalMetadataStep {
			get;
			private set;
		}
		private MusicDatabase.FillStepCounts _FillLocalTrackMetadata(bool filled) {
			return this._FillStep(20, filled, MusicDatabase.MigrationPoint.AfterLocalMetadataFillCommit, "the scalar fill wrote the columns");
		}
		internal MusicDatabase.FillStepCounts? LocalTrackListsStep {
			get;
			private set;
		}
		private MusicDatabase.FillStepCounts _FillLocalTrackLists(bool filled) {
			return this._FillStep(20, filled, MusicDatabase.MigrationPoint.AfterLocalTrackListsFillCommit, "an earlier step of this boot wrote the columns");
		}
		internal MusicDatabase.FillStepCounts? WaveformLyricsStep {
			get;
			private set;
		}
		private MusicDatabase.FillStepCounts _FillLocalTrackWaveformLyrics(bool filled) {
			return this._FillStep(20, filled, MusicDatabase.MigrationPoint.AfterWaveformLyricsFillCommit, "an earlier step of this boot wrote the columns");
		}
		internal MusicDatabase.FillStepCounts? MetadataTrackStep {
			get;
			private set;
		}
		internal MusicDatabase.FillStepCounts? LocalizedTitleStep {
			get;
			private set;
		}
		private MusicDatabase.FillStepCounts _FillMetadataTrack() {
			return this._FillStep(1, false, MusicDatabase.MigrationPoint.AfterMetadataTrackFillCommit, "no earlier step writes every column");
		}
		private MusicDatabase.FillStepCounts _FillLocalizedTitle(bool filled) {
			return this._FillStep(1, filled, MusicDatabase.MigrationPoint.AfterLocalizedTitleFillCommit, "the MetadataTrack fill of this boot wrote the LocalizedTitle rows");
		}
		/// <summary>
		/// Set by _StripLocalTrackBlobs to the counts of its last run.
		/// </summary>
		internal MusicDatabase.RowsStepCounts? BlobStripStep {
			get;
			private set;
		}
		/// <summary>
		/// Deletes LocalTrack blobs that the typed rows can fully rebuild and keeps the others. It
		/// first writes the promoted-set fingerprint for the target version under KEY(91) and
		/// flushes it before any blob is checked. It then pages through the blob table's keys in
		/// batches of MoveBatch, using the last key of each page as the cursor. Example: 100
		/// checked, 97 deleted and 3 kept, 2 of them marked NotRebuilt.
		/// </summary>
		private MusicDatabase.RowsStepCounts _StripLocalTrackBlobs() {
			MusicDatabase.RowsStepCounts item;
			string str = this._StepText;
			string tableName = PromotedAccessors.TableName(20);
			string str1 = PromotedAccessors.BlobTable(20);
			string str2 = MusicDatabase._KeyColumn(20);
			string str3 = MusicDatabase._SideBlobSelect(20);
			MusicDatabase.MigrationFault?.Invoke(MusicDatabase.MigrationPoint.BeforeStripCheck, 0);
			this._Put(MusicDatabase.KEY(91), ByteBuffer.Get(Encoding.UTF8.GetBytes(PromotedSetFingerprint.ForVersion(this._step.Value.Item2))));
			this.Flush();
			long num = (long)0;
			long num1 = (long)0;
			long num2 = (long)0;
			long num3 = (long)0;
			long stopwatchTicks = (long)0;
			// Read before any deletion, so it reflects only earlier runs.
			long num4 = this._DoneBefore(20);
			byte[] numArray = null;
			int num5 = 0;
			while (true)
			{
				Sqlite.Kv.Transaction _typedTx = this._TypedTx;
				List<byte[]> materializedSequence = _typedTx.TypedKeysCommitted(str1, str2, numArray, MusicDatabase.MoveBatch);
				if (materializedSequence.Count == 0)
				{
					break;
				}
				numArray = materializedSequence[materializedSequence.Count - 1];
				// Check time starts after the keys are fetched, so the key queries are left out of
				// the check total.
				long timestamp = Stopwatch.GetTimestamp();
				foreach (byte[] numArray2 in materializedSequence)
				{
					List<object[]> objArrays = _typedTx.QueryRowsCommitted(str3, numArray2, 1);
					if (objArrays.Count == 0)
					{
						// A key whose blob row no longer returns data is skipped and not counted.
						continue;
					}
					byte[] numArray3 = new byte[(int)numArray2.Length + 1];
					numArray3[0] = 20;
					Array.Copy(numArray2, 0, numArray3, 1, (int)numArray2.Length);
					RecordRows recordRow = _typedTx.QueryRecordCommitted(PromotedAccessors.RowsSelect(20), PromotedAccessors.RowsColumnCount(20), MusicDatabase._ChildQueries(20), numArray2);
					// A blob without a main-table row is corruption and stops the step.
					if (recordRow is null)
					{
						throw new StoredRecordCorruptException($"[music/db] {str}: the {str1} row {System.Convert.ToHexStringLower(numArray2)} has no {tableName} row", null);
					}
					else
					{
						PromotedAccessors.CheckChildCounts(20, recordRow.Parent, recordRow.Children);
						global::Messaging.IMessage mLocalAux = MusicDatabase._DecodeOrCorrupt(numArray3, ByteBuffer.Get((byte[])objArrays[0][0]), PromotedAccessors.MessageTypeName(20), str);
						// Applies the stored rows over the message decoded from the blob.
						PromotedAccessors.Apply(20, mLocalAux, recordRow.Parent, recordRow.Children);
						global::Messaging.IMessage mLocalAux1 = null;
						string exceptionMessage = null;
						try
						{
							// The message rebuilt only from the rows; ReadBackFault can replace it
							// when that hook is set.
							mLocalAux1 = MusicDatabase.FromRows(20, recordRow.Parent, recordRow.Children);
							if (MusicDatabase.ReadBackFault != null)
							{
								mLocalAux1 = MusicDatabase.ReadBackFault(20, mLocalAux1);
							}
						}
						catch (InvalidOperationException invalidOperationException1)
						{
							// A rows-only rebuild that throws InvalidOperationException leaves
							// mLocalAux1 null and keeps the message for the warning below.
							InvalidOperationException invalidOperationException = invalidOperationException1;
							mLocalAux1 = null;
							exceptionMessage = invalidOperationException.Message;
						}
						num += (long)1;
						// Given the merged message, its encoding and the rows-only rebuild,
						// _DeleteIfRebuilt decides the verdict. Any verdict other than Deleted
						// counts as kept.
						MusicDatabase.BlobVerdict blobVerdict = this._DeleteIfRebuilt(20, numArray2, mLocalAux, MusicDatabase.Encode(mLocalAux), mLocalAux1);
						if (blobVerdict == MusicDatabase.BlobVerdict.Deleted)
						{
							num1 += (long)1;
						}
						else
						{
							num2 += (long)1;
							if (blobVerdict == MusicDatabase.BlobVerdict.NotRebuilt)
							{
								num3 += (long)1;
								if (exceptionMessage != null)
								{
									Debug.WriteWarning("[music/database] {0}: the rows of LocalTrack {1} cannot be rebuilt ({2}); its blob stays", new object[] { str, System.Convert.ToHexStringLower(numArray2), exceptionMessage });
								}
								else
								{
									Debug.WriteWarning("[music/database] {0}: the rows of LocalTrack {1} do not rebuild its known fields; its blob stays", new object[] { str, System.Convert.ToHexStringLower(numArray2) });
								}
							}
						}
					}
				}
				this.Flush();
				stopwatchTicks = stopwatchTicks + (Stopwatch.GetTimestamp() - timestamp);
				MusicDatabase.MigrationFault?.Invoke(MusicDatabase.MigrationPoint.AfterStripCheckCommit, num5);
				num5++;
			}
			MusicDatabase.MigrationFault?.Invoke(MusicDatabase.MigrationPoint.BeforeStamp, this._step.Value.Item2);
			this._StampMigrationVersion();
			// The second duration is zero because this step has only a check phase, whose ticks
			// are turned into seconds with Stopwatch.Frequency.
			item = new MusicDatabase.RowsStepCounts(num, num1, num2, num4, System.TimeSpan.Zero, System.TimeSpan.FromSeconds((double)stopwatchTicks / (double)Stopwatch.Frequency));
			this.BlobStripStep = new System.Nullable<MusicDatabase.RowsStepCounts>(item);
			Debug.WriteInfo("[music/database] done migrating {0}: {1} blobs checked, {2} deleted, {3} kept ({4} not rebuilt from the rows), {5} deleted on an earlier boot; check {6:F1}s", new object[] { str, item.Records, item.BlobsDeleted, item.BlobsKept, num3, item.DoneBefore, item.Check.TotalSeconds });
			return item;
		}
		private static bool _IsDeleted(MusicDb.LocalTrack t) {
			// A null IsDeleted counts as not deleted.
			return t.IsDeleted.GetValueOrDefault();
		}
		private static byte[] _FileKeyTail(Guid storagebackendid, Sooid filekey) {
			return new FileKeyData(storagebackendid, filekey).KeyTail;
		}
		private static FileKeyData _FileKeyOfRow(object[] row) {
			return (FileKeyData)PromotedAccessors.BuildStored(101, row);
		}
		private static FileKeyData _AsRead(FileKeyData fkdata) {
			// Gives a missing CreationTime the value 0, changing the passed object. Only reads
			// from table rows and pending ops go through here.
			if (!fkdata.CreationTime.HasValue)
			{
				fkdata.CreationTime = new long?(0L);
			}
			return fkdata;
		}
		/// <summary>
		/// Puts a pending upsert's named columns into FileKeyColumns order and builds FileKeyData
		/// from them. A column missing from the pending op throws; if a name appears twice, the
		/// first value wins.
		/// </summary>
		internal static FileKeyData _FileKeyOfPending(KeyValuePair<string, object>[] columns) {
			return MusicDatabase._FileKeyOfRow(MusicDatabase.FileKeyColumns.Select<string, object>((string name) => {
				foreach (KeyValuePair<string, object> c in columns)
				{
					if (c.Key == name)
					{
						return c.Value;
					}
				}
				throw new InvalidOperationException("A pending filekeydata upsert does not name the column " + name);
			}).ToArray<object>());
		}
		/// <summary>
		/// Looks up one file-key record. Without the index it reads the KV record. With the index,
		/// a pending typed op overrides the committed row: a pending delete reports not found even
		/// if a committed row exists.
		/// </summary>
		private bool _TryGetFileKey(Guid storagebackendid, Sooid filekey, out FileKeyData fkdata) {
			bool flag;
			if (!this.IsIndexed)
			{
				ByteBuffer byteBuffer;
				if (!this._TryGetValue(MusicDatabase.KEY(101, storagebackendid, filekey), out byteBuffer))
				{
					fkdata = null;
					if (MusicDatabase._trace)
					{
						Debug.WriteTrace("[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => NotFound", new object[] { storagebackendid, filekey });
					}
					flag = false;
				}
				else
				{
					fkdata = new FileKeyData(byteBuffer, storagebackendid, filekey);
					byteBuffer.Release();
					if (MusicDatabase._trace)
					{
						Debug.WriteTrace("[music/db] TryGetValue(storagebackendid={0}, filekey={1}) => FileKeyData[{2}]", new object[] { storagebackendid, filekey, fkdata.ObjectId });
					}
					flag = true;
				}
			}
			else
			{
				byte[] numArray = MusicDatabase._FileKeyTail(storagebackendid, filekey);
				PendingTypedOp pendingTypedOp;
				if (this._store.TryGetPendingPromoted(MusicDatabase.FileKeyTable, numArray, out pendingTypedOp))
				{
					fkdata = pendingTypedOp.Kind == PendingTypedKind.Delete ? null : MusicDatabase._AsRead(MusicDatabase._FileKeyOfPending((KeyValuePair<string, object>[])pendingTypedOp.Columns));
					return fkdata != null;
				}
				List<object[]> objArrays = this._TypedTx.QueryRowsCommitted(MusicDatabase.FileKeySelect, numArray, (int)MusicDatabase.FileKeyColumns.Length);
				fkdata = objArrays.Count == 0 ? null : MusicDatabase._AsRead(MusicDatabase._FileKeyOfRow(objArrays[0]));
				return fkdata != null;
			}
			return flag;
		}
		/// <summary>
		/// Lazily lists file-key records, all of them or one backend's, whose keys begin with the
		/// backend id bytes. When indexed, it merges committed rows, read in pages, with pending
		/// ops in the store. The merge needs both sequences in the same ascending order. Pending
		/// ops with keys up to a row's key are emitted first; upserts are yielded, and if the last
		/// one consumed has the row's key, the row is hidden. Example: rows A and C with a pending
		/// upsert B and delete C yield A, then B, and skip C.
		/// </summary>
		private IEnumerable<FileKeyData> _LoadFileKeys(Guid? storagebackendid) {
			byte[] numArray;
			if (!this.IsIndexed)
			{
				foreach (FileKeyData current in (storagebackendid.HasValue ? this._LoadFromKv(storagebackendid.Value) : this._LoadAllFileKeyRecordsFromKv()))
				{
					yield return current;
				}
			}
			else
			{
				Guid? nullable = storagebackendid;
				numArray = (nullable.HasValue ? nullable.GetValueOrDefault().ToByteArray() : null);
				byte[] prefix = numArray;
				// Pending ops are filtered by prefix and sorted once, when enumeration starts.
				List<PendingTypedOp> list = this._store.PendingPromoted(MusicDatabase.FileKeyTable).Where<PendingTypedOp>((PendingTypedOp p) => prefix == null || MemoryExtensions.StartsWith<byte>(MemoryExtensions.AsSpan<byte>(p.Key), MemoryExtensions.AsSpan<byte>(prefix))).OrderBy<PendingTypedOp, byte[]>((PendingTypedOp p) => p.Key, MusicDatabase.ByteOrder).ToList<PendingTypedOp>();
				int num = 0;
				long num1 = (long)0;
				string str = MusicDatabase.FileKeyPageSql + MusicDatabase.FileKeyPageSize;
				byte[] numArray1 = prefix ?? Array.Empty<byte>();
				bool flag = true;
				while (flag)
				{
					List<object[]> objArrays = this._TypedTx.QueryRowsCommitted(str, numArray1, (int)MusicDatabase.FileKeyColumns.Length);
					if (objArrays.Count == 0)
					{
						break;
					}
					numArray1 = (byte[])objArrays[(int)objArrays.Count - 1][0];
					foreach (object[] objArrays1 in objArrays)
					{
						byte[] numArray2 = (byte[])objArrays1[0];
						// Rows come in key order, so the first key outside the prefix means no
						// later row matches, and paging stops.
						if (prefix != null && !MemoryExtensions.StartsWith<byte>(MemoryExtensions.AsSpan<byte>(numArray2), MemoryExtensions.AsSpan<byte>(prefix)))
						{
							flag = false;
							break;
						}
						else
						{
							bool flag1 = false;
							while (num < list.Count)
							{
								int num2 = MusicDatabase.ByteOrder.Compare(list[num].Key, numArray2);
								if (num2 > 0)
								{
									break;
								}
								PendingTypedOp pendingTypedOp = list[num];
								num++;
								if (pendingTypedOp.Kind == PendingTypedKind.Upsert)
								{
									num1++;
									yield return MusicDatabase._AsRead(MusicDatabase._FileKeyOfPending((KeyValuePair<string, object>[])pendingTypedOp.Columns));
								}
								flag1 = num2 == 0;
							}
							if (flag1)
							{
								continue;
							}
							num1++;
							yield return MusicDatabase._AsRead(MusicDatabase._FileKeyOfRow(objArrays1));
						}
					}
				}
				// Emits pending upserts whose keys lie after the last committed row read.
				while (num < list.Count)
				{
					if (list[num].Kind == PendingTypedKind.Upsert)
					{
						long num7 = num1;
						num1 = num7 + (long)1;
						yield return MusicDatabase._AsRead(MusicDatabase._FileKeyOfPending((KeyValuePair<string, object>[])list[num].Columns));
					}
					int num8 = num;
					num = num8 + 1;
				}
				if (MusicDatabase._trace)
				{
					Debug.WriteTrace("[music/db] loaded {0} FileKeyData records{1}", new object[] { num1, (storagebackendid.HasValue ? " for storage backend id " + storagebackendid.ToString() : "") });
				}
			}
			yield break;
		}
		/// <summary>
		/// Writes one file-key record to the typed table when indexed, or to the KV record
		/// otherwise.
		/// </summary>
		private void _PutFileKey(FileKeyData fkdata) {
			if (this.IsIndexed)
			{
				this._PutFileKeyRow(fkdata);
			}
			else
			{
				ByteBuffer byteBuffer = fkdata.ToByteBuffer();
				this._Put(MusicDatabase.KEY(101, fkdata.StorageBackendId, fkdata.FileKey), byteBuffer);
				byteBuffer.Release();
			}
		}
		/// <summary>
		/// Captures the record's values in FileKeyColumns order, pairs them with the column names
		/// and upserts them with the first column as the key.
		/// </summary>
		private void _PutFileKeyRow(FileKeyData fkdata) {
			object[] objArray = PromotedAccessors.CaptureStored(101, fkdata);
			KeyValuePair<string, object>[] columns = (from i in Enumerable.Range(0, MusicDatabase.FileKeyColumns.Length)
			  select new KeyValuePair<string, object>(MusicDatabase.FileKeyColumns[i], objArray[i])).ToArray<KeyValuePair<string, object>>();
			this._store.PutPromoted(MusicDatabase.FileKeyTable, MusicDatabase.FileKeyColumns[0], columns);
		}
		private void _DeleteFileKey(Guid storagebackendid, Sooid filekey) {
			if (this.IsIndexed)
			{
				this._store.DeletePromoted(MusicDatabase.FileKeyTable, MusicDatabase.FileKeyColumns[0], MusicDatabase._FileKeyTail(storagebackendid, filekey));
				return;
			}
			this._Delete(MusicDatabase.KEY(101, storagebackendid, filekey));
		}
		/// <summary>
		/// Returns the distinct (backend id, file key) pairs of tracks with the given signature.
		/// The committed query returns the track id, backend id and file key. Rows of tracks with a
		/// local pending entry are dropped, and the pending locals whose signature matches are
		/// added instead, so the pending data replaces the committed data.
		/// </summary>
		private List<ValueTuple<Guid, Sooid>> _KeysOfSignature(Base.SHA1Hash sig) {
			byte[] numArray = new byte[20];
			sig.WriteTo(numArray, 0);
			List<ValueTuple<Guid, Sooid>> valueTuple = new List<ValueTuple<Guid, Sooid>>();
			List<object[]> objArrays = (List<object[]>)this._TypedTx.QueryRowsCommitted(MusicDatabase.BySignatureSql, numArray, 3);
			foreach (object[] objArrays1 in objArrays)
			{
				int num = 0;
				if (!this._trackcache.IsLocalPending(BinaryHelper.ReadSooid((byte[])objArrays1[0], ref num)))
				{
					valueTuple.Add(new ValueTuple<Guid, Sooid>(new Guid((byte[])objArrays1[1]), new Sooid((byte[])objArrays1[2])));
				}
			}
			valueTuple.AddRange(from t in this._trackcache.PendingLocals
			  where Base.SHA1Hash.Get(t.Signature) == sig
			  select new ValueTuple<Guid, Sooid>(t.StorageBackendId, t.FileKey));
			return valueTuple.Distinct<ValueTuple<Guid, Sooid>>().ToList<ValueTuple<Guid, Sooid>>();
		}
		/// <summary>
		/// Yields the file-key records for a signature from the indexed lookup, then any from the
		/// KV lookup not already listed. Pairs are marked as seen before their lookup, so a pair
		/// missing from the index is not taken from KV either.
		/// </summary>
		private IEnumerable<FileKeyData> _GetFileKeyDataAtIndexed(Base.SHA1Hash sig) {
			HashSet<ValueTuple<Guid, Sooid>> valueTuples = new HashSet<ValueTuple<Guid, Sooid>>();
			List<ValueTuple<Guid, Sooid>> valueTuple = this._KeysOfSignature(sig);
			foreach (ValueTuple<Guid, Sooid> valueTuple1 in valueTuple)
			{
				Guid storagebackendid = valueTuple1.Item1;
				Sooid filekey = valueTuple1.Item2;
				valueTuples.Add(new ValueTuple<Guid, Sooid>(storagebackendid, filekey));
				FileKeyData fileKeyDatum = null;
				if (!this._TryGetFileKey(storagebackendid, filekey, out fileKeyDatum))
				{
					Debug.WriteWarning("[music/db] missing filekeydata for track signature. db inconsistency?");
				}
				else
				{
					yield return fileKeyDatum;
				}
			}
			foreach (FileKeyData fileKeyDatum1 in this._GetFileKeyDataFromKv(sig))
			{
				if (valueTuples.Contains(new ValueTuple<Guid, Sooid>(fileKeyDatum1.StorageBackendId, fileKeyDatum1.FileKey)))
				{
					continue;
				}
				yield return fileKeyDatum1;
			}
			yield break;
		}
		/// <summary>
		/// Yields the track data for each pair matching the signature and logs a warning for each
		/// pair TryGetValue cannot find.
		/// </summary>
		private IEnumerable<TrackLiteData> _LoadTracksAtIndexed(Base.SHA1Hash sig) {
			List<ValueTuple<Guid, Sooid>> valueTuple = this._KeysOfSignature(sig);
			foreach (ValueTuple<Guid, Sooid> valueTuple1 in valueTuple)
			{
				Guid storagebackendid = valueTuple1.Item1;
				Sooid filekey = valueTuple1.Item2;
				TrackLiteData trackLiteDatum = null;
				if (!this.TryGetValue(storagebackendid, filekey, out trackLiteDatum))
				{
					Debug.WriteWarning("[music/db] missing filekeydata for track signature. db inconsistency?");
				}
				else
				{
					yield return trackLiteDatum;
				}
			}
			yield break;
		}
	}
}
