/*
 * Stores works, albums, tracks, performances and performers in one key space of a LevelDb
 * database, each under a key made of a one-byte record tag and the object's Sooid. Each value
 * holds an optional key name, a timestamp and a MessagePack payload. The Put overloads serialize
 * an object and write it through _Put, and the generic TryGetValue reads it back and resolves the
 * key name to a Context through the module. The constructor runs MigrateIfNeeded first, rewriting
 * older records to the tag-11 layout and stamping version 2. The static Vacuum copies the records
 * reachable from a set of root ids from one key space into another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Base;

using LevelDb;

using Messaging;

using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MetadataService2;

using Eldelin.Broker.Api;

using Sooid = System.Sooid;

namespace Eldelin.Broker.Metadata
{
    public class MetadataObjectDatabase
    {
        /// <summary>
        /// First-byte tags of a record key: tags 1 and 10 are older layouts that only
        /// MigrateIfNeeded reads, and tag 11 is the layout every other method reads and writes.
        /// </summary>
        const int LegacyMETAMSGObject = 1;
        const int MetadataObject_V1 = 10;
        const int MetadataObject_V2 = 11;

        /// <summary>
        /// Version is the single byte that forms the key of the schema-version entry, stored as a
        /// 4-byte int; CurrentVersion is the value that entry must hold once migration ends.
        /// </summary>
        private const int Version = 255;
        private const int CurrentVersion = 2;

        public MetadataObjectDatabase(Module module, Database db)
        {
            // The Retain here is balanced by the Release in Dispose.
            _db = db.Retain();
            _ks = _db.GetKeySpace(6);
            _module = module;

            // Migration runs before any Put or TryGetValue can reach the key space, so those
            // methods only need to handle the tag-11 layout.
            MigrateIfNeeded(_ks);
        }

        private static void MigrateIfNeeded(KeySpace ks)
        {
            byte[] current_version_key = { Version };

            // A missing version entry counts as version 0, so an unstamped key space always goes
            // through the migration pass.
            var current_version = 0;
            ByteBuffer current_version_buffer;
            if (ks.TryGetValue(current_version_key, out current_version_buffer))
            {
                // Reads the 4 bytes written by BitConverter.GetBytes in the version stamps below,
                // using the same byte order.
                current_version = BitConverter.ToInt32(current_version_buffer.Data, 0);
                current_version_buffer.Release();
            }

            if (current_version < CurrentVersion)
            {
                Log.WriteInfo("Migrating metadata cache: version ->" + CurrentVersion);
                {
                    var migrated = 0;
                    // Walks every entry, whatever its tag; the version entry and records already
                    // at tag 11 match neither branch but are still counted in migrated.
                    foreach (var kv in ks)
                    {
                        var key = kv.Key;
                        var buf = kv.Value;

                        // Legacy layout: two ints that are skipped, the optional key name, a Guid,
                        // then a buffer holding an encoded binary message that must be decoded and
                        // converted.
                        if (key[0] == LegacyMETAMSGObject)
                        {
                            var offset = 0;
                            BinaryHelper.ReadInteger(buf.Data, ref offset); // msgpack.size
                            BinaryHelper.ReadInteger(buf.Data, ref offset); // version
                            var keyname = BinaryHelper.ReadOptionalString(buf.Data, ref offset);
                            var msgsooid = BinaryHelper.ReadGuid(buf.Data, ref offset);
                            var binarymetaobjbuffer = BinaryHelper.ReadByteBuffer(buf.Data, ref offset);

                            var binarymetaobj = PELRAVIAMessageHelper.DecodeBinaryMessage(binarymetaobjbuffer);

                            object metaobj;
                            {
                                // The decoded message's runtime type picks the converter, which
                                // turns it into the matching MessagePack schema object.
                                if (binarymetaobj is global::Eldelin.Msg.Metadata.AlbumLite binaryalbum)
                                {
                                    metaobj = LegacyMETAMSGConversions.ConvertAlbum(binaryalbum);
                                }
                                else if (binarymetaobj is global::Eldelin.Msg.Metadata.TrackLite binarytrack)
                                {
                                    metaobj = LegacyMETAMSGConversions.ConvertTrack(binarytrack);
                                }
                                else if (binarymetaobj is global::Eldelin.Msg.Metadata.PerformerLite binaryperformer)
                                {
                                    metaobj = LegacyMETAMSGConversions.ConvertPerformer(binaryperformer);
                                }
                                else if (binarymetaobj is global::Eldelin.Msg.Metadata.PerformanceLite binaryperformance)
                                {
                                    metaobj = LegacyMETAMSGConversions.ConvertPerformance(binaryperformance);
                                }
                                else if (binarymetaobj is global::Eldelin.Msg.Metadata.WorkLite binarywork)
                                {
                                    metaobj = LegacyMETAMSGConversions.ConvertWork(binarywork);
                                }
                                else
                                {
                                    // Throwing here stops the pass before the version is stamped,
                                    // so the next construction finds version 0 and tries the whole
                                    // migration again.
                                    throw new InvalidOperationException("Got unexpected legacy metadata obj: " + binarymetaobj.GetType().FullName);
                                }
                            }

                            // The converted object is serialized again so its payload matches what
                            // the Put overloads write.
                            var conv = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(metaobj));

                            using (var ms = new ByteBufferStream())
                            {
                                BinaryHelper.WriteOptionalString(keyname, ms);
                                // Legacy records carry no timestamp, so DateTime.MinValue fills
                                // the slot that the tag-11 layout requires.
                                BinaryHelper.WriteDateTime(DateTime.MinValue, ms);
                                BinaryHelper.WriteByteBuffer(conv, ms);

                                // Only the tag byte changes, so the Sooid bytes stay intact and
                                // the new record sits at the key that TryGetValue builds with
                                // MakeKey.
                                key[0] = MetadataObject_V2; // change the key version
                                ks.Put(key, (ByteBuffer)ms.Buffer);
                            }

                            // The converted payload, the decoded inner buffer and the entry's
                            // value buffer are all released once the new record is written.
                            conv.Release();
                            binarymetaobjbuffer.Release();
                            buf.Release();
                        }
                        else if (key[0] == MetadataObject_V1)
                        {
                            // Tag-10 records already hold the key name and the MessagePack
                            // payload; only the timestamp slot between them is missing.
                            var offset = 0;
                            var keyname = BinaryHelper.ReadOptionalString(buf.Data, ref offset);
                            var msgpackbuffer = BinaryHelper.ReadByteBuffer(buf.Data, ref offset);

                            using (var ms = new ByteBufferStream())
                            {
                                BinaryHelper.WriteOptionalString(keyname, ms);
                                BinaryHelper.WriteDateTime(DateTime.MinValue, ms);
                                BinaryHelper.WriteByteBuffer(msgpackbuffer, ms);

                                key[0] = MetadataObject_V2; // change the key version
                                ks.Put(key, (ByteBuffer)ms.Buffer);
                            }

                            msgpackbuffer.Release();
                            buf.Release();
                        }

                        migrated++;
                    }
                    Log.WriteInfo($"    Migrated {migrated} metadata cache entries ->v2");
                }
                // Stamping the version after the pass means a pass that throws midway is repeated
                // in full on the next start.
                current_version = 2;
                ks.Put(current_version_key, BitConverter.GetBytes(current_version));
            }

            // Reached with a stored version above CurrentVersion, this throws rather than reading
            // records in an unknown layout.
            if (current_version != CurrentVersion)
                throw new InvalidOperationException("metadata database is not at current version after migration");
        }

        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// Builds the key as one tag byte followed by the Sooid bytes; for type 11 the key starts
        /// with byte 0x0B, and the rest is the id.
        /// </summary>
        private static byte[] MakeKey(int type, Sooid id)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)type, ms);
                BinaryHelper.WriteSooid(id, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Writes a record in the tag-11 layout: key name, timestamp, then payload. A null
        /// timestamp becomes the current UTC time, and a second write for the same id replaces the
        /// earlier record.
        /// </summary>
        public void _Put(Sooid id, Context context, ByteBuffer msgpack, DateTime? timestamp)
        {
            using (var ms = new ByteBufferStream())
            {
                BinaryHelper.WriteOptionalString(context.KeyName, ms);
                BinaryHelper.WriteDateTime(timestamp ?? DateTime.UtcNow, ms);
                BinaryHelper.WriteByteBuffer(msgpack, ms);
                _ks.Put(MakeKey(MetadataObject_V2, id), ms.Buffer);
            }
        }

        /// <summary>
        /// Each overload serializes the object, keys it by the object's own id field, and releases
        /// its pooled payload buffer once _Put has copied it into the stream.
        /// </summary>
        public void Put(Context context, Work work, DateTime? timestamp = null)
        {
            var msgpack = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(work));
            var id = new Sooid(work.workId);
            _Put(id, context, msgpack, timestamp);
            msgpack.Release();
        }

        public void Put(Context context, Album album, DateTime? timestamp = null)
        {
            var msgpack = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(album));
            var id = new Sooid(album.albumId);
            _Put(id, context, msgpack, timestamp);
            msgpack.Release();
        }

        public void Put(Context context, Track track, DateTime? timestamp = null)
        {
            var msgpack = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(track));
            var id = new Sooid(track.trackId);
            _Put(id, context, msgpack, timestamp);
            msgpack.Release();
        }

        public void Put(Context context, Performance performance, DateTime? timestamp = null)
        {
            var msgpack = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(performance));
            var id = new Sooid(performance.performanceId);
            _Put(id, context, msgpack, timestamp);
            msgpack.Release();
        }

        public void Put(Context context, Performer performer, DateTime? timestamp = null)
        {
            var msgpack = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(performer));
            var id = new Sooid(performer.performerId);
            _Put(id, context, msgpack, timestamp);
            msgpack.Release();
        }

        /// <summary>
        /// The out parameter's type chooses the overload, and each overload forwards to the generic
        /// reader with that type.
        /// </summary>
        public bool TryGetValue(Sooid id, out Context context, out Album album, out DateTime timestamp)
        {
            return TryGetValue<Album>(id, out context, out album, out timestamp);
        }

        public bool TryGetValue(Sooid id, out Context context, out Track track, out DateTime timestamp)
        {
            return TryGetValue<Track>(id, out context, out track, out timestamp);
        }

        public bool TryGetValue(Sooid id, out Context context, out Work work, out DateTime timestamp)
        {
            return TryGetValue<Work>(id, out context, out work, out timestamp);
        }

        public bool TryGetValue(Sooid id, out Context context, out Performer performer, out DateTime timestamp)
        {
            return TryGetValue<Performer>(id, out context, out performer, out timestamp);
        }

        public bool TryGetValue(Sooid id, out Context context, out Performance performance, out DateTime timestamp)
        {
            return TryGetValue<Performance>(id, out context, out performance, out timestamp);
        }

        /// <summary>
        /// Reads the value in the order _Put wrote it. The type is not stored in the record, so
        /// reading an id with the wrong T simply attempts to deserialize the payload as that type.
        /// </summary>
        private bool TryGetValue<T>(Sooid id, out Context context, out T metaobj, out DateTime timestamp) where T : class
        {
            ByteBuffer buf;
            if (_ks.TryGetValue(MakeKey(MetadataObject_V2, id), out buf))
            {
                var offset = 0;
                var keyname = BinaryHelper.ReadOptionalString(buf.Data, ref offset);
                timestamp = BinaryHelper.ReadDateTime(buf.Data, ref offset);
                var binarydata = BinaryHelper.ReadByteBuffer(buf.Data, ref offset);

                // Every supported branch deserializes the same way; the chain only limits T to the
                // five schema types, and any other T throws.
                if (typeof(T) == typeof(Album))
                {
                    metaobj = MessagePackSerializerSafe.Deserialize<T>(binarydata.Data);
                }
                else if (typeof(T) == typeof(Track))
                {
                    metaobj = MessagePackSerializerSafe.Deserialize<T>(binarydata.Data);
                }
                else if (typeof(T) == typeof(Performer))
                {
                    metaobj = MessagePackSerializerSafe.Deserialize<T>(binarydata.Data);
                }
                else if (typeof(T) == typeof(Performance))
                {
                    metaobj = MessagePackSerializerSafe.Deserialize<T>(binarydata.Data);
                }
                else if (typeof(T) == typeof(Work))
                {
                    metaobj = MessagePackSerializerSafe.Deserialize<T>(binarydata.Data);
                }
                else
                {
                    throw new InvalidOperationException();
                }

                // The stored key name is turned back into a live Context through the module rather
                // than being stored as a serialized context.
                context = _module.GetContextByKeyName(keyname);

                binarydata.Release();
                buf.Release();

                return true;
            }
            // On a miss, every out value is set to its default and false is returned.
            timestamp = default(DateTime);
            context = default(Context);
            metaobj = default(T);
            return false;
        }

        /// <summary>
        /// Sorts the roots by id type, then copies to ks_to every tag-11 record reachable from
        /// them. A null ks_to still walks and deserializes the records but writes nothing.
        /// </summary>
        public static void Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to, IEnumerable<Sooid> roots)
        {
            var albums = new List<Sooid>();
            var tracks = new List<Sooid>();
            var works = new List<Sooid>();
            var performances = new List<Sooid>();
            var performers = new List<Sooid>();

            foreach (var id in roots)
            {
                if (Utils.IsAlbumId(id))
                {
                    albums.Add(id);
                }
                else if (Utils.IsTrackId(id))
                {
                    tracks.Add(id);
                }
                else if (Utils.IsWorkId(id))
                {
                    works.Add(id);
                }
                else if (Utils.IsPerformanceId(id))
                {
                    performances.Add(id);
                }
                else if (Utils.IsPerformerId(id))
                {
                    performers.Add(id);
                }
                else if (!Utils.IsChannelId(id) && !Utils.IsBrokerId(id) && !Utils.IsPlaylistId(id))
                {
                    VacuumOperation.Log.WriteWarning($"Aborting metadata walk because of unknown sooidtype from: {id}");
                    var processed1 = 0;
                    foreach (var kv in ks_from)
                    {
                        // Copies keys and values verbatim without migration, so any older-tag
                        // records and the source's version entry go across unchanged.
                        ks_to?.Put(kv.Key, kv.Value);
                        kv.Value.Release();
                        processed1++;
                    }
                    Log.WriteInfo($"processed {processed1} entries for metadata (without vacuuming)");
                    return;
                }
            }

            // Migrating the source first means records in either older layout become readable by
            // the tag-11 lookups in the walks below.
            MigrateIfNeeded(ks_from);

            // The loop order matters: tracks feed albums, performances and performers; albums feed
            // performers; performances feed works; and works feed performers. Each list is
            // complete before its own loop runs and is never appended to while it is being
            // enumerated.
            foreach (var track_id in tracks)
            {
                WalkDependanciesInKeySpace<Track>(track_id,
                    (track) =>
                    {
                        albums.Add(new Sooid(track.albumId));

                        // A track may have no performance and no credits, so only its album id is
                        // added unconditionally.
                        if (track.performanceId != null)
                        {
                            performances.Add(new Sooid(track.performanceId));
                        }

                        if (track.credits != null)
                        {
                            foreach (var credit in track.credits)
                            {
                                performers.Add(new Sooid(credit.performerId));
                            }
                        }
                    });
            }
            // An id can appear more than once in these lists; each repeat rewrites the same target
            // entry with identical data.
            foreach (var album_id in albums)
            {
                WalkDependanciesInKeySpace<Album>(album_id,
                    (album) =>
                    {
                        foreach (var performer_id in album.mainPerformerIds)
                        {
                            performers.Add(new Sooid(performer_id));
                        }

                        if (album.credits != null)
                        {
                            foreach (var credit in album.credits)
                            {
                                performers.Add(new Sooid(credit.performerId));
                            }
                        }
                    });
            }

            foreach (var performance_id in performances)
            {
                WalkDependanciesInKeySpace<Performance>(performance_id,
                    (performance) =>
                    {
                        works.Add(new Sooid(performance.workId));
                    });
            }

            foreach (var work_id in works)
            {
                WalkDependanciesInKeySpace<Work>(work_id,
                    (work) =>
                    {
                        foreach (var composer_id in work.composerIds)
                        {
                            performers.Add(new Sooid(composer_id));
                        }
                    });
            }

            // Performers reference nothing further, so this loop only copies their records.
            foreach (var performer_id in performers)
            {
                WalkDependanciesInKeySpace(performer_id, (Performer performer) =>
                {
                    // no dependants to walk on the performer
                });
            }

            // Stamps the target as current, because only tag-11 records were written into it.
            ks_to?.Put(new byte[] { Version }, BitConverter.GetBytes(CurrentVersion));

            // Looks up the tag-11 record and, when it is present, deserializes the payload only to
            // collect dependency ids. It then writes the key name, timestamp and payload unchanged
            // under the same key; ids missing from ks_from are skipped without error.
            void WalkDependanciesInKeySpace<TSchemaObj>(Sooid id, Action<TSchemaObj> walkdeps)
            {
                var key = MakeKey(MetadataObject_V2, id);
                ByteBuffer buffer;
                if (ks_from.TryGetValue(key, out buffer))
                {
                    var offset = 0;
                    var keyname = BinaryHelper.ReadOptionalString(buffer.Data, ref offset);
                    var timestamp = BinaryHelper.ReadDateTime(buffer.Data, ref offset);
                    var binarydata = BinaryHelper.ReadByteBuffer(buffer.Data, ref offset);

                    var payload = MessagePackSerializerSafe.Deserialize<TSchemaObj>(binarydata.Data);

                    walkdeps(payload);

                    using (var ms = new ByteBufferStream())
                    {
                        BinaryHelper.WriteOptionalString(keyname, ms);
                        BinaryHelper.WriteDateTime(timestamp, ms);
                        BinaryHelper.WriteByteBuffer(binarydata, ms);

                        ks_to?.Put(key, ms.Buffer);
                    }

                    buffer.Release();
                }
            }
        }

        /// <summary>
        /// _ks is key space 6 of _db; _module supplies the key-name to Context lookup used by
        /// TryGetValue.
        /// </summary>
        private KeySpace _ks;
        private Database _db;
        private Module _module;
    }
}
