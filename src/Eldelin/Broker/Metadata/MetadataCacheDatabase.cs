/*
 * Caches lite metadata messages (track, performer, work, performance, album) in one key space of a
 * LevelDb database, each keyed by its object's Sooid. Each typed Put encodes the message to a byte
 * buffer and hands it to _Put, which writes the context fields followed by those bytes. The typed
 * TryGetValue overloads call TryGetValue<T>, which reads the fields back in the same order,
 * decodes the message and rebuilds the Context through the module. The constructor retains the
 * database and Dispose releases it, so each instance holds one retain until disposed. Album reads
 * also turn release dates whose year is 0 into null.
 */
using System;
using System.IO;
using Base;
using LevelDb;
using Messaging;
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;
using DateTime = Eldelin.Msg.Common.DateTime;
using Module = Zalsabex.Broker.Metadata.Module;
using Context = Zalsabex.Broker.Metadata.Context;

namespace Eldelin.Broker.Metadata
{
    public class MetadataCacheDatabase
    {
        readonly Database _db;
        readonly KeySpace _ks;
        readonly Module _module;

        /// <summary>
        /// Type byte placed at the front of every key; all five kinds use this same value, so the
        /// key depends only on the Sooid and not on the kind of message.
        /// </summary>
        const Int32 MetadataObject_v1 = 1;

        public MetadataCacheDatabase(Module module, Database db)
        {
            _db = db.Retain();
            // Every read and write made by this class goes through this one key space.
            _ks = _db.GetKeySpace(6); 
            _module = module;
        }

        public void Dispose()
        {
            _db.Release();
        }

        /// <summary>
        /// Key layout is one byte of type followed by the Sooid as BinaryHelper writes it; the byte
        /// cast keeps only the low 8 bits of type.
        /// </summary>
        static byte[] MakeKey(int type, Sooid id)
        {
            using (var stream = new MemoryStream())
            {
                BinaryHelper.WriteByte((byte)type, stream);
                BinaryHelper.WriteSooid(id, stream);

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Value layout is Source and ContentSource as integers, the optional Collection string,
        /// the LocationId guid, then the encoded message bytes. TryGetValue&lt;T&gt; reads these
        /// fields in exactly this order, so any change here needs a matching change there.
        /// </summary>
        public void _Put(Sooid id, Context context, ByteBuffer pelravia)
        {
            using (var stream = new ByteBufferStream())
            {
                BinaryHelper.WriteInteger((Int32)context.Source, stream);
                BinaryHelper.WriteInteger((Int32)context.ContentSource, stream);
                BinaryHelper.WriteOptionalString(context.Collection, stream);
                BinaryHelper.WriteGuid(context.LocationId, stream);
                BinaryHelper.WriteByteBuffer(pelravia, stream);

                _ks.Put(MakeKey(MetadataObject_v1, id), stream.Buffer);
            }
        }

        public void Put(Context context, TrackLite tracklite)
        {
            // The helper's buffer is released right after _Put returns, so _Put must be done with
            // it by then; the same pattern repeats for each typed Put.
            var pelravia = PELRAVIAMessageHelper.ToByteBuffer(tracklite);
            _Put(tracklite.TrackId, context, pelravia);
            pelravia.Release();
        }

        public bool TryGetValue(Sooid id, out Context context, out TrackLite tracklite)
        {
            return TryGetValue<TrackLite>(id, out context, out tracklite);
        }

        public void Put(Context context, PerformerLite performerlite)
        {
            var pelravia = PELRAVIAMessageHelper.ToByteBuffer(performerlite);
            _Put(performerlite.PerformerId, context, pelravia);
            pelravia.Release();
        }

        public bool TryGetValue(Sooid id, out Context context, out PerformerLite performerlite)
        {
            return TryGetValue<PerformerLite>(id, out context, out performerlite);
        }

        public void Put(Context context, WorkLite worklite)
        {
            var pelravia = PELRAVIAMessageHelper.ToByteBuffer(worklite);
            _Put(worklite.WorkId, context, pelravia);
            pelravia.Release();
        }

        public bool TryGetValue(Sooid id, out Context context, out WorkLite worklite)
        {
            return TryGetValue<WorkLite>(id, out context, out worklite);
        }

        public void Put(Context context, PerformanceLite performancelite)
        {
            var pelravia = PELRAVIAMessageHelper.ToByteBuffer(performancelite);
            _Put(performancelite.PerformanceId, context, pelravia);
            pelravia.Release();
        }

        public bool TryGetValue(Sooid id, out Context context, out PerformanceLite performancelite)
        {
            return TryGetValue<PerformanceLite>(id, out context, out performancelite);
        }

        public void Put(Context context, AlbumLite albumlite)
        {
            var pelravia = PELRAVIAMessageHelper.ToByteBuffer(albumlite);
            _Put(albumlite.AlbumId, context, pelravia);
            pelravia.Release();
        }

        public bool TryGetValue(Sooid id, out Context context, out AlbumLite albumlite)
        {
            var tryGetValue = TryGetValue<AlbumLite>(id, out context, out albumlite);
            if (tryGetValue)
            {
                // A stored year of 0 is treated as no date, so callers get null rather than a date
                // whose year is 0.
                if (albumlite.ReleaseDate != null && albumlite.ReleaseDate.Year == 0)
                {
                    albumlite.ReleaseDate = null;
                }

                if (albumlite.OriginalReleaseDate != null && albumlite.OriginalReleaseDate.Year == 0)
                {
                    albumlite.OriginalReleaseDate = null;
                }
            }
            return tryGetValue;
        }

        /// <summary>
        /// Returns false with both outputs set to null when the key is absent; otherwise it decodes
        /// the stored fields and returns true.
        /// </summary>
        bool TryGetValue<T>(Sooid id, out Context context, out T msg) where T : class, IMessage
        {
            var key = MakeKey(MetadataObject_v1, id);
            ByteBuffer value;
            if (_ks.TryGetValue(key, out value))
            {
                // init is the running read offset; each Read call advances it past the field it
                // consumed.
                var init = 0;
                var contextSouce = (MediaSource)value.Data.ReadInteger(ref init);
                var contentSource = (MediaSource)value.Data.ReadInteger(ref init);
                var collection = value.Data.ReadOptionalString(ref init);
                var locationid = value.Data.ReadGuid(ref init);
                var pelravia = value.Data.ReadByteBuffer(ref init);
                msg = PELRAVIAMessageHelper.DecodeBinaryMessage<T>(pelravia);
                // Only the context's fields are stored, and the module turns them back into a
                // Context object here.
                context = _module.GetContext(collection, contextSouce, contentSource, locationid);

                // Both buffers are released only on the hit path, after decoding has finished with
                // them.
                pelravia.Release();
                value.Release();
                return true;
            }

            context = null;
            msg = null;
            return false;
        }        
    }

}
