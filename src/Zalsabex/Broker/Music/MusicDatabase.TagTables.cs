/*
 * Keeps each track's tags (record type 25) as one parent row plus ordered child rows in tables,
 * and moves them there from key-value blobs. Reads take a pending operation over committed rows,
 * and deletes remove both the table rows and the KV record. The migration first clears any
 * leftover rows and splits the KV records into those whose track exists and orphans. It then
 * copies in batches of MoveBatch, with a flush and a read-back check after each batch. Only after
 * that does it delete the moved and orphan blobs and stamp the version. The file also holds shared
 * SQL text and column lists, analytics reporting, and TransactionCache, which buffers reads and
 * writes of three record kinds until Flush.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using MusicDb;

#nullable enable

namespace Zalsabex.Broker.Music {

	public partial class MusicDatabase : IDisposable {

		/// <summary>
		/// True once the stored migration version reaches the one that brought tag tables; before
		/// that, tags live only in KV blobs.
		/// </summary>
		public bool TagsAreInTables {
			get => _dispatchversion >= MigrationVersionWithTags;
		}

		/// <summary>
		/// Pairs TagsColumns with the CaptureStored values by position, so both must list columns
		/// in the same order; each child item pairs its values with TagsChildColumns the same way.
		/// </summary>
		private void _PutTagRows(TrackTags tags) {
			var presentation = PromotedAccessors.CaptureStored(25, tags);
			var columns = new KeyValuePair<string, object?>[TagsColumns.Length];
			for (var i = 0; i < columns.Length; i++) {
				columns[i] = new KeyValuePair<string, object?>(TagsColumns[i], presentation[i]);
			}
			var children = PromotedAccessors.CaptureStoredChildren(25, tags)
				.Select(item => item.Select((v, i) => new KeyValuePair<string, object?>(TagsChildColumns[i], v)).ToArray())
				.ToList();
			// Only child columns with a dictionary are passed as interned; a column whose
			// dictionary entry is null is stored as given.
			var childcolumns = Enumerable.Range(0, TagsChildColumns.Length)
				.Where(i => TagsChildDictionaries[i] != null)
				.Select(i => new Sqlite.Kv.InternedColumn(TagsChildColumns[i], TagsChildDictionaries[i]!))
				.ToList();
			// Child rows are tied to the parent through its first column and kept in order by the
			// "ord" column.
			_store.PutStoredRows(TagsTable, TagsColumns[0], columns, new[] {
				new Sqlite.Kv.StoredChildRows(TagsChildTable, TagsColumns[0], "ord", childcolumns, children),
			});
		}

		/// <summary>
		/// Removes the parent row keyed by tail and, through TagsDependents, its child rows.
		/// </summary>
		private void _DeleteTagRows(byte[] tail) {
			_store.DeleteStoredRows(TagsTable, TagsColumns[0], tail, TagsDependents);
		}

		/// <summary>
		/// Reads committed data only, ignoring pending writes; returns null when there is no parent
		/// row, so children are queried only for records that exist.
		/// </summary>
		private TrackTags? _ReadTagRowsCommitted(byte[] tail) {
			var rows = _TypedTx.QueryRowsCommitted(TagsSelect, tail, TagsColumns.Length);
			if (rows.Count == 0) {
				return null;
			}
			var children = _TypedTx.QueryRowsCommitted(TagsChildSelect, tail, TagsChildColumns.Length);
			return (TrackTags?)PromotedAccessors.BuildStored((byte)25, rows[0], children);
		}

		/// <summary>
		/// Rebuilds tags from an uncommitted upsert by looking up each column by name, so column
		/// order in the op does not matter. Single throws unless exactly one child entry targets
		/// TagsChildTable.
		/// </summary>
		private static TrackTags _TagsOfPending(Sqlite.Kv.PendingStoredRowsOp op) {
			var values = TagsColumns.Select(name => _Column(op.Columns, name)).ToArray();
			var children = op.Children.Single(c => c.Table == TagsChildTable).Rows
				.Select(item => Enumerable.Range(0, TagsChildColumns.Length).Select(i => _Column(item, TagsChildColumns[i])).ToArray()).ToList();
			return (TrackTags)PromotedAccessors.BuildStored((byte)25, values, children);
		}

		/// <summary>
		/// A pending operation wins over committed rows: a pending delete gives false and null even
		/// when committed rows remain. Committed rows are read only when nothing is pending.
		/// </summary>
		private bool _TryGetTagRows(System.Sooid trackid, out TrackTags? tags) {
			var tail = TrackTags.KeyTailOf(trackid);
			if (_store.TryGetPendingStoredRows(TagsTable, tail, out var op)) {
				tags = op.Kind == Sqlite.Kv.PendingTypedKind.Delete ? null : _TagsOfPending(op);
				return tags != null;
			}
			tags = _ReadTagRowsCommitted(tail);
			return tags != null;
		}

		/// <summary>
		/// The KV record is deleted in every case, and the table rows too once tags are in tables,
		/// so the record goes whichever place holds it.
		/// </summary>
		private void _DeleteTagsOf(System.Sooid trackid) {
			if (TagsAreInTables) {
				_DeleteTagRows(TrackTags.KeyTailOf(trackid));
			}
			_Delete(KEY((byte)25, trackid));
		}

		/// <summary>
		/// Builds the analytics properties for one run of the tags step; the durations are cast to
		/// long, so 1234.9 ms is reported as 1234.
		/// </summary>
		internal static IReadOnlyDictionary<string, Zalsabex.Analytics.PropertyValue> TagsMigrationProperties(int from, int to, TagsStepCounts counts) {
			return new Dictionary<string, Zalsabex.Analytics.PropertyValue> {
				["from_version"] = (Zalsabex.Analytics.PropertyValue)from,
				["to_version"] = (Zalsabex.Analytics.PropertyValue)to,
				["records"] = (Zalsabex.Analytics.PropertyValue)counts.Records,
				["copied"] = (Zalsabex.Analytics.PropertyValue)counts.Copied,
				["orphans_deleted"] = (Zalsabex.Analytics.PropertyValue)counts.OrphansDeleted,
				["undecodable_kept"] = (Zalsabex.Analytics.PropertyValue)counts.UndecodableKept,
				["noncanonical"] = (Zalsabex.Analytics.PropertyValue)counts.NonCanonical,
				["pairs"] = (Zalsabex.Analytics.PropertyValue)counts.Pairs,
				["scan_ms"] = (Zalsabex.Analytics.PropertyValue)(long)counts.Scan.TotalMilliseconds,
				["copy_ms"] = (Zalsabex.Analytics.PropertyValue)(long)counts.Copy.TotalMilliseconds,
				["total_ms"] = (Zalsabex.Analytics.PropertyValue)(long)counts.Total.TotalMilliseconds,
			};
		}

		/// <summary>
		/// Deletes every parent row page by page, up to MoveBatch keys at a time. Keys come from
		/// committed data, so the Flush after each page is what lets the next query return new
		/// keys; without it the same page would come back forever. Stops when a query returns
		/// nothing.
		/// </summary>
		private void _ClearTagRows() {
			while (true) {
				var keys = _TypedTx.TypedKeysCommitted(TagsTable, TagsColumns[0], (byte[]?)null, MoveBatch);
				if (keys.Count == 0) {
					return;
				}
				foreach (var key in keys) {
					_DeleteTagRows(key);
				}
				Flush();
			}
		}

		/// <summary>
		/// Runs the tags migration step and returns its counts. KV blobs are deleted only after
		/// every batch has been written, flushed and read back, so an exception during the copy or
		/// the check leaves every blob in KV.
		/// </summary>
		private TagsStepCounts _MoveTagsToTables() {
			var started = Stopwatch.GetTimestamp();
			var steptext = _StepText;
			MigrationFault?.Invoke(MigrationPoint.BeforeTagsScan, 0);
			// Removes rows left by an interrupted earlier run, so each record is written anew.
			_ClearTagRows();

			// Records whose track still exists are moved; the rest are deleted.
			var tomove = new List<byte[]>();
			var orphans = new List<byte[]>();
			// Only keys are needed here, so each value is released at once; the key without its
			// leading type byte is the track id looked up in the track table.
			foreach (var pair in _LoadPrefixedByCommitted(KEY((byte)25))) {
				pair.Value.Release();
				var hastrack = _TypedTx.QueryRowsCommitted(TrackExistsSql, pair.Key[1..], 1).Count != 0;
				(hastrack ? tomove : orphans).Add(pair.Key);
			}
			var scan = Stopwatch.GetElapsedTime(started);
			Eldelin.Debug.WriteInfo("[music/database] {4} preflight: {0} kv records of type {1} to move, {2} with no track to delete; {3:F1}s",
				new object[] { tomove.Count, (byte)25, orphans.Count, scan.TotalSeconds, steptext });

			var copystarted = Stopwatch.GetTimestamp();
			long noncanonical = 0;
			long pairs = 0;
			long undecodable = 0;
			var moved = new List<byte[]>(tomove.Count);
			var batchindex = 0;
			var offset = 0;
			// Walks tomove in slices of MoveBatch: for 4500 keys and a batch of 2000, the slices
			// hold 2000, 2000 and 500, with batchindex 0, 1 and 2.
			while (offset < tomove.Count) {
				var batch = tomove.GetRange(offset, Math.Min(MoveBatch, tomove.Count - offset));
				offset += batch.Count;
				// Holds, per batch position, the canonical bytes that were written, or null for a
				// record that did not decode, so the read-back loop can match by index.
				var written = new List<byte[]?>(batch.Count);
				foreach (var key in batch) {
					// The blob was present during the scan; if it is gone now, the whole step
					// stops before any KV delete.
					if (!_store.TryGetValueCommitted(key, out var blob)) {
						throw new InvalidOperationException($"[music/db] {steptext}: the record {Convert.ToHexStringLower(key)} of type 25 vanished during the move");
					}
					try {
						TrackTags tags;
						try {
							// A record that fails to decode is skipped rather than fatal. A
							// warning is logged for the first ten only, and the record never
							// enters moved, so its blob stays in KV; the outer finally still
							// releases the blob on continue.
							tags = TrackTags.FromStored(key[1..], blob);
						} catch (Exception e) {
							if (undecodable < 10) {
								Eldelin.Debug.WriteWarning("[music/database] {3}: the record {0} of type {1} does not decode ({2}); it stays in KV",
									new object[] { Convert.ToHexStringLower(key), (byte)25, e.Message, steptext });
							}
							undecodable++;
							written.Add(null);
							continue;
						}
						// The record is re-encoded. A blob that differs from its canonical
						// encoding is counted but still moved, and the canonical bytes, not the
						// original blob, become the read-back reference.
						var canonical = tags.ToStoredValue();
						try {
							var bytes = canonical.ToArray();
							if (!bytes.AsSpan().SequenceEqual(blob.AsSpan())) {
								noncanonical++;
							}
							written.Add(bytes);
						} finally {
							canonical.Release();
						}
						pairs += tags.Tags.Count;
						_PutTagRows(tags);
					} finally {
						blob.Release();
					}
				}
				// One commit per batch; the fault hook that follows gets the batch index.
				Flush();
				MigrationFault?.Invoke(MigrationPoint.AfterTagsCopyCommit, batchindex);

				// Every record copied in this batch must read back as the bytes it was written from.
				for (var n = 0; n < batch.Count; n++) {
					if (written[n] == null) {
						continue;
					}
					var readback = _ReadTagRowsCommitted(batch[n][1..]);
					if (readback != null && TagsReadBackFault != null) {
						readback = TagsReadBackFault(readback);
					}
					var stored = readback?.ToStoredValue();
					try {
						if (stored == null || !stored.AsSpan().SequenceEqual(written[n]!)) {
							throw new InvalidOperationException($"[music/db] {steptext}: the rows of the record {Convert.ToHexStringLower(batch[n])} of type 25 do not read back as the tags they were written from. Its blob is kept.");
						}
					} finally {
						stored?.Release();
					}
					moved.Add(batch[n]);
				}
				batchindex++;
			}
			var copy = Stopwatch.GetElapsedTime(copystarted);

			// KV deletes start only after every batch has passed the read-back check; undecodable
			// records are in neither list and keep their blobs.
			MigrationFault?.Invoke(MigrationPoint.BeforeStamp, _step!.Value.Item2);
			foreach (var key in moved) {
				_Delete(key);
			}
			foreach (var key in orphans) {
				_Delete(key);
			}
			// The version is stamped last, after all KV deletes.
			_StampMigrationVersion();
			// Records counts both move candidates and orphans, so undecodable records are included
			// in it.
			var counts = new TagsStepCounts(tomove.Count + orphans.Count, moved.Count, orphans.Count, undecodable, noncanonical, pairs, scan, copy, Stopwatch.GetElapsedTime(started));
			Eldelin.Debug.WriteInfo("[music/database] done migrating {9}: {0} records of type {1} moved ({2} pairs, {3} not in canonical form), {4} with no track deleted, {5} kept in KV; preflight {6:F1}s, copy {7:F1}s, step {8:F1}s",
				new object[] { counts.Copied, (byte)25, counts.Pairs, counts.NonCanonical, counts.OrphansDeleted, counts.UndecodableKept, counts.Scan.TotalSeconds, counts.Copy.TotalSeconds, counts.Total.TotalSeconds, steptext });
			return counts;
		}

		/// <summary>
		/// True when the command line carries a "dbtrace" value.
		/// </summary>
		private static bool _trace = Zalsabex.CommandLine.Get("dbtrace") != null;
		/// <summary>The last step of the ladder.</summary>
		internal static readonly LadderStep LastStep = Enum.GetValues<LadderStep>().Max();
		public static readonly int TopMigrationVersion = VersionOf(LastStep);
		private static readonly byte[][] _singleByteKeys = _InitSingleByteKeys();
		/// <summary>How many key-value records one pass of a migration step rewrites before it commits.</summary>
		internal static int MoveBatch = 2000;

		/// <summary>
		/// Per-record-type caches of built SQL text and child queries; they are static, so every
		/// instance shares them.
		/// </summary>
		private static readonly ConcurrentDictionary<byte, string> _promoted_select = new();
		private static readonly ConcurrentDictionary<byte, string> _merged_select = new();
		private static readonly ConcurrentDictionary<byte, Sqlite.Kv.ChildQuery[]> _childqueries = new();
		/// <summary>
		/// Sends one analytics event with the given properties. Without an event manager nothing is
		/// sent, and any exception is logged as a warning instead of thrown, so a reporting failure
		/// never reaches the caller.
		/// </summary>
		internal static Action<string, IReadOnlyDictionary<string, Zalsabex.Analytics.PropertyValue>> ReportEvent = (type, properties) => {
			try {
				var manager = Zalsabex.Analytics.EventManager.Instance;
				if (manager == null) {
					return;
				}
				var events = new Zalsabex.Analytics.Event {
					Type = type,
				};
				foreach (var (name, value) in properties) {
					events.Properties[name] = value;
				}
				manager.Report(new[] { events });
			} catch (Exception e) {
				global::Base.Log.WriteWarning($"[music/db] could not report {type}: {e.Message}");
			}
		};
		/// <summary>
		/// Table name, columns and select text for record type 101.
		/// </summary>
		private static readonly string FileKeyTable = PromotedAccessors.StoredTableName(101);
		private static readonly string[] FileKeyColumns = PromotedAccessors.StoredColumns(101);
		private static readonly string FileKeySelect = PromotedAccessors.StoredSelect(101);
		// One page of rows after a cursor, in primary key order; the cursor is the last key of the previous page.
		private static readonly string FileKeyPageSql = $"SELECT {string.Join(", ", FileKeyColumns.Select(c => $"\"{c}\""))}" +
			$" FROM \"{FileKeyTable}\" WHERE \"{FileKeyColumns[0]}\" > @pk ORDER BY \"{FileKeyColumns[0]}\" LIMIT ";
		private static readonly string LocalTrackTable = PromotedAccessors.TableName(20);
		/// <summary>
		/// Finds local tracks by signature and returns the id, backend and file key of each match.
		/// </summary>
		internal static readonly string BySignatureSql = $"SELECT \"TrackId\", \"StorageBackendId\", \"FileKey\" FROM \"{LocalTrackTable}\" WHERE \"Signature\" = @pk";
		/// <summary>
		/// Track ids of an album whose rows are not marked deleted.
		/// </summary>
		internal static readonly string LiveByAlbumSql = $"SELECT \"TrackId\" FROM \"{LocalTrackTable}\" WHERE \"AlbumId\" = @pk AND \"IsDeleted\" = 0";
		// How many rows of FileKeyTable one page reads.
		internal static int FileKeyPageSize = 2000;
		private static readonly ByteOrderComparer ByteOrder = new();

		/// <summary>
		/// Names and SQL text for record type 25, resolved once; TagsColumns[0] is the key column
		/// that links parent and child rows.
		/// </summary>
		private static readonly string TagsTable = PromotedAccessors.StoredTableName(25);
		private static readonly string[] TagsColumns = PromotedAccessors.StoredColumns(25);
		private static readonly string TagsSelect = PromotedAccessors.StoredSelect(25);
		private static readonly string TagsChildTable = PromotedAccessors.StoredChildTable(25);
		private static readonly string[] TagsChildColumns = PromotedAccessors.StoredChildColumns(25);
		private static readonly string[] TagsChildDictionaries = PromotedAccessors.StoredChildDictionaries(25);
		private static readonly string TagsChildSelect = PromotedAccessors.StoredChildSelect(25);
		/// <summary>
		/// Child rows to delete along with a parent: those in TagsChildTable whose TagsColumns[0]
		/// column matches the parent key.
		/// </summary>
		private static readonly (string Table, string Column)[] TagsDependents = new (string Table, string Column)[] {
			(TagsChildTable, TagsColumns[0]),
		};

		/// <summary>
		/// Returns a row only when the track id exists; the migration scan uses it to tell records
		/// to move from orphans.
		/// </summary>
		private static readonly string TrackExistsSql = $"SELECT 1 FROM \"{LocalTrackTable}\" WHERE \"TrackId\" = @pk";

		/// <summary>
		/// Returns the first column with the given name. A missing name throws instead of giving
		/// null, so a null result means the column was present with a null value.
		/// </summary>
		internal static object? _Column(IEnumerable<KeyValuePair<string, object?>> columns, string name) {
			foreach (var column in columns) {
				if (column.Key == name) {
					return column.Value;
				}
			}
			throw new InvalidOperationException("A pending tags upsert does not name the column " + name);
		}

		/// <summary>
		/// Pair of backend id and file key usable as a dictionary key; Equals compares both fields,
		/// and the XOR hash gives equal keys equal hashes.
		/// </summary>
		private struct StorageBackendFileKey : IEquatable<StorageBackendFileKey> {
			public Guid StorageBackendId;
			public System.Sooid FileKey;

			public StorageBackendFileKey(Guid sbid, System.Sooid fk) {
				StorageBackendId = sbid;
				FileKey = fk;
			}

			public bool Equals(StorageBackendFileKey other) {
				return other.StorageBackendId == StorageBackendId && other.FileKey == FileKey;
			}

			public override bool Equals(object? other) {
				if (other is StorageBackendFileKey key) {
					return Equals(key);
				}
				return false;
			}

			public override int GetHashCode() {
				return StorageBackendId.GetHashCode() ^ FileKey.GetHashCode();
			}
		}

		/// <summary>
		/// The constructor starts all three collections empty, so a fresh result has no null
		/// members.
		/// </summary>
		public class PutPerformerResult {
			public PutPerformerResult() {
				InvalidatedPerformerIds = new HashSet<System.Sooid>();
				MappingsAdded = new List<PerformerMapping>();
				MappingsRemoved = new List<PerformerMapping>();
			}

			public HashSet<System.Sooid> InvalidatedPerformerIds { get; set; }
			public List<PerformerMapping> MappingsAdded { get; set; }
			public List<PerformerMapping> MappingsRemoved { get; set; }
		}

		/// <summary>
		/// Same shape as PutPerformerResult, for works.
		/// </summary>
		public class PutWorkResult {
			public PutWorkResult() {
				InvalidatedWorkIds = new HashSet<System.Sooid>();
				MappingsAdded = new List<WorkMapping>();
				MappingsRemoved = new List<WorkMapping>();
			}

			public HashSet<System.Sooid> InvalidatedWorkIds { get; set; }
			public List<WorkMapping> MappingsAdded { get; set; }
			public List<WorkMapping> MappingsRemoved { get; set; }
		}

		// Holds the reads and pending writes of one entity's local, metadata and overlay records
		// until Flush writes them through to the database.
		private class TransactionCache<LOCAL, METADATA, OVERLAY>
			where LOCAL : class, global::Messaging.IMessage
			where METADATA : class, global::Messaging.IMessage
			where OVERLAY : class, global::Messaging.IMessage {

			private readonly MusicDatabase _db;
			private byte LOCAL_KEY;
			private byte METADATA_KEY;
			private byte OVERLAY_KEY;

			/// <summary>
			/// For each of the three kinds, cached holds values read from the database, pending
			/// holds unflushed writes, and pending_delete holds ids to delete. Put and Delete keep
			/// an id out of the opposite set, so an id is never both pending and deleted.
			/// </summary>
			private Dictionary<System.Sooid, METADATA> _cached_metadata = new Dictionary<System.Sooid, METADATA>();
			private Dictionary<System.Sooid, METADATA> _pending_metadata = new Dictionary<System.Sooid, METADATA>();
			private HashSet<System.Sooid> _pending_delete_metadata = new HashSet<System.Sooid>();
			private Dictionary<System.Sooid, OVERLAY> _cached_overlay = new Dictionary<System.Sooid, OVERLAY>();
			private Dictionary<System.Sooid, OVERLAY> _pending_overlay = new Dictionary<System.Sooid, OVERLAY>();
			private HashSet<System.Sooid> _pending_delete_overlay = new HashSet<System.Sooid>();
			private Dictionary<System.Sooid, LOCAL> _cached_local = new Dictionary<System.Sooid, LOCAL>();
			private Dictionary<System.Sooid, LOCAL> _pending_local = new Dictionary<System.Sooid, LOCAL>();
			private HashSet<System.Sooid> _pending_delete_local = new HashSet<System.Sooid>();

			public TransactionCache(MusicDatabase db, byte local_key, byte metadata_key, byte overlay_key) {
				_db = db;
				LOCAL_KEY = local_key;
				METADATA_KEY = metadata_key;
				OVERLAY_KEY = overlay_key;
			}

			/// <summary>
			/// Writes pending puts and then deletes for metadata, overlay and local, in that order,
			/// and then empties every set. Cached reads are dropped too, so reads after Flush go to
			/// the database. TrimExcess to 1024 limits the memory kept after a large batch.
			/// </summary>
			public void Flush() {
				var capacity = 1024;

				foreach (var pair in _pending_metadata) {
					_db._Put(KEY(METADATA_KEY, pair.Key), pair.Value);
				}
				foreach (var id in _pending_delete_metadata) {
					_db._Delete(KEY(METADATA_KEY, id));
				}
				_pending_metadata.Clear();
				_pending_metadata.TrimExcess(capacity);
				_pending_delete_metadata.Clear();
				_pending_delete_metadata.TrimExcess(capacity);
				_cached_metadata.Clear();
				_cached_metadata.TrimExcess(capacity);

				foreach (var pair in _pending_overlay) {
					_db._Put(KEY(OVERLAY_KEY, pair.Key), pair.Value);
				}
				foreach (var id in _pending_delete_overlay) {
					_db._Delete(KEY(OVERLAY_KEY, id));
				}
				_pending_overlay.Clear();
				_pending_overlay.TrimExcess(capacity);
				_pending_delete_overlay.Clear();
				_pending_delete_overlay.TrimExcess(capacity);
				_cached_overlay.Clear();
				_cached_overlay.TrimExcess(capacity);

				foreach (var pair in _pending_local) {
					_db._Put(KEY(LOCAL_KEY, pair.Key), pair.Value);
				}
				foreach (var id in _pending_delete_local) {
					_db._Delete(KEY(LOCAL_KEY, id));
				}
				_pending_local.Clear();
				_pending_local.TrimExcess(capacity);
				_pending_delete_local.Clear();
				_pending_delete_local.TrimExcess(capacity);
				_cached_local.Clear();
				_cached_local.TrimExcess(capacity);
			}

			/// <summary>
			/// Looks in this order: a pending delete hides the value, then cached values, pending
			/// values and the database. With cache false, a database hit is returned without being
			/// stored.
			/// </summary>
			public bool TryGetValue(System.Sooid id, out METADATA msg, bool cache = true) {
				msg = default!;
				if (_pending_delete_metadata.Contains(id)) {
					return false;
				}
				if (_cached_metadata.TryGetValue(id, out msg!)) {
					return true;
				}
				if (_pending_metadata.TryGetValue(id, out msg!)) {
					return true;
				}
				if (_db._TryGetValue<METADATA>(id, KEY(METADATA_KEY, id), out msg)) {
					if (cache) {
						_cached_metadata[id] = msg;
					}
					return true;
				}
				return false;
			}

			/// <summary>
			/// Drops any cached copy and cancels a pending delete, so reads see the new value.
			/// </summary>
			public void Put(System.Sooid id, METADATA msg) {
				_cached_metadata.Remove(id);
				_pending_delete_metadata.Remove(id);
				_pending_metadata[id] = msg;
			}

			/// <summary>
			/// Cancels any pending write, so the delete is what Flush applies.
			/// </summary>
			public void DeleteMetadata(System.Sooid id) {
				_cached_metadata.Remove(id);
				_pending_metadata.Remove(id);
				_pending_delete_metadata.Add(id);
			}

			/// <summary>
			/// Same lookup order as the metadata lookup, for overlays.
			/// </summary>
			public bool TryGetValue(System.Sooid id, out OVERLAY msg, bool cache = true) {
				msg = default!;
				if (_pending_delete_overlay.Contains(id)) {
					return false;
				}
				if (_cached_overlay.TryGetValue(id, out msg!)) {
					return true;
				}
				if (_pending_overlay.TryGetValue(id, out msg!)) {
					return true;
				}
				if (_db._TryGetValue<OVERLAY>(id, KEY(OVERLAY_KEY, id), out msg)) {
					if (cache) {
						_cached_overlay[id] = msg;
					}
					return true;
				}
				return false;
			}

			public void Put(System.Sooid id, OVERLAY msg) {
				_cached_overlay.Remove(id);
				_pending_delete_overlay.Remove(id);
				_pending_overlay[id] = msg;
			}

			public void DeleteOverlay(System.Sooid id) {
				_cached_overlay.Remove(id);
				_pending_overlay.Remove(id);
				_pending_delete_overlay.Add(id);
			}

			/// <summary>
			/// Same lookup order as the metadata lookup, for local records.
			/// </summary>
			public bool TryGetValue(System.Sooid id, out LOCAL msg, bool cache = true) {
				msg = default!;
				if (_pending_delete_local.Contains(id)) {
					return false;
				}
				if (_cached_local.TryGetValue(id, out msg!)) {
					return true;
				}
				if (_pending_local.TryGetValue(id, out msg!)) {
					return true;
				}
				if (_db._TryGetValue<LOCAL>(id, KEY(LOCAL_KEY, id), out msg)) {
					if (cache) {
						_cached_local[id] = msg;
					}
					return true;
				}
				return false;
			}

			public void Put(System.Sooid id, LOCAL msg) {
				_cached_local.Remove(id);
				_pending_delete_local.Remove(id);
				_pending_local[id] = msg;
			}

			public void DeleteLocal(System.Sooid id) {
				_cached_local.Remove(id);
				_pending_local.Remove(id);
				_pending_delete_local.Add(id);
			}

			/// <summary>
			/// True when the local record has an unflushed write or delete.
			/// </summary>
			internal bool IsLocalPending(System.Sooid id) {
				return _pending_local.ContainsKey(id) || _pending_delete_local.Contains(id);
			}

			internal IEnumerable<LOCAL> PendingLocals => _pending_local.Values;

			/// <summary>
			/// Counts cached and pending values of all three kinds; pending deletes are not
			/// counted.
			/// </summary>
			internal int CachedEntryCount =>
				_cached_local.Count + _pending_local.Count
				+ _cached_metadata.Count + _pending_metadata.Count
				+ _cached_overlay.Count + _pending_overlay.Count;
		}

		internal readonly partial record struct RowsStepCounts(long Records, long BlobsDeleted, long BlobsKept, long DoneBefore, TimeSpan Copy, TimeSpan Check);
	}
}
