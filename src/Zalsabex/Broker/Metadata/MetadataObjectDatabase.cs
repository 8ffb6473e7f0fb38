/*
 * Keeps a cache of metadata schema objects (albums, tracks, works, performers, performances) in
 * one key space of a key-value database. Each record is stored under a key made of a one-byte tag
 * and the object's Sooid, and holds a key name, a timestamp and a MessagePack payload. Opening the
 * cache first checks a version record and rewrites older tagged records into the current layout in
 * committed batches. Lookups decode a record back into its schema object and read a broken record
 * as a miss with a capped warning. Vacuum copies only the records reachable from a set of root ids
 * into another key space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MessagePack;

using Base;
using Messaging;
using Zalsabex.Kv;
using LevelDb;
using Eldelin.Msg.Metadata;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Broker.Api;
using Album = Zalsabex.ServiceProxies.MetadataService2.Album;
using Track = Zalsabex.ServiceProxies.MetadataService2.Track;
using Work = Zalsabex.ServiceProxies.MetadataService2.Work;
using Performer = Zalsabex.ServiceProxies.MetadataService2.Performer;
using Performance = Zalsabex.ServiceProxies.MetadataService2.Performance;

namespace Zalsabex.Broker.Metadata
{
    /// <summary>
    /// Instances share one key space and a warning set guarded by a lock; the migration, decoding
    /// and vacuum helpers are static and take the key space as an argument.
    /// </summary>
    public class MetadataObjectDatabase
    {
        /// <summary>
        /// Holds a reference taken in the constructor and given back in Dispose.
        /// </summary>
        readonly Database _db;
        readonly IKeySpace _ks;
        /// <summary>
        /// Maps the key name stored in each record back to a Context on read.
        /// </summary>
        readonly Module _module;

        /// <summary>
        /// Key tags: the first byte of every object key. Records under the two older tags are
        /// converted to, or removed in favour of, records under MetadataObject_V2.
        /// </summary>
        const int LegacyMETAMSGObject = 0x1;  // LegacyMETAMsgObject, in C++
        const int MetadataObject_V1 = 0xa;
        const int MetadataObject_V2 = 0xb;

        /// <summary>
        /// TryDecodeRecord throws for any type outside this set rather than returning a decode
        /// failure.
        /// </summary>
        static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
        {
            typeof(Album),
            typeof(Track),
            typeof(Performer),
            typeof(Performance),
            typeof(Work)
        };

        /// <summary>
        /// The database reference is taken before anything else so that any failure in opening the
        /// key space or migrating can give it back before rethrowing.
        /// </summary>
        public MetadataObjectDatabase(Module module, Database db)
        {
            _db = db.Retain();

            try
            {
                _ks = _db.GetKeySpace(6);
                _module = module;

                MigrateIfNeeded(_ks);
            }
            catch
            {
                // Without this release a failed construction would keep a reference that no
                // Dispose call would ever return.
                _db.Release();
                throw;
            }
        }

        /// <summary>
        /// The version record lives under the one-byte key { 0xff }. Object keys are a tag plus a
        /// Sooid, so they are always longer than one byte and never collide with it.
        /// </summary>
        const int Version = 0xff;
        const int CurrentVersion = 2;

        /// <summary>
        /// Reads the stored version, treating a missing record as 0, and refuses a newer version
        /// than this code knows. Both legacy tags are always scanned. Below version 2 their records
        /// are converted and the version is written afterwards. At version 2 the scan only deletes
        /// leftovers, and a failure there is logged instead of thrown.
        /// </summary>
        static void MigrateIfNeeded(IKeySpace ks)
        {
            var key = new byte[] { Version };
            int version = 0;

            ByteBuffer bb;
            // The stored version is the first four bytes of the value, read with the machine's
            // byte order, the same order BitConverter.GetBytes uses when it is written below.
            if (ks.TryGetValue(key, out bb)) {
                version = BitConverter.ToInt32(bb.Data, 0);
                bb.Release();
            }

            // Example: a database with no version record reads as 0, so 0 < 2 turns conversion on.
            // One that already holds 2 skips conversion but still goes through the leftover
            // cleanup.
            bool performMigration = version < CurrentVersion ;

            if (version > CurrentVersion)
                throw new InvalidOperationException(
                    $"metadata database is version {version}, this build reads {CurrentVersion}");

            if (performMigration)
                Log.WriteInfo($"Migrating metadata cache: version ->{CurrentVersion}");

            int migrated = 0;
            int skipped = 0;

            // The exception filter only catches when not converting. A failure during a real
            // migration propagates, leaving the version record unwritten so the migration runs
            // again on the next open.
            try {
                RetireLegacyRecords(ks, LegacyMETAMSGObject, performMigration,
                    ref migrated, ref skipped);
                RetireLegacyRecords(ks, MetadataObject_V1, performMigration,
                    ref migrated, ref skipped);
            } catch (System.Exception e) when (!performMigration) {
                // Never let cleaning up leftover records stop the broker.
                Log.WriteWarning("[metadata] could not remove leftover metadata cache records: " +
                    e.GetType().Name + ": " + e.Message);
            }

            if (performMigration) {
                Log.WriteInfo($"    Migrated {migrated} metadata cache entries ->v{CurrentVersion}" +
                    (skipped > 0 ? $", dropped {skipped} unreadable ones" : ""));

                version = CurrentVersion;
                // Written only after both tags have been retired, so an interrupted migration is
                // not recorded as finished.
                ks.Put(key, BitConverter.GetBytes(version));
            }
            else if (migrated > 0)
                Log.WriteInfo($"[metadata] removed {migrated} metadata cache entries left behind by the ->v{CurrentVersion} migration");

            if (version != CurrentVersion)
                throw new InvalidOperationException("metadata database is not at current version after migration");
        }

        /// <summary>
        /// Upper bound on the records read per scan and committed per transaction.
        /// </summary>
        internal const int RetireBatch = 1000;

        /// <summary>
        /// Deletes every record whose key starts with tag and, when convert is true, first writes a
        /// v2 copy under the same key with tag 0xb. Each deleted record is added to count and each
        /// dropped one to skipped. The scan is restarted for every batch so that no write happens
        /// while a scan is open.
        /// </summary>
        static void RetireLegacyRecords(
            IKeySpace ks, byte tag, bool convert, ref int count, ref int skipped)
        {
            // A one-byte start key sorts before every key that begins with the tag, so the first
            // scan begins at the range's first record.
            var start = new byte[] { tag };
            var batch = new List<KeyValuePair<byte[], ByteBuffer>>(RetireBatch);

            // Read a batch out of the scan first, then write it and delete it
            // in a transaction once the scan is closed.
            while (true) {
                // The list is reused across batches. Its values were released in the previous
                // iteration's finally block.
                batch.Clear();

                try {
                    // The scan yields at most RetireBatch records. The one that ends the range is
                    // released at once because it never enters the batch and so is not released in
                    // the finally block.
                    foreach (var kv in ks.LoadFrom(start)) {
                        if (kv.Key.Length == 0 || kv.Key[0] != tag) {
                            // Keys are prefixed and the keyspace visits them in
                            // order, so the first stranger ends the range. Give
                            // back the value that tested it out.
                            kv.Value.Release();
                            break;
                        }

                        batch.Add(kv);
                        if (batch.Count >= RetireBatch) break;
                    }

                    // An empty batch means the range is exhausted. The finally block still runs on
                    // an empty list.
                    if (batch.Count == 0) break;

                    int batchSkipped = 0;
                    using (var trx = ks.BeginTransaction()) {
                        foreach (var kv in batch) {
                            // When not converting, only the delete below runs, so leftover records
                            // are removed without reading their contents.
                            if (convert) {
                                ByteBufferStream converted = null;

                                try {
                                    converted = ConvertToV2(tag, kv.Value);
                                }
                                catch (System.Exception e) {
                                    // One undecodable record must not keep the
                                    // rest of the cache behind it. Drop what we
                                    // cannot convert; the rest still migrates
                                    // and the row itself is removed below.
                                    batchSkipped++;
                                    Log.WriteWarning("[metadata] dropping a metadata cache record that will not migrate: " +
                                        e.GetType().Name + ": " + e.Message);
                                }

                                if (converted != null) {
                                    using (converted) {
                                        // The key is cloned because kv.Key is still needed for the
                                        // delete below. Only the tag byte changes: { 0x01, id... }
                                        // becomes { 0x0b, id... }.
                                        var newkey = (byte[])kv.Key.Clone();
                                        newkey[0] = MetadataObject_V2;
                                        // An extra reference is taken because converted, and with
                                        // it its own reference, is disposed at the end of this
                                        // using block.
                                        trx.Put(newkey, converted.Buffer.Retain());
                                    }
                                }
                            }

                            // Runs for converted, dropped and unconverted records alike, so no
                            // record under the old tag survives a committed batch.
                            trx.Delete(kv.Key);
                        }

                        trx.Commit(false);
                    }

                    // Example: a batch of 1000 with 3 undecodable records adds 997 to count and 3
                    // to skipped.
                    count += batch.Count - batchSkipped;
                    skipped += batchSkipped;
                }
                finally {
                    // Every loaded value is released here, whether the transaction committed or
                    // threw.
                    foreach (var kv in batch)
                        kv.Value.Release();
                }

                // The batch is deleted and committed, so its last key is not
                // revisited. Start just past it.
                var last = batch[batch.Count - 1].Key;
                // Appending a zero byte gives the smallest key that sorts after the last one.
                // Example: last key { 0x0a, A, B } gives start { 0x0a, A, B, 0x00 }, so the next
                // scan resumes just past it.
                start = new byte[last.Length + 1];
                Array.Copy(last, start, last.Length);
            }
        }

        // Rewrite a legacy record in the v2 layout: key name, timestamp and
        // MessagePack payload. A legacy METAMSG payload is decoded and
        // converted to its schema object first.
        static ByteBufferStream ConvertToV2(byte tag, ByteBuffer bb)
        {
            // Ownership of the returned stream passes to the caller. On any exception it is
            // disposed here before rethrowing.
            var msg = new ByteBufferStream();

            try {
                if (tag == LegacyMETAMSGObject) {
                    // In the legacy layout the two leading integers and the GUID are read only to
                    // advance pos and are then discarded.
                    int pos = 0;
                    BinaryHelper.ReadInteger(bb.Data, ref pos);
                    BinaryHelper.ReadInteger(bb.Data, ref pos);
                    string keyname = BinaryHelper.ReadOptionalString(bb.Data, ref pos);
                    BinaryHelper.ReadGuid(bb.Data, ref pos);       // sooid is part of the leveldb key now
                    var payload = BinaryHelper.ReadByteBuffer(bb.Data, ref pos);
                    try {
                        var obj = PELRAVIAMessageHelper.DecodeBinaryMessage(payload);

                        object converted;
                        switch (obj) {
                        // Each legacy message type maps to its converter. Any other type throws,
                        // and the caller counts that record as skipped.
                        case Eldelin.Msg.Metadata.AlbumLite album:       converted = LegacyMETAMSGConversions.ConvertAlbum(album); break;
                        case Eldelin.Msg.Metadata.TrackLite track:       converted = LegacyMETAMSGConversions.ConvertTrack(track); break;
                        case Eldelin.Msg.Metadata.PerformerLite performer:   converted = LegacyMETAMSGConversions.ConvertPerformer(performer); break;
                        case Eldelin.Msg.Metadata.PerformanceLite performance:   converted = LegacyMETAMSGConversions.ConvertPerformance(performance); break;
                        case Eldelin.Msg.Metadata.WorkLite work:         converted = LegacyMETAMSGConversions.ConvertWork(work); break;

                        default:
                            throw new InvalidOperationException("Got unexpected legacy metadata obj: " +
                                obj.GetType().FullName);
                        }

                        // The converted object is stored in the same MessagePack form the Put
                        // methods write, so v2 readers need no legacy path.
                        var mpack = ByteBuffer.Get(MessagePackSerializer.Serialize(converted));
                        try {
                            BinaryHelper.WriteOptionalString(keyname, msg);
                            // Converted records carry DateTime.MinValue as their timestamp, while
                            // records written through _Put carry the caller's time or UtcNow.
                            BinaryHelper.WriteDateTime(DateTime.MinValue, msg);
                            BinaryHelper.WriteByteBuffer(mpack, msg);
                        } finally {
                            mpack.Release();
                        }
                    } finally {
                        payload.Release();
                    }
                }
                else {
                    // The older v1 layout already holds the key name and MessagePack payload. This
                    // path only inserts the timestamp field between them and does not decode the
                    // payload.
                    int pos = 0;
                    string keyname = BinaryHelper.ReadOptionalString(bb.Data, ref pos);
                    var mpack = BinaryHelper.ReadByteBuffer(bb.Data, ref pos);
                    try {
                        BinaryHelper.WriteOptionalString(keyname, msg);
                        BinaryHelper.WriteDateTime(DateTime.MinValue, msg);
                        BinaryHelper.WriteByteBuffer(mpack, msg);
                    } finally {
                        mpack.Release();
                    }
                }

                return msg;
            } catch {
                msg.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Gives back the database reference taken in the constructor.
        /// </summary>
        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// Builds a key from the tag byte followed by the Sooid bytes. Reads, writes and vacuum all
        /// build keys through this method, so the layouts stay in step.
        /// </summary>
        static byte[] MakeKey(int type, Sooid id)
        {
            using (var ms = new MemoryStream()) {
                BinaryHelper.WriteByte((byte)type, ms);
                BinaryHelper.WriteSooid(id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes one v2 record: the context's key name, the timestamp, and the MessagePack bytes.
        /// These are the three fields TryDecodeRecord reads back, in the same order.
        /// </summary>
        public void _Put(Sooid id, Context context, ByteBuffer msgpack, DateTime? timestamp)
        {
            using (var msg = new ByteBufferStream()) {
                BinaryHelper.WriteOptionalString(context.KeyName, msg);
                // A null timestamp stamps the record with the current UTC time.
                BinaryHelper.WriteDateTime(timestamp ?? DateTime.UtcNow, msg);
                BinaryHelper.WriteByteBuffer(msgpack, msg);
                _ks.Put(MakeKey(MetadataObject_V2, id), msg.Buffer);
            }
        }

        /// <summary>
        /// Each Put overload serializes the object, builds its key from the object's own id field
        /// and releases the serialized buffer after the write.
        /// </summary>
        public void Put(Context context, Work work, DateTime? timestamp = null)
        {
            var buffer = ByteBuffer.Get(MessagePackSerializer.Serialize(work));
            var id = new Sooid(work.workId);
            _Put(id, context, buffer, timestamp);
            buffer.Release();
        }

        public void Put(Context context, Album album, DateTime? timestamp = null)
        {
            var buffer = ByteBuffer.Get(MessagePackSerializer.Serialize(album));
            var id = new Sooid(album.albumId);
            _Put(id, context, buffer, timestamp);
            buffer.Release();
        }

        public void Put(Context context, Track track, DateTime? timestamp = null)
        {
            var buffer = ByteBuffer.Get(MessagePackSerializer.Serialize(track));
            var id = new Sooid(track.trackId);
            _Put(id, context, buffer, timestamp);
            buffer.Release();
        }

        public void Put(Context context, Performance performance, DateTime? timestamp = null)
        {
            var buffer = ByteBuffer.Get(MessagePackSerializer.Serialize(performance));
            var id = new Sooid(performance.performanceId);
            _Put(id, context, buffer, timestamp);
            buffer.Release();
        }

        public void Put(Context context, Performer performer, DateTime? timestamp = null)
        {
            var buffer = ByteBuffer.Get(MessagePackSerializer.Serialize(performer));
            var id = new Sooid(performer.performerId);
            _Put(id, context, buffer, timestamp);
            buffer.Release();
        }

        /// <summary>
        /// The key holds only the v2 tag and the id, not the requested type. An id read through the
        /// wrong overload is decoded as that type and, if decoding fails, reads as a miss.
        /// </summary>
        public bool TryGetValue(Sooid id, out Context context, out Album album, out DateTime timestamp) {
            return TryGetValue<Album>(id, out context, out album, out timestamp);
        }
        public bool TryGetValue(Sooid id, out Context context, out Track track, out DateTime timestamp) {
            return TryGetValue<Track>(id, out context, out track, out timestamp);
        }
        public bool TryGetValue(Sooid id, out Context context, out Work work, out DateTime timestamp) {
            return TryGetValue<Work>(id, out context, out work, out timestamp);
        }
        public bool TryGetValue(Sooid id, out Context context, out Performer performer, out DateTime timestamp) {
            return TryGetValue<Performer>(id, out context, out performer, out timestamp);
        }
        public bool TryGetValue(Sooid id, out Context context, out Performance performance, out DateTime timestamp) {
            return TryGetValue<Performance>(id, out context, out performance, out timestamp);
        }

        /// <summary>
        /// Caps the number of distinct record ids that get their own warning.
        /// </summary>
        const int MaxUnreadableWarnings = 64;
        readonly HashSet<Sooid> _unreadablewarned = new HashSet<Sooid>();

        /// <summary>
        /// Returns true the first time a given id is seen, as long as fewer than 64 distinct ids
        /// have been recorded. The set is locked because instance reads may run concurrently.
        /// Example: with 63 ids recorded, a new id brings the count to 64, logs the cap notice and
        /// still returns true. Every later new id returns false.
        /// </summary>
        bool ShouldWarnUnusable(Sooid id)
        {
            // Enough detail to find the first one, not a line per track in a
            // scan that can meet thousands of them.
            lock (_unreadablewarned) {
                if (_unreadablewarned.Count >= MaxUnreadableWarnings)
                    return false;

                if (!_unreadablewarned.Add(id))
                    return false;

                if (_unreadablewarned.Count == MaxUnreadableWarnings)
                    Log.WriteWarning($"[metadata] {MaxUnreadableWarnings} distinct unusable cache records seen; further ones will read as misses without a warning");

                return true;
            }
        }

        // Turn a decodable cache record into its schema object. A record that
        // cannot be converted becomes a miss with a warning naming the record,
        // not an exception.
        internal T TryConvert<TRec, T>(Sooid id, Context context, TRec rec, DateTime timestamp,
            Func<Context, TRec, DateTime, T> convert) where T : class
        {
            // Only exceptions thrown by convert are caught. They become a null result, with a
            // warning subject to the same per-id cap as unreadable records.
            try {
                return convert(context, rec, timestamp);
            } catch (System.Exception e) {
                if (ShouldWarnUnusable(id))
                    Log.WriteWarning($"[metadata] could not build {typeof(T).Name} from cache record {id}, reading it as a miss: {e.GetType().Name}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Parses a v2 record strictly. The three fields must end exactly at the record's length,
        /// the MessagePack decode must consume exactly the payload, and the result must be
        /// non-null. On success the caller owns msgpackbb and must release it. On failure it is
        /// released here, every out value is reset and failure holds the exception's type and
        /// message.
        /// </summary>
        internal static bool TryDecodeRecord<T>(
            ByteBuffer bb,
            out string keyname,
            out DateTime timestamp,
            out T metaobj,
            out ByteBuffer msgpackbb,
            out string failure) where T : class
        {
            // This check sits outside the try block, so an unsupported type throws instead of
            // returning false.
            if (!SupportedTypes.Contains(typeof(T)))
                throw new InvalidOperationException($"unsupported metadata object type {typeof(T).Name}");

            keyname = null;
            timestamp = default(DateTime);
            metaobj = default(T);
            msgpackbb = null;
            failure = null;

            try {
                int pos = 0;
                keyname = BinaryHelper.ReadOptionalString(bb.Data, ref pos);
                timestamp = BinaryHelper.ReadDateTime(bb.Data, ref pos);
                msgpackbb = BinaryHelper.ReadByteBuffer(bb.Data, ref pos);

                // Example: a 120-byte record whose fields end at 118 is rejected, so trailing
                // bytes cannot go unnoticed.
                if (pos != bb.Length)
                    throw new InvalidOperationException(
                        $"record is {bb.Length} bytes but its fields end at {pos}");

                int used;
                metaobj = MessagePackSerializer.Deserialize<T>(msgpackbb.Data,
                    MessagePackSerializer.DefaultOptions, out used);
                // Catches a payload that holds more bytes than the object it decodes to.
                if (used != msgpackbb.Length)
                    throw new InvalidOperationException(
                        $"record holds {msgpackbb.Length} bytes but decoding consumed {used}");

                if (metaobj == null)
                    throw new InvalidOperationException("record decoded to null");

                return true;
            } catch (System.Exception e) {
                msgpackbb?.Release();
                keyname = null;
                timestamp = default(DateTime);
                metaobj = default(T);
                msgpackbb = null;
                failure = e.GetType().Name + ": " + e.Message;
                return false;
            }
        }

        /// <summary>
        /// On a miss or an unreadable record, all outputs stay at their defaults and the method
        /// returns false. The stored record buffer is released in every case.
        /// </summary>
        bool TryGetValue<T>(Sooid id, out Context context, out T metaobj, out DateTime timestamp) where T : class {
            context = null;
            metaobj = default(T);
            timestamp = default(DateTime);

            // Every lookup uses the v2 tag. Records under older tags are only reachable through
            // migration.
            var key = MakeKey(MetadataObject_V2, id);
            ByteBuffer bb;
            if (!_ks.TryGetValue(key, out bb))
                return false;

            try {
                string keyname;
                ByteBuffer msgpackbb;
                string failure;
                if (!TryDecodeRecord<T>(bb, out keyname, out timestamp, out metaobj, out msgpackbb, out failure)) {
                    if (ShouldWarnUnusable(id))
                        Log.WriteWarning($"[metadata] unreadable {typeof(T).Name} cache record {id}, reading it as a miss: {failure}");
                    return false;
                }

                // Only the decoded object is returned, so the payload buffer is released at once.
                msgpackbb?.Release();
                // The key name may be null, because it is stored as an optional string. The
                // Context comes from the module rather than from the record.
                context = _module.GetContextByKeyName(keyname);
                return true;
            }
            finally {
                bb.Release();
            }
        }

        /// <summary>
        /// Copies from ks_from to ks_to only the records reachable from the roots. Records that are
        /// missing or unreadable are not copied. When ks_to is null, nothing is written, but the
        /// walk, the decoding and the warnings still happen.
        /// </summary>
        public static void Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to, IEnumerable<Sooid> roots)
        {
            // Walk what the roots point at; channel, broker and playlist roots
            // contribute nothing here.
            var albums = new List<Sooid>();
            // Roots are sorted by the kind of their id. Channel, broker and playlist ids are
            // accepted but add nothing to these lists.
            var tracks = new List<Sooid>();
            var works = new List<Sooid>();
            var performances = new List<Sooid>();
            var performers = new List<Sooid>();

            foreach (var id in roots) {
                if (Zalsabex.Broker.Api.Utils.IsAlbumId(id)) albums.Add(id);
                else if (Zalsabex.Broker.Api.Utils.IsTrackId(id)) tracks.Add(id);
                else if (Zalsabex.Broker.Api.Utils.IsWorkId(id)) works.Add(id);
                else if (Zalsabex.Broker.Api.Utils.IsPerformanceId(id)) performances.Add(id);
                else if (Zalsabex.Broker.Api.Utils.IsPerformerId(id)) performers.Add(id);
                else if (!Zalsabex.Broker.Api.Utils.IsChannelId(id) && !Zalsabex.Broker.Api.Utils.IsBrokerId(id) && !Zalsabex.Broker.Api.Utils.IsPlaylistId(id)) {
                    // Fail safe for an unknown id type: keep everything.
                    VacuumOperation.Log.WriteWarning($"Aborting metadata walk because of unknown sooidtype from: {id}");
                    // An id of unknown kind copies every entry unchanged, including the version
                    // record if present, and returns without migrating or walking.
                    int count = 0;
                    foreach (var kv in ks_from) {
                        ks_to?.Put(kv.Key, kv.Value);
                        kv.Value.Release();
                        count++;
                    }

                    Log.WriteInfo($"processed {count} entries for metadata (without vacuuming)");
                    return;
                }
            }

            // Bring the source keyspace up to the current version before walking it.
            MigrateIfNeeded(ks_from);

            // Walk tracks first so the album walk below has already seen every track's
            // albumId, performanceId and credit performers.
            foreach (var id in tracks)
                Walk<Track>(id, track => {
                    // Each walk appends only to lists that are walked after it, never to the list
                    // being enumerated. Appending to that list would make its List enumerator
                    // throw.
                    if (track.albumId != null) albums.Add(new Sooid(track.albumId));
                    if (track.performanceId != null) performances.Add(new Sooid(track.performanceId));
                    if (track.credits != null) {
                        foreach (var credit in track.credits)
                            if (credit != null && credit.performerId != null)
                                performers.Add(new Sooid(credit.performerId));
                    }
                });

            // The album list now holds both the album roots and the album of every track that was
            // found.
            foreach (var id in albums)
                Walk<Album>(id, album => {
                    if (album.mainPerformerIds != null) {
                        foreach (var pid in album.mainPerformerIds)
                            if (pid != null) performers.Add(new Sooid(pid));
                    }
                    if (album.credits != null) {
                        foreach (var credit in album.credits)
                            if (credit != null && credit.performerId != null)
                                performers.Add(new Sooid(credit.performerId));
                    }
                });

            // Performances lead to works, and works lead to composer performers. The performer
            // list is therefore walked last, after every step that adds to it.
            foreach (var id in performances)
                Walk<Performance>(id, performance => {
                    if (performance.workId != null) works.Add(new Sooid(performance.workId));
                });

            // Composer ids are added to the same performer list as credited and main performers.
            foreach (var id in works)
                Walk<Work>(id, work => {
                    if (work.composerIds != null) {
                        foreach (var cid in work.composerIds)
                            if (cid != null) performers.Add(new Sooid(cid));
                    }
                });

            // Performers have no sub-objects to walk; keeping the id alive is enough.
            foreach (var id in performers)
                Walk<Performer>(id, performer => { });

            // The version record is written after the walk. Every record copied by the walk is
            // already in the v2 layout, because ks_from was migrated first.
            ks_to?.Put(new byte[] { Version }, BitConverter.GetBytes(CurrentVersion));

            // Looks up one id under the v2 tag, lets walkdeps add the ids it references, and then
            // writes the record to ks_to under the same key. An id with no record is skipped
            // without a warning. A duplicate id is decoded and written again with the same fields.
            void Walk<TSchemaObj>(Sooid id, Action<TSchemaObj> walkdeps) where TSchemaObj : class {
                var key = MakeKey(MetadataObject_V2, id);
                ByteBuffer bb;
                if (ks_from.TryGetValue(key, out bb)) {
                    try {
                        string keyname;
                        DateTime timestamp;
                        TSchemaObj metaobj;
                        ByteBuffer msgpackbb;
                        string failure;
                        // A record that fails strict decoding is neither walked nor copied.
                        if (!TryDecodeRecord<TSchemaObj>(bb, out keyname, out timestamp,
                                out metaobj, out msgpackbb, out failure)) {
                            // A record that will not decode is dropped.
                            VacuumOperation.Log.WriteWarning($"[metadata] dropping unreadable {typeof(TSchemaObj).Name} record {id} during vacuum: {failure}");
                            return;
                        }

                        // A failure while collecting dependencies is logged, but the record itself
                        // is still copied, so only its references are lost.
                        try {
                            walkdeps(metaobj);
                        } catch (System.Exception e) {
                            VacuumOperation.Log.WriteWarning($"[metadata] could not walk the dependencies of {typeof(TSchemaObj).Name} record {id}: {e.Message}");
                        }

                        // The record is rebuilt from its decoded fields rather than copied byte
                        // for byte. It keeps its original key name and timestamp.
                        try {
                            using (var ms = new ByteBufferStream()) {
                                BinaryHelper.WriteOptionalString(keyname, ms);
                                BinaryHelper.WriteDateTime(timestamp, ms);
                                BinaryHelper.WriteByteBuffer(msgpackbb, ms);
                                ks_to?.Put(key, ms.Buffer);
                            }
                        } finally {
                            // Releases the payload buffer, which TryDecodeRecord passed to this
                            // method on success.
                            msgpackbb?.Release();
                        }
                    }
                    finally {
                        bb.Release();
                    }
                }
            }
        }
    }
}
