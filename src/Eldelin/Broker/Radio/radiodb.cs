/*
 * Keeps radio state in one key-value keyspace, where every key is a one-byte record tag followed
 * by a channel id or a play id. Values take several shapes: serialized messages, a versioned date
 * record, raw id bytes, MessagePack stations and a versioned ChannelPlay encoding. All reads and
 * writes go through a single transaction that is opened on first use. Flush or EndMutation commits
 * that transaction and drops it, and the next access opens a fresh one. The static Vacuum copies
 * every entry of one keyspace into another and reports the image ids that local channel data
 * refers to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Base;
using LevelDb;
using Messaging;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.InternetRadioService;
using ZalsabexDb;

namespace Eldelin.Broker.Radio
{
    public class RadioDatabase : IDisposable
    {
        /// <summary>
        /// Retained in the constructor and released in Dispose, so the database stays alive for
        /// this object's lifetime.
        /// </summary>
        private readonly Database _db;
        private readonly KeySpace _ks;
        /// <summary>
        /// Null while nothing is open. The TX getter creates it on demand, and Flush and Dispose
        /// set it back to null.
        /// </summary>
        private Transaction _tx;
        /// <summary>
        /// Read once per process from the command line. When set, puts, lookups and the pending
        /// keys seen at flush time are written to the trace log.
        /// </summary>
        private static bool _trace = Zalsabex.CommandLine.Get("dbtrace") != null;

        public KeySpace KS
        {
            get { return _ks; }
        }

        /// <summary>
        /// These tags form the first key byte. Because each is distinct, a prefix scan on KEY(tag)
        /// returns only records of that kind.
        /// </summary>
        public const byte LOCAL_CHANNEL_DATA = 0x01;
        public const byte DEFAULT_STREAM = 0x02;
        public const byte LIBRARY_CHANNEL = 0x04;
        public const byte CHANNEL_PLAY = 0x05;
        public const byte CACHED_DIRECTORY_CHANNEL = 0x06;

        /// <summary>
        /// The one-byte form serves as the prefix for LoadPrefixedByUnordered scans.
        /// </summary>
        public static byte[] KEY(byte first)
        {
            return new[] { first };
        }

        /// <summary>
        /// Builds a key from the tag byte followed by BinaryHelper's Sooid encoding. For example,
        /// KEY(LIBRARY_CHANNEL, id) begins with 0x04.
        /// </summary>
        public static byte[] KEY(byte first, Sooid val)
        {
            using (var st = new MemoryStream())
            {
                BinaryHelper.WriteByte(first, st);
                BinaryHelper.WriteSooid(val, st);
                return st.ToArray();
            }
        }

        /// <summary>
        /// Builds a key from the tag byte followed by a long; play ids use this form.
        /// </summary>
        public static byte[] KEY(byte first, long val)
        {
            using (var st = new MemoryStream())
            {
                BinaryHelper.WriteByte(first, st);
                BinaryHelper.WriteLong(val, st);
                return st.ToArray();
            }
        }

        private void _Put(byte[] key, Sooid val)
        {
            if (_trace)
            {
                Debug.WriteTrace("[radio/db] Put {0} => {1}", Utils.ConvertToBase16(key), val);
            }

            TX.Put(key, Base.ByteBuffer.Get(val.ToByteArray()));
        }

        /// <summary>
        /// The value begins with version byte 1, which GetLibraryChannels checks before it reads
        /// the date.
        /// </summary>
        private void _Put(byte[] key, DateTime val)
        {
            if (_trace)
            {
                Debug.WriteTrace("[radio/db] Put {0} => {1}", Utils.ConvertToBase16(key), val);
            }

            using (var mstream = new ByteBufferStream())
            {
                BinaryHelper.WriteByte(1, mstream);
                BinaryHelper.WriteDateTime(val, mstream);

                TX.Put(key, mstream.Buffer);
            }
        }

        /// <summary>
        /// The encoded buffer is released right after it is handed to Put.
        /// </summary>
        private void _Put(byte[] key, IMessage msg)
        {
            if (_trace)
            {
                Debug.WriteTrace("[radio/db] Put {0} => {1}", Utils.ConvertToBase16(key), msg.GetType());
            }

            ByteBuffer buf = PELRAVIAMessageHelper.ToByteBuffer(msg);

            TX.Put(key, buf);
            buf.Release();
        }

        /// <summary>
        /// Returns false when the key is absent, and also when the stored message is not a T,
        /// because the as-cast then yields null. traceid is used only in trace output.
        /// </summary>
        private bool _TryGetValue<T>(object traceid, byte[] key, out T msg) where T : class, IMessage
        {
            ByteBuffer r;
            if (TX.TryGetValue(key, out r))
            {
                msg = PELRAVIAMessageHelper.DecodeBinaryMessage(r) as T;
                r.Release();

                if (_trace)
                {
                    Debug.WriteTrace("[radio/db] TryGetValue<{0}>({1}) => {2}", typeof(T), traceid, msg.GetType());
                }

                return msg != null;
            }

            msg = null;

            if (_trace)
            {
                Debug.WriteTrace("[radio/db] TryGetValue<{0}>({1}) => NotFound (key={2})", typeof(T), traceid, Utils.ConvertToBase16(key));
            }

            return false;
        }

        /// <summary>
        /// Used only for tracing. Local channel data keys print as their channel id, and any other
        /// key prints as hex.
        /// </summary>
        private string _PrettyPrintKey(byte[] r)
        {
            int pos = 1;
            if (r[0] == LOCAL_CHANNEL_DATA)
            {
                return string.Format("LOCAL_CHANNEL_DATA[{0}]", BinaryHelper.ReadSooid(r, ref pos));
            }
            return Utils.ConvertToBase16(r);
        }

        /// <summary>
        /// The station is encoded with MessagePack rather than the message helper, so
        /// TryGetDirectoryChannel must decode it with the same serializer.
        /// </summary>
        public void PutDirectoryChannel(Sooid channelid, Station channel)
        {
            ByteBuffer bb = ByteBuffer.Get(MessagePackSerializerSafe.Serialize(channel));
            TX.Put(KEY(CACHED_DIRECTORY_CHANNEL, channelid), bb);
        }

        public bool TryGetDirectoryChannel(Sooid channelid, out Station channel)
        {
            ByteBuffer channelbytes;
            if (TX.TryGetValue(KEY(CACHED_DIRECTORY_CHANNEL, channelid), out channelbytes))
            {
                // The buffer is released only after deserialization has read its data.
                channel = MessagePackSerializerSafe.Deserialize<Station>(channelbytes.Data);
                channelbytes.Release();
                return true;
            }
            channel = null;
            return false;
        }

        public void AddChannelToLibrary(Sooid channelid, DateTime importdate)
        {
            Debug.WriteInfo($"AddChannelToLibrary({channelid})");
            _Put(KEY(LIBRARY_CHANNEL, channelid), importdate);
        }

        public void RemoveChannelFromLibrary(Sooid channelid)
        {
            TX.Delete(KEY(LIBRARY_CHANNEL, channelid));
        }

        /// <summary>
        /// Enumerated lazily and in no set order. A value whose version byte is not 1 throws
        /// InvalidVersionException partway through the enumeration.
        /// </summary>
        public IEnumerable<(Sooid channelid, DateTime importdate)> GetLibraryChannels()
        {
            foreach (KeyValuePair<byte[], ByteBuffer> kv in TX.LoadPrefixedByUnordered(KEY(LIBRARY_CHANNEL)))
            {
                int pos = 0;
                // Skips the tag byte so that pos points at the channel id.
                BinaryHelper.ReadByte(kv.Key, ref pos);

                Sooid channelid = BinaryHelper.ReadSooid(kv.Key, ref pos);

                // The value is a separate buffer, so reading starts again at offset 0.
                pos = 0;

                var version = BinaryHelper.ReadByte(kv.Value.Data, ref pos);
                if (version != 1)
                {
                    throw new InvalidVersionException($"expected data version 1, got {version} for {channelid}");
                }

                DateTime importdate = BinaryHelper.ReadDateTime(kv.Value.Data, ref pos);
                yield return (channelid, importdate);
            }
        }

        public void PutDefaultStream(Sooid channelid, Sooid streamid)
        {
            _Put(KEY(DEFAULT_STREAM, channelid), streamid);
        }

        /// <summary>
        /// The value is the raw Sooid bytes written by _Put(Sooid), and the whole buffer length is
        /// passed to the Sooid constructor. Returns null when no default stream is stored.
        /// </summary>
        public Sooid? GetDefaultStream(Sooid channelid)
        {
            byte[] key = KEY(DEFAULT_STREAM, channelid);
            ByteBuffer r;
            if (TX.TryGetValue(key, out r))
            {
                var str = new Sooid(r.Data, 0, r.Length);
                r.Release();
                return str;
            }

            return null;
        }

        /// <summary>
        /// The key comes from data.ChannelId, so putting data for the same channel again overwrites
        /// the earlier entry.
        /// </summary>
        public void Put(RadioDb.LocalChannelData data)
        {
            _Put(KEY(LOCAL_CHANNEL_DATA, data.ChannelId), data);
        }

        /// <summary>
        /// Removes only the local channel data record. Library and default stream entries for the
        /// channel stay in place.
        /// </summary>
        public void Delete(Sooid channelid)
        {
            TX.Delete(KEY(LOCAL_CHANNEL_DATA, channelid));
        }

        public bool TryGetValue(Sooid channelid, out RadioDb.LocalChannelData data)
        {
            return _TryGetValue(channelid, KEY(LOCAL_CHANNEL_DATA, channelid), out data);
        }

        public IEnumerable<RadioDb.LocalChannelData> GetLocalChannelData()
        {
            foreach (KeyValuePair<byte[], ByteBuffer> kv in TX.LoadPrefixedByUnordered(KEY(LOCAL_CHANNEL_DATA)))
            {
                // The cast throws if a value under this prefix decodes to some other message type.
                yield return (RadioDb.LocalChannelData)PELRAVIAMessageHelper.DecodeBinaryMessage(kv.Value);
            }
        }

        public void EndMutation()
        {
            Flush();
        }

        /// <summary>
        /// Lazily begins a transaction on the keyspace, so any access after a Flush starts a new
        /// one.
        /// </summary>
        private Transaction TX
        {
            get
            {
                if (_tx == null)
                {
                    _tx = _ks.BeginTransaction();
                }

                return _tx;
            }
        }

        public RadioDatabase(Database db)
        {
            _db = db.Retain();
            _ks = db.GetKeySpace(KeySpaceId.Radio);
        }

        /// <summary>
        /// Disposes an open transaction without calling Commit, so pending changes must be flushed
        /// first if they are to persist.
        /// </summary>
        public void Dispose()
        {
            _db.Release();

            if (_tx != null)
            {
                _tx.Dispose();
                _tx = null;
            }
        }

        public void PutPlay(ChannelPlay play)
        {
            TX.Put(KEY(CHANNEL_PLAY, play.PlayId), play.ToByteBuffer());
        }

        /// <summary>
        /// The play id is read from the key, because ChannelPlay does not write it into the value.
        /// </summary>
        public IEnumerable<ChannelPlay> LoadPlays()
        {
            foreach (KeyValuePair<byte[], ByteBuffer> kv in TX.LoadPrefixedByUnordered(KEY(CHANNEL_PLAY)))
            {
                int pos = 0;
                BinaryHelper.ReadByte(kv.Key, ref pos);
                var id = BinaryHelper.ReadLong(kv.Key, ref pos);

                // Resets the position because the value is read from its own buffer.
                pos = 0;
                yield return new ChannelPlay(id, kv.Value.Data, ref pos);
            }
        }

        /// <summary>
        /// Does nothing when no transaction is open. After Commit the transaction is disposed and
        /// cleared, so later calls work on a new one.
        /// </summary>
        public void Flush()
        {
            var sw = Stopwatch.StartNew();

            if (_tx != null)
            {
                if (_trace)
                {
                    foreach (byte[] r in _tx.PendingDeleteKeys)
                    {
                        Debug.WriteTrace("    deleting {0}", _PrettyPrintKey(r));
                    }

                    foreach (byte[] r in _tx.PendingWriteKeys)
                    {
                        Debug.WriteTrace("    updating {0}", _PrettyPrintKey(r));
                    }
                }

                int opcount = _tx.OpCount;
                int size = _tx.Size;

                // Commit runs after the trace listing, so that listing shows the keys while they
                // are still pending.
                _tx.Commit(false);

                _tx.Dispose();
                _tx = null;

                sw.Stop();
            }
        }

        /// <summary>
        /// Passing a null ks_to gives a scan-only pass that just reports images. Each value is
        /// released once it has been visited and copied.
        /// </summary>
        public static void Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to)
        {
            int scanned = 0;

            foreach (KeyValuePair<byte[], ByteBuffer> kv in ks_from)
            {
                byte[] r = kv.Key;
                var rb = kv.Value;

                if (r[0] == LOCAL_CHANNEL_DATA)
                {
                    // Only local channel data records are decoded, since they alone carry an image
                    // id.
                    var m = (RadioDb.LocalChannelData)PELRAVIAMessageHelper.DecodeBinaryMessage(rb);
                    op.VisitImage(m.ImageId);
                }

                if (ks_to != null)
                {
                    ks_to.Put(r, rb);
                }

                rb.Release();
                scanned++;
            }

            VacuumOperation.Log.WriteInfo($"processed {scanned} radio entries");
        }
    }

    /// <summary>
    /// Value layout is a version byte, channel id, profile Guid, date and an integer of seconds.
    /// PlayId lives only in the key.
    /// </summary>
    public class ChannelPlay
    {
        private const int CurrentVersion = 1;

        public long PlayId { get; set; }
        public Sooid ChannelId { get; set; }
        public Guid ProfileId { get; set; }
        public DateTime When { get; set; }
        /// <summary>
        /// Time in radio channel.
        /// </summary>
        public int SecondsPlayed { get; set; }

        public ChannelPlay()
        {
            // The default id is the current UTC time in ticks, and RadioDatabase uses it as the
            // key suffix.
            PlayId = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Advances pos through the value, and throws InvalidVersionException unless the leading
        /// byte equals CurrentVersion.
        /// </summary>
        public ChannelPlay(long playid, byte[] r, ref int pos)
        {
            byte version = BinaryHelper.ReadByte(r, ref pos);
            if (version != CurrentVersion)
            {
                throw new InvalidVersionException($"ChannelPlay expected version={CurrentVersion}, got version={version}");
            }

            PlayId = playid;
            ChannelId = BinaryHelper.ReadSooid(r, ref pos);
            ProfileId = BinaryHelper.ReadGuid(r, ref pos);
            When = BinaryHelper.ReadDateTime(r, ref pos);
            SecondsPlayed = BinaryHelper.ReadInteger(r, ref pos);
        }

        /// <summary>
        /// The field order here must match the reading constructor exactly, or decoding will
        /// misread every field after the first mismatch.
        /// </summary>
        public void ToStream(Stream s)
        {
            BinaryHelper.WriteByte(CurrentVersion, s);
            BinaryHelper.WriteSooid(ChannelId, s);
            BinaryHelper.WriteGuid(ProfileId, s);
            BinaryHelper.WriteDateTime(When, s);
            BinaryHelper.WriteInteger(SecondsPlayed, s);
        }

        public ByteBuffer ToByteBuffer()
        {
            using (var s = new ByteBufferStream())
            {
                ToStream(s);
                // The buffer is retained before the stream is disposed, and the caller receives
                // that reference.
                return s.Buffer.Retain();
            }
        }
    }
}
