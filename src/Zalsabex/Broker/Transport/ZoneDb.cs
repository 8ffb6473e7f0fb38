/*
 * ZoneDb keeps playback state in a LevelDb database, using the first byte of each key to mark the
 * record type. Named settings (cursor, seek position, loop, shuffle and radio flags) are stored as
 * UTF-8 strings under a KEYVALUE_RECORD prefix. Swim, channel and history each live under a
 * one-byte key, and queue items live under a type byte followed by the item id. Reads of channel
 * and queue items also accept older record formats: they convert them to the current classes and
 * delete the old keys. Every write goes through Save, which turns a storage-unavailable error into
 * a false result. TransportItemRecord and TransportTrackRecord read and write their binary form in
 * a fixed field order, so the reader and writer must change together.
 */
using System;
using System.IO;
using LevelDb;
using Base;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalsabex.Broker.Api;
using Eldelin.Broker;
using Tuple = System.Tuple;
using Utils = Base.Utils;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport
{
    using Database = LevelDb.Database;

    public class ZoneDb : IDisposable
    {
        readonly string _dbpath;
        private Database _db;

        /// <summary>
        /// Opens the database at once, so the instance is usable as soon as it is constructed.
        /// Database errors raised from then on are re-raised through Error.
        /// </summary>
        public ZoneDb(string dbpath)
        {
            _dbpath = dbpath;
            _db = new Database(_dbpath);
            // Handlers attached to Error after construction only receive errors raised after they
            // subscribe. The sender they receive is this ZoneDb, not the database.
            _db.Error += (_, e) => OnError(e);
        }

        public void PreBackup()
        {
            // Pair each call with PostBackup, which ends the temporary close begun here.
            _db.BeginTemporaryClose();
        }

        public void PostBackup()
        {
            _db.EndTemporaryClose();
        }

        private void OnError(System.Exception e)
        {
            Error?.Invoke(this, e);
        }

        public event Action<ZoneDb, System.Exception> Error;

        /// <summary>
        /// Returns true when write completes, and false only for a LevelDb exception that reports
        /// unavailable storage; any other exception reaches the caller. Most callers discard the
        /// result, so those writes are dropped without notice; PutChannel and DeleteChannel pass it
        /// on.
        /// </summary>
        static bool Save(Action write)
        {
            try
            {
                write();
                return true;
            }
            catch (LevelDb.Exception e) when (e.IsStorageUnavailable)
            {
                return false;
            }
        }

        /// <summary>
        /// Each constant is a key prefix byte that stored keys already contain, so values must stay
        /// distinct and unchanged. The *_OLD values are only read for migration. Queue-item scans
        /// rely on all keys of one type sorting together under their prefix.
        /// </summary>
        const int HISTORYITEM_RECORD_OLD = 27;
        const int NOWPLAYING_RECORD_OLD = 28;
        const int QUEUEITEM_RECORD_OLD = 32;
        const int QUEUEITEM_RECORD_OLDV2 = 34;
        const int CHANNEL_RECORD_OLD = 29;
        const int KEYVALUE_RECORD = 30;
        const int CHANNEL_RECORD = 36;
        const int SWIM_RECORD = 31;
        const int QUEUEITEM_RECORD = 35;
        const int HISTORY_RECORD = 33;

        #region Cursor

        public void DeleteCursor()
        {
            Delete("cursor");
        }

        public void SetCursor(long itemid, int trackidx)
        {
            // Packs both values into one string, e.g. item 42 at track 3 is stored as "42:3".
            Put("cursor", itemid + ":" + trackidx);
        }

        /// <summary>
        /// Expects the "itemid:trackidx" form written by SetCursor. Unlike the properties below,
        /// parse errors here are not caught and reach the caller. When no cursor is stored, both
        /// outputs are 0 and the result is false.
        /// </summary>
        public bool TryGetCursor(out long itemid, out int trackidx)
        {
            string value;
            if (TryGetValue("cursor", out value))
            {
                var parts = value.Split(':');
                itemid = Utils.ParseLong(parts[0]);
                trackidx = Utils.ParseInt(parts[1]);
                return true;
            }
            itemid = 0;
            trackidx = 0;
            return false;
        }

        /// <summary>
        /// Returns -1 when the key is absent, when the value does not parse, or when reading
        /// throws. The setter stores the decimal string.
        /// </summary>
        public int SavedSeekPosition
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("savedseek", out value))
                        return -1;
                    return Utils.ParseInt(value);
                }
                catch
                {
                    return -1;
                }
            }
            set
            {
                Put("savedseek", value.ToString());
            }
        }

        /// <summary>
        /// Same storage pattern as SavedSeekPosition: -1 means unset or unreadable.
        /// </summary>
        public int CurrentQueueItemIndex
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("currentqueueitemindex", out value))
                        return -1;
                    return Utils.ParseInt(value);
                }
                catch
                {
                    return -1;
                }
            }
            set
            {
                Put("currentqueueitemindex", value.ToString());
            }
        }

        /// <summary>
        /// Same -1 convention for a missing or unreadable value.
        /// </summary>
        public int NowPlayingTrackIndex
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("nowplayingtrackindex", out value))
                        return -1;
                    return Utils.ParseInt(value);
                }
                catch
                {
                    return -1;
                }
            }
            set
            {
                Put("nowplayingtrackindex", value.ToString());
            }
        }

        /// <summary>
        /// Parses the stored enum name without regard to case; an absent key or an unknown name
        /// gives Disabled.
        /// </summary>
        public LoopMode Loop
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("loop", out value))
                        return LoopMode.Disabled;
                    return (LoopMode)Enum.Parse(typeof(LoopMode), value, true);
                }
                catch
                {
                    return LoopMode.Disabled;
                }
            }
            set
            {
                Put("loop", value.ToString());
            }
        }

        /// <summary>
        /// Only the exact string "true" reads as true; any other stored text reads as false.
        /// </summary>
        public bool RadioLibraryOnly
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("radiolibraryonly", out value))
                        return false;
                    return value == "true";
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                Put("radiolibraryonly", value ? "true" : "false");
            }
        }

        public bool RadioExplicitFilter
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("radioexplicitfilter", out value))
                        return false;
                    return value == "true";
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                Put("radioexplicitfilter", value ? "true" : "false");
            }
        }

        /// <summary>
        /// An absent key defaults to true, but an exception during the read gives false.
        /// </summary>
        public bool AutoSwim
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("autoswim", out value))
                        return true;
                    return value == "true";
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                Put("autoswim", value ? "true" : "false");
            }
        }

        public bool Shuffle
        {
            get
            {
                try
                {
                    string value;
                    if (!TryGetValue("shuffle", out value))
                        return false;
                    return value == "true";
                }
                catch
                {
                    return false;
                }
            }
            set
            {
                Put("shuffle", value ? "true" : "false");
            }
        }

        /// <summary>
        /// Builds the key from the KEYVALUE_RECORD byte followed by the name as written by
        /// WriteString, so all named settings share one prefix and cannot collide with the one-byte
        /// record keys.
        /// </summary>
        byte[] _MakeKeyValueKey(string s)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte(KEYVALUE_RECORD, ms);
                BinaryHelper.WriteString(s, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes the stored bytes as UTF-8, then releases the buffer once the string is built.
        /// Returns a null value and false when the key is absent.
        /// </summary>
        bool TryGetValue(string key, out string value)
        {
            ByteBuffer data;
            if (_db.TryGetValue(_MakeKeyValueKey(key), out data))
            {
                value = Encoding.UTF8.GetString(data);
                data.Release();
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Put and Delete ignore Save's result, so a setter gives no sign that a write was skipped
        /// for unavailable storage.
        /// </summary>
        void Put(string key, string value)
        {
            Save(() => _db.Put(_MakeKeyValueKey(key), Encoding.UTF8.GetBytes(value)));
        }

        void Delete(string key)
        {
            Save(() => _db.Delete(_MakeKeyValueKey(key)));
        }

        #endregion

        #region Swim

        public void PutSwim(SwimRecord media)
        {
            // The serialized buffer is released only after Save returns, so the Put lambda has
            // finished with it by then.
            var bytebuf = media.ToByteBuffer();
            Save(() => _db.Put(new byte[] { SWIM_RECORD }, bytebuf));
            bytebuf.Release();
        }

        public void DeleteSwim()
        {
            Save(() => _db.Delete(new byte[] { SWIM_RECORD }));
        }

        public bool TryGetSwim(out SwimRecord rec)
        {
            ByteBuffer r;
            if (_db.TryGetValue(new byte[] { SWIM_RECORD }, out r))
            {
                int pos = 0;
                // Decodes from offset 0, which assumes the value holds exactly one SwimRecord.
                rec = new SwimRecord(r.Data, ref pos);
                r.Release();
                return true;
            }
            rec = null;
            return false;
        }

        #endregion

        #region Channel

        public bool PutChannel(ChannelRecord media)
        {
            var bytebuf = media.ToByteBuffer();
            // Returns Save's result, so callers can tell a write skipped for unavailable storage.
            var success = Save(() => _db.Put(new byte[] { CHANNEL_RECORD }, bytebuf));
            bytebuf.Release();
            return success;
        }

        public bool DeleteChannel()
        {
            return Save(() => _db.Delete(new byte[] { CHANNEL_RECORD }));
        }

        /// <summary>
        /// Tries the current key first. If it is absent, the record is read from the old key,
        /// converted, the old key is deleted and the record is rewritten under CHANNEL_RECORD.
        /// Later reads then take the first branch.
        /// </summary>
        public bool TryGetChannel(out ChannelRecord rec)
        {
            ByteBuffer r;
            if (_db.TryGetValue(new byte[] { CHANNEL_RECORD }, out r))
            {
                int pos = 0;
                // The current format's constructor also takes the buffer length; the old-format
                // reader below does not.
                rec = new ChannelRecord(r.Data, r.Length, ref pos);
                r.Release();
                return true;
            }
            if (_db.TryGetValue(new byte[] { CHANNEL_RECORD_OLD }, out r))
            {
                int pos = 0;
                rec = new ChannelRecord(new ChannelRecordOld(r.Data, ref pos));
                r.Release();

                Save(() => _db.Delete(new byte[] { CHANNEL_RECORD_OLD }));
                PutChannel(rec);

                return true;
            }
            rec = null;
            return false;
        }
        #endregion

        #region History

        /// <summary>
        /// Layout is an integer count followed by, for each entry, a long item id and an integer
        /// track index. itemids is enumerated twice (Count, then foreach), so a lazily computed
        /// sequence is evaluated twice.
        /// </summary>
        public void PutHistory(IEnumerable<Tuple<long, int>> itemids)
        {
            var count = itemids.Count();
            using (var bbs = new ByteBufferStream())
            {
                BinaryHelper.WriteInteger(count, bbs);
                foreach (var t in itemids)
                {
                    BinaryHelper.WriteLong(t.Item1, bbs);
                    BinaryHelper.WriteInteger(t.Item2, bbs);
                }
                // The stream's buffer is handed to Put inside the using block, before the stream
                // is disposed.
                Save(() => _db.Put(new byte[] { HISTORY_RECORD }, bbs.Buffer));
            }
        }

        public void DeleteHistory()
        {
            Save(() => _db.Delete(new byte[] { HISTORY_RECORD }));
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is read until the caller enumerates it. With no
        /// stored record it yields an empty sequence. The buffer is released only after the last
        /// entry has been yielded.
        /// </summary>
        public IEnumerable<Tuple<long, int>> GetHistory()
        {
            ByteBuffer r;
            if (_db.TryGetValue(new byte[] { HISTORY_RECORD }, out r))
            {
                int pos = 0;
                var count = BinaryHelper.ReadInteger(r.Data, ref pos);
                for (var i = 0; i < count; ++i)
                {
                    var itemid = BinaryHelper.ReadLong(r.Data, ref pos);
                    var trackix = BinaryHelper.ReadInteger(r.Data, ref pos);

                    yield return Tuple.Create(itemid, trackix);
                }
                r.Release();
            }
        }

        #endregion

        #region QueueItem

        /// <summary>
        /// Builds the key from a type prefix byte followed by the item id. Scans call it with id 0
        /// to get a start key inside that prefix's range.
        /// </summary>
        byte[] _MakeQueueItemKey(long itemid)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte(QUEUEITEM_RECORD, ms);
                BinaryHelper.WriteLong(itemid, ms);
                return ms.ToArray();
            }
        }

        byte[] _MakeOldQueueItemKey(long itemid)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte(QUEUEITEM_RECORD_OLD, ms);
                BinaryHelper.WriteLong(itemid, ms);
                return ms.ToArray();
            }
        }

        byte[] _MakeOldV2QueueItemKey(long itemid)
        {
            using (var ms = new MemoryStream())
            {
                BinaryHelper.WriteByte(QUEUEITEM_RECORD_OLDV2, ms);
                BinaryHelper.WriteLong(itemid, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Starts at offset 1 to skip the prefix byte, then reads the id. This works for all three
        /// queue-item key formats.
        /// </summary>
        void _UnpackQueueItemKey(byte[] key, out long itemid)
        {
            int pos = 1;
            itemid = BinaryHelper.ReadLong(key, ref pos);
        }

        /// <summary>
        /// Makes three ordered passes: current records, then v2, then the oldest format. The seen
        /// set lets a current record win over an older one with the same id. Old keys are deleted
        /// only after their pass finishes, and only if the caller enumerates that far; converted
        /// items exist only in what this method yields.
        /// </summary>
        public IEnumerable<Tuple<long, TransportItemRecord>> LoadQueueItems()
        {
            var seen = new HashSet<long>();
            var olditems = new List<long>();
            // LoadFrom starts at the first key at or after the start key. The loop breaks on the
            // first key with another prefix, which marks the end of this record type.
            foreach (var rec in _db.LoadFrom(_MakeQueueItemKey(0), 0))
            {
                if (rec.Key[0] != QUEUEITEM_RECORD)
                    break;

                long itemid;
                _UnpackQueueItemKey(rec.Key, out itemid);
                seen.Add(itemid);

                int pos = 0;
                TransportItemRecord item = new TransportItemRecord(rec.Value.Data, ref pos);
                yield return Tuple.Create(itemid, item);
                // Because of the yield above, the release runs only when the caller asks for the
                // next item.
                rec.Value.Release();
            }
            {
                var v2items = new List<long>();
                foreach (var rec in _db.LoadFrom(_MakeOldV2QueueItemKey(0), 0))
                {
                    if (rec.Key[0] != QUEUEITEM_RECORD_OLDV2)
                        break;

                    long itemid;
                    _UnpackQueueItemKey(rec.Key, out itemid);
                    v2items.Add(itemid);
                    // seen.Add returns false for an id already loaded in current format. Such a v2
                    // entry is skipped, but it is still listed for deletion.
                    if (seen.Add(itemid))
                    {
                        int pos = 0;
                        TransportItemRecord item = new TransportItemRecord(new TransportItemRecordOldV2(rec.Value.Data, ref pos));
                        yield return Tuple.Create(itemid, item);
                    }
                    rec.Value.Release();
                }
                if (v2items.Count > 0)
                {
                    Log.WriteWarning($"found {v2items.Count} v2 queue item records, migrating to current format");
                    DeleteQueueItemsOldV2(v2items);
                }
            }
            foreach (var rec in _db.LoadFrom(_MakeOldQueueItemKey(0), 0))
            {
                if (rec.Key[0] != QUEUEITEM_RECORD_OLD)
                    break;

                long itemid;
                _UnpackQueueItemKey(rec.Key, out itemid);
                olditems.Add(itemid);
                // Uses Contains because seen is not needed after this pass; an id already yielded
                // as current or v2 is skipped, yet its old key is still deleted.
                if (!seen.Contains(itemid))
                {
                    int pos = 0;
                    yield return Tuple.Create(itemid, new TransportItemRecord(new TransportItemRecordOld(rec.Value.Data, ref pos)));
                }
                rec.Value.Release();
            }
            if (olditems.Count > 0)
            {
                Log.WriteWarning($"found {olditems.Count} old queue item record entries, deleting them from the db");
                DeleteQueueItemsOld(olditems);
            }
        }

        public void PutQueueItems(IEnumerable<Tuple<long, TransportItemRecord>> items)
        {
            // All entries go into one WriteBatch, so they are applied in a single Write. If
            // storage is unavailable, the whole batch is skipped.
            using (var wb = new WriteBatch())
            {
                foreach (var t in items)
                {
                    var bytebuf = t.Item2.ToByteBuffer();
                    wb.Put(_MakeQueueItemKey(t.Item1), bytebuf);
                    bytebuf.Release();
                }
                Save(() => _db.Write(wb));
            }
        }

        /// <summary>
        /// Deletes v2-format keys in one batch; LoadQueueItems calls it after its v2 pass.
        /// </summary>
        public void DeleteQueueItemsOldV2(IEnumerable<long> itemids)
        {
            using (var wb = new WriteBatch())
            {
                foreach (var id in itemids)
                {
                    wb.Delete(_MakeOldV2QueueItemKey(id));
                }
                Save(() => _db.Write(wb));
            }
        }

        /// <summary>
        /// Deletes oldest-format keys in one batch, after the last LoadQueueItems pass.
        /// </summary>
        public void DeleteQueueItemsOld(IEnumerable<long> itemids)
        {
            using (var wb = new WriteBatch())
            {
                foreach (var id in itemids)
                {
                    wb.Delete(_MakeOldQueueItemKey(id));
                }
                Save(() => _db.Write(wb));
            }
        }

        /// <summary>
        /// Deletes current-format queue items in one batch; ids that have no record are simply part
        /// of the batch.
        /// </summary>
        public void DeleteQueueItems(IEnumerable<long> itemids)
        {
            using (var wb = new WriteBatch())
            {
                foreach (var id in itemids)
                {
                    wb.Delete(_MakeQueueItemKey(id));
                }
                Save(() => _db.Write(wb));
            }
        }

        #endregion

        public void Dispose()
        {
            _db.Dispose();
        }
    }

    /// <summary>
    /// One queue entry: its tracks plus position, shuffle position, current track and flags. The
    /// binary form is read by the byte[] constructor and written by WriteTo in the same field
    /// order.
    /// </summary>
    public class TransportItemRecord
    {
        public TransportTrackRecord[] Tracks { get; set; }
        public DateTime DateAdded { get; set; }
        public int Index { get; set; }
        public int ShuffleIndex { get; set; }
        public bool IsFromSwim { get; set; }
        public bool IsFromMix { get; set; }
        public int TrackIndex { get; set; }
        public bool IsThumbsUp { get; set; }
        public TransportAutoSwimMode? AutoSwimMode { get; set; }
        public Dictionary<string, string> AnalyticsProps { get; set; }

        /// <summary>
        /// Index and ShuffleIndex default to -1. AnalyticsProps is never null after construction,
        /// because a null argument becomes an empty dictionary.
        /// </summary>
        public TransportItemRecord(TransportTrackRecord[] tracks, DateTime dateadded, bool isfromswim=false, bool isfrommix=false, int index=-1, int shuffleindex=-1, int trackindex=0, bool isthumbsup=false, TransportAutoSwimMode? autoswimmode=null, Dictionary<string,string> analyticsprops=null)
        {
            Tracks = tracks;
            DateAdded = dateadded;
            Index = index;
            ShuffleIndex = shuffleindex;
            IsFromMix = isfrommix;
            IsFromSwim = isfromswim;
            TrackIndex = trackindex;
            IsThumbsUp = isthumbsup;
            AutoSwimMode = autoswimmode;
            AnalyticsProps = analyticsprops ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Copies a v2 entry field by field and converts each track through the
        /// TransportTrackRecord(OldV2) constructor.
        /// </summary>
        public TransportItemRecord(TransportItemRecordOldV2 old)
        {
            Tracks = old.Tracks.Select(t => new TransportTrackRecord(t)).ToArray();
            DateAdded = old.DateAdded;
            Index = old.Index;
            ShuffleIndex = old.ShuffleIndex;
            IsFromMix = old.IsFromMix;
            IsFromSwim = old.IsFromSwim;
            TrackIndex = old.TrackIndex;
            IsThumbsUp = old.IsThumbsUp;
            AutoSwimMode = old.AutoSwimMode;
            AnalyticsProps = old.AnalyticsProps ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// The oldest format has no analytics, so AnalyticsProps starts empty.
        /// </summary>
        public TransportItemRecord(TransportItemRecordOld old)
        {
            Tracks = old.Tracks.Select(t => new TransportTrackRecord(t)).ToArray();
            DateAdded = old.DateAdded;
            Index = old.Index;
            ShuffleIndex = old.ShuffleIndex;
            IsFromMix = old.IsFromMix;
            IsFromSwim = old.IsFromSwim;
            TrackIndex = old.TrackIndex;
            IsThumbsUp = old.IsThumbsUp;
            AutoSwimMode = old.AutoSwimMode;
            AnalyticsProps = new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads fields in order: date added, Index, ShuffleIndex, TrackIndex, a flags byte, track
        /// count, tracks, an optional auto-swim byte, then the analytics pair count and its pairs.
        /// The auto-swim byte is present only when flag bit 2 is set.
        /// </summary>
        public TransportItemRecord(byte[] r, ref int pos)
        {
            DateAdded = BinaryHelper.ReadDateTime(r, ref pos);
            Index = BinaryHelper.ReadInteger(r, ref pos);
            ShuffleIndex = BinaryHelper.ReadInteger(r, ref pos);
            TrackIndex = BinaryHelper.ReadInteger(r, ref pos);
            // Flag bits are 0 from swim, 1 thumbs up, 2 has auto-swim mode, 3 from mix. For
            // example, from swim plus thumbs up plus a mode gives 1+2+4 = 7.
            var gbits = BinaryHelper.ReadByte(r, ref pos);
            IsFromSwim = (gbits & (1 << 0)) != 0;
            IsThumbsUp = (gbits & (1 << 1)) != 0;
            var hasAutoSwimMode = (gbits & (1 << 2)) != 0;
            IsFromMix = (gbits & (1 << 3)) != 0;
            Tracks = new TransportTrackRecord[BinaryHelper.ReadInteger(r, ref pos)];
            for (var i = 0; i < Tracks.Length; ++i)
            {
                Tracks[i] = new TransportTrackRecord(r, ref pos);
            }
            if (hasAutoSwimMode)
            {
                AutoSwimMode = (TransportAutoSwimMode)BinaryHelper.ReadByte(r, ref pos);
            }

            var analyticscount = BinaryHelper.ReadInteger(r, ref pos);
            AnalyticsProps = new Dictionary<string, string>();
            for (var i = 0; i < analyticscount; ++i)
            {
                // The key is read before the value, following argument evaluation order. A
                // repeated key keeps the later value.
                AnalyticsProps[BinaryHelper.ReadString(r, ref pos)] = BinaryHelper.ReadString(r, ref pos);
            }
        }

        /// <summary>
        /// Must write fields in the exact order the byte[] constructor reads them. Bit 2 of the
        /// flags byte is set precisely when the auto-swim byte follows.
        /// </summary>
        public void WriteTo(Stream ms)
        {
            BinaryHelper.WriteDateTime(DateAdded, ms);
            BinaryHelper.WriteInteger(Index, ms);
            BinaryHelper.WriteInteger(ShuffleIndex, ms);
            BinaryHelper.WriteInteger(TrackIndex, ms);
            // Packs the same bit layout the reader decodes; e.g. only IsFromMix set writes 8.
            BinaryHelper.WriteByte((byte)((IsFromSwim ? (1 << 0) : 0) | (IsThumbsUp ? (1 << 1) : 0) | (AutoSwimMode == null ? 0 : (1 << 2)) | (IsFromMix ? (1 << 3) : 0)), ms);
            BinaryHelper.WriteInteger(Tracks.Length, ms);
            foreach (var t in Tracks)
            {
                t.WriteTo(ms);
            }
            if (AutoSwimMode.HasValue)
            {
                BinaryHelper.WriteByte((byte)AutoSwimMode.Value, ms);
            }
            if (AnalyticsProps != null)
            {
                BinaryHelper.WriteInteger(AnalyticsProps.Count, ms);
                foreach (var pair in AnalyticsProps)
                {
                    BinaryHelper.WriteString(pair.Key, ms);
                    BinaryHelper.WriteString(pair.Value, ms);
                }
            }
        }

        /// <summary>
        /// Retain keeps the buffer valid after the stream is disposed. The callers in ZoneDb
        /// release it after storing it.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var buf = new ByteBufferStream())
            {
                WriteTo(buf);
                return buf.Buffer.Retain();
            }
        }

    }

    /// <summary>
    /// One track within a queue entry, with play accounting and scrobble state. Its binary layout
    /// is read by the byte[] constructor and written by WriteTo.
    /// </summary>
    public class TransportTrackRecord : TrackMediaData
    {
        public Sooid ProfileId { get; set; }
        public long TrackId { get; set; }
        public long? PlaylistItemId { get; set; }
        public byte[] ExtraData { get; set; }
        public int SecondsPlayed { get; set; }
        public DateTime? LastPlayed { get; set; }
        public bool PlayLogged { get; set; }
        public bool LastFmScrobbled { get; set; }
        public bool ListenBrainzScrobbled { get; set; }
        public long PlayId { get; set; }
        /// When playback is blocked (sleep, crash), this seconds value never accumulates,
        /// allowing a move to the next track (history, swim, mix, etc). Using this fake time
        /// for accounting fixes that issue without impacting what the listener considers an actual listen.
        public int AccountingSeconds { get; set; }

        public TransportTrackRecord(Sooid profileid, long trackid, long? playlistitemid=null, byte[] extradata=null, DateTime? lastplayed=null, int secondsplayed=0, bool playLogged=false, bool lastFmScrobbled=false, bool listenBrainzScrobbled=false, long playId=0, int accountingSeconds=0)
        {
            ProfileId = profileid;
            TrackId = trackid;
            ExtraData = extradata;
            PlaylistItemId = playlistitemid;
            LastPlayed = lastplayed;
            SecondsPlayed = secondsplayed;
            PlayLogged = playLogged;
            LastFmScrobbled = lastFmScrobbled;
            ListenBrainzScrobbled = listenBrainzScrobbled;
            PlayId = playId;
            AccountingSeconds = accountingSeconds;
        }

        /// <summary>
        /// Fields the v2 track type lacks (PlayLogged, both scrobble flags, PlayId,
        /// AccountingSeconds) keep their defaults of false and 0.
        /// </summary>
        public TransportTrackRecord(TransportTrackRecordOldV2 old)
        {
            ProfileId = old.ProfileId;
            TrackId = old.TrackId;
            ExtraData = old.ExtraData;
            PlaylistItemId = old.PlaylistItemId;
            LastPlayed = old.LastPlayed;
            SecondsPlayed = old.SecondsPlayed;
        }

        /// <summary>
        /// Field order must match WriteTo exactly. ExtraData, PlaylistItemId and LastPlayed use
        /// their helpers' own encodings, which may represent absent values.
        /// </summary>
        public TransportTrackRecord(byte[] r, ref int pos)
        {
            ProfileId = BinaryHelper.ReadSooid(r, ref pos);
            TrackId = BinaryHelper.ReadLong(r, ref pos);
            ExtraData = BinaryHelper.ReadByteArray(r, ref pos);
            PlaylistItemId = BinaryHelper.ReadOptionalLong(r, ref pos);
            SecondsPlayed = BinaryHelper.ReadInteger(r, ref pos);
            LastPlayed = BinaryHelper.ReadOptionalDateTime(r, ref pos);
            PlayLogged = BinaryHelper.ReadBoolean(r, ref pos);
            LastFmScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
            ListenBrainzScrobbled = BinaryHelper.ReadBoolean(r, ref pos);
            PlayId = BinaryHelper.ReadLong(r, ref pos);
            AccountingSeconds = BinaryHelper.ReadInteger(r, ref pos);
        }

        public void WriteTo(Stream ms)
        {
            BinaryHelper.WriteSooid(ProfileId, ms);
            BinaryHelper.WriteLong(TrackId, ms);
            BinaryHelper.WriteByteArray(ExtraData, ms);
            BinaryHelper.WriteOptionalLong(PlaylistItemId, ms);
            BinaryHelper.WriteInteger(SecondsPlayed, ms);
            BinaryHelper.WriteOptionalDateTime(LastPlayed, ms);
            BinaryHelper.WriteBoolean(PlayLogged, ms);
            BinaryHelper.WriteBoolean(LastFmScrobbled, ms);
            BinaryHelper.WriteBoolean(ListenBrainzScrobbled, ms);
            BinaryHelper.WriteLong(PlayId, ms);
            BinaryHelper.WriteInteger(AccountingSeconds, ms);
        }

        /// <summary>
        /// Same retain-then-return pattern as TransportItemRecord.ToByteBuffer.
        /// </summary>
        public ByteBuffer ToByteBuffer()
        {
            using (var buf = new ByteBufferStream())
            {
                WriteTo(buf);
                return buf.Buffer.Retain();
            }
        }
    }

    /// <summary>
    /// The v2 queue-item format. The item layout matches the current one, but its tracks use the v2
    /// track layout; LoadQueueItems reads it only to convert to TransportItemRecord.
    /// </summary>
    public class TransportItemRecordOldV2
    {
        public TransportTrackRecordOldV2[] Tracks { get; set; }
        public DateTime DateAdded { get; set; }
        public int Index { get; set; }
        public int ShuffleIndex { get; set; }
        public bool IsFromSwim { get; set; }
        public bool IsFromMix { get; set; }
        public int TrackIndex { get; set; }
        public bool IsThumbsUp { get; set; }
        public TransportAutoSwimMode? AutoSwimMode { get; set; }
        public Dictionary<string, string> AnalyticsProps { get; set; }

        /// <summary>
        /// Mirrors the current item reader field by field; only the track type differs, so each
        /// track is decoded with the v2 track layout.
        /// </summary>
        public TransportItemRecordOldV2(byte[] r, ref int pos)
        {
            DateAdded = BinaryHelper.ReadDateTime(r, ref pos);
            Index = BinaryHelper.ReadInteger(r, ref pos);
            ShuffleIndex = BinaryHelper.ReadInteger(r, ref pos);
            TrackIndex = BinaryHelper.ReadInteger(r, ref pos);
            var gbits = BinaryHelper.ReadByte(r, ref pos);
            IsFromSwim = (gbits & (1 << 0)) != 0;
            IsThumbsUp = (gbits & (1 << 1)) != 0;
            var hasAutoSwimMode = (gbits & (1 << 2)) != 0;
            IsFromMix = (gbits & (1 << 3)) != 0;
            Tracks = new TransportTrackRecordOldV2[BinaryHelper.ReadInteger(r, ref pos)];
            for (var i = 0; i < Tracks.Length; ++i)
            {
                Tracks[i] = new TransportTrackRecordOldV2(r, ref pos);
            }
            if (hasAutoSwimMode)
            {
                AutoSwimMode = (TransportAutoSwimMode)BinaryHelper.ReadByte(r, ref pos);
            }

            var analyticscount = BinaryHelper.ReadInteger(r, ref pos);
            AnalyticsProps = new Dictionary<string, string>();
            for (var i = 0; i < analyticscount; ++i)
            {
                AnalyticsProps[BinaryHelper.ReadString(r, ref pos)] = BinaryHelper.ReadString(r, ref pos);
            }
        }
    }
}
