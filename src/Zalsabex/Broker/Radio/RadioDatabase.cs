/*
 * Stores a radio feature's per-channel data, library membership, default streams, cached directory
 * entries and play records in one key-value keyspace. Each key is a one-byte record-kind tag
 * followed by an id. All reads and writes in RadioDatabase go through one transaction that is
 * started lazily and shared until Flush commits and discards it. Values use several encodings: the
 * message helper format, MessagePack, a version byte plus a date, raw id bytes, and ChannelPlay's
 * own versioned binary layout. The static Vacuum copies entries between keyspaces and reports the
 * image of each local-channel record to the vacuum operation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Base;
using Zalsabex.Kv;
using Zalsabex.ServiceProxies.InternetRadioService;
using MessagePack;
using Messaging;
using Zalsabex.Broker.Radio.RadioDb;
using Eldelin;
using Debug = Eldelin.Debug;
using Stream = System.IO.Stream;

namespace Zalsabex.Broker.Radio;

public class RadioDatabase : IDisposable
{
    /// <summary>
    /// A reference is taken in the constructor and given back in Dispose.
    /// </summary>
    private readonly Database _db;
    private readonly IKeySpace _ks;
    /// <summary>
    /// Null until the first TX access, and set back to null after Flush or Dispose.
    /// </summary>
    private IKvTransaction _tx;

    public IKeySpace KS => _ks;

    /// <summary>
    /// Tag values used as the first byte of a key, keeping each record kind in its own prefix
    /// range.
    /// </summary>
    public const byte LOCAL_CHANNEL_DATA = 1;
    public const byte DEFAULT_STREAM = 2;
    public const byte LIBRARY_CHANNEL = 4;
    public const byte CHANNEL_PLAY = 5;
    public const byte CACHED_DIRECTORY_CHANNEL = 6;

    /// <summary>
    /// A tag-only key, used as the prefix when scanning every record of one kind.
    /// </summary>
    public static byte[] KEY(byte first)
    {
        return [first];
    }

    /// <summary>
    /// Builds the tag byte followed by the id as BinaryHelper writes it, so KEY(LIBRARY_CHANNEL,
    /// id) starts with 4.
    /// </summary>
    public static byte[] KEY(byte first, Sooid val)
    {
        using var ms = new MemoryStream();
        BinaryHelper.WriteByte(first, ms);
        BinaryHelper.WriteSooid(val, ms);
        return ms.ToArray();
    }

    public static byte[] KEY(byte first, long val)
    {
        using var ms = new MemoryStream();
        BinaryHelper.WriteByte(first, ms);
        BinaryHelper.WriteLong(val, ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Read once when the type initialises; tracing is on when the "dbtrace" command-line option is
    /// present.
    /// </summary>
    private static bool _trace = CommandLine.Get("dbtrace") != null;

    private void _Put(byte[] key, Sooid val)
    {
        if (_trace)
        {
            Debug.WriteTrace("[radio/db] Put {0} => {1}", Convert.ToHexStringLower(key), val);
        }
        TX.Put(key, ByteBuffer.Get(val.ToByteArray()));
    }

    /// <summary>
    /// The value is the Version byte followed by the date, and GetLibraryChannels checks that byte
    /// when reading it back.
    /// </summary>
    private void _Put(byte[] key, DateTime val)
    {
        if (_trace)
        {
            Debug.WriteTrace("[radio/db] Put {0} => {1}", Convert.ToHexStringLower(key), val);
        }
        using var ms = new ByteBufferStream();
        BinaryHelper.WriteByte(Version, ms);
        BinaryHelper.WriteDateTime(val, ms);
        TX.Put(key, ms.Buffer);
    }

    /// <summary>
    /// Gives up this method's own reference to the encoded buffer after handing it to the
    /// transaction.
    /// </summary>
    private void _Put(byte[] key, IMessage msg)
    {
        if (_trace)
        {
            Debug.WriteTrace("[radio/db] Put {0} => {1}", Convert.ToHexStringLower(key), msg.GetType());
        }
        var buffer = PELRAVIAMessageHelper.ToByteBuffer(msg);
        TX.Put(key, buffer);
        buffer.Release();
    }

    /// <summary>
    /// Returns false when the key is missing and also when the stored message is not a T, because
    /// the as-cast yields null.
    /// </summary>
    private bool _TryGetValue<T>(object traceid, byte[] key, out T msg)
        where T : class, IMessage
    {
        if (TX.TryGetValue(key, out ByteBuffer buffer))
        {
            msg = PELRAVIAMessageHelper.DecodeBinaryMessage(buffer) as T;
            buffer.Release();
            if (_trace)
            {
                Debug.WriteTrace("[radio/db] TryGetValue<{0}>({1}) => {2}", typeof(T), traceid, msg.GetType());
            }
            return msg != null;
        }
        msg = null;
        if (_trace)
        {
            Debug.WriteTrace("[radio/db] TryGetValue<{0}>({1}) => NotFound (key={2})", typeof(T), traceid, Convert.ToHexStringLower(key));
        }
        return false;
    }

    /// <summary>
    /// Decodes only LOCAL_CHANNEL_DATA keys and prints every other key as hex. Flush calls this for
    /// each pending key when tracing is on.
    /// </summary>
    private string _PrettyPrintKey(byte[] r)
    {
        // Starts at 1 to skip the tag byte before reading the channel id.
        int at = 1;
        if (r[0] == LOCAL_CHANNEL_DATA)
        {
            return $"LOCAL_CHANNEL_DATA[{BinaryHelper.ReadSooid(r, ref at)}]";
        }
        return Convert.ToHexStringLower(r);
    }

    /// <summary>
    /// Stored with MessagePack and no version byte, unlike the other record kinds.
    /// </summary>
    public void PutDirectoryChannel(Sooid channelid, Station channel)
    {
        var bytes = MessagePackSerializer.Serialize(channel);
        TX.Put(KEY(CACHED_DIRECTORY_CHANNEL, channelid), ByteBuffer.Get(bytes));
    }

    public bool TryGetDirectoryChannel(Sooid channelid, out Station channel)
    {
        if (TX.TryGetValue(KEY(CACHED_DIRECTORY_CHANNEL, channelid), out ByteBuffer buffer))
        {
            channel = MessagePackSerializer.Deserialize<Station>(buffer.Data);
            buffer.Release();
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
    /// Lazily evaluated and in no defined order. Each value is released even when the version check
    /// throws InvalidVersionException for any version other than 1.
    /// </summary>
    public IEnumerable<(Sooid channelid, DateTime importDate)> GetLibraryChannels()
    {
        foreach (var kv in TX.LoadPrefixedByUnordered(KEY(LIBRARY_CHANNEL)))
        {
            var key = kv.Key;
            // Skips the tag byte so the Sooid is read from offset 1.
            int at = 0;
            BinaryHelper.ReadByte(key, ref at);
            var id = BinaryHelper.ReadSooid(key, ref at);

            DateTime importDate;
            at = 0;
            try
            {
                var m = kv.Value.Data;
                var type = BinaryHelper.ReadByte(m, ref at);
                if (type != 1)
                {
                    throw new InvalidVersionException($"expected data version 1, got {type} for {id}");
                }
                importDate = BinaryHelper.ReadDateTime(m, ref at);
            }
            finally
            {
                kv.Value.Release();
            }
            yield return (id, importDate);
        }
    }

    /// <summary>
    /// The value is the stream id's raw bytes, with no version prefix.
    /// </summary>
    public void PutDefaultStream(Sooid channelid, Sooid streamid)
    {
        _Put(KEY(DEFAULT_STREAM, channelid), streamid);
    }

    public Sooid? GetDefaultStream(Sooid channelid)
    {
        byte[] key = KEY(DEFAULT_STREAM, channelid);

        if (TX.TryGetValue(key, out ByteBuffer buffer))
        {
            // Rebuilds the id from the whole stored buffer.
            var data = new Sooid(buffer.Data, 0, buffer.Length);
            buffer.Release();

            return data;
        }

        return null;
    }

    public void Put(LocalChannelData data)
    {
        _Put(KEY(LOCAL_CHANNEL_DATA, data.ChannelId), data);
    }

    public void Delete(Sooid channelid)
    {
        TX.Delete(KEY(LOCAL_CHANNEL_DATA, channelid));
    }

    public bool TryGetValue(Sooid channelid, out LocalChannelData data)
    {
        return _TryGetValue(channelid, KEY(LOCAL_CHANNEL_DATA, channelid), out data);
    }

    /// <summary>
    /// The cast throws if a stored message under this prefix is not LocalChannelData; the buffer is
    /// released either way.
    /// </summary>
    public IEnumerable<LocalChannelData> GetLocalChannelData()
    {
        foreach (var kv in TX.LoadPrefixedByUnordered(KEY(LOCAL_CHANNEL_DATA)))
        {
            LocalChannelData data;
            try
            {
                data = (LocalChannelData)PELRAVIAMessageHelper.DecodeBinaryMessage(kv.Value);
            }
            finally
            {
                kv.Value.Release();
            }

            yield return data;
        }
    }

    /// <summary>
    /// Commits all pending changes; this has the same effect as calling Flush.
    /// </summary>
    public void EndMutation()
    {
        Flush();
    }

    /// <summary>
    /// Begins a transaction on first use and reuses it until Flush or Dispose clears _tx.
    /// </summary>
    private IKvTransaction TX => _tx ??= _ks.BeginTransaction();

    public RadioDatabase(Database db) : this(db, db.GetKeySpace(Database.KEYSPACE_RADIO))
    {
    }

    /// <summary>
    /// Retain here is paired with the Release in Dispose.
    /// </summary>
    internal RadioDatabase(Database db, IKeySpace ks)
    {
        _db = db.Retain();
        _ks = ks;
    }

    /// <summary>
    /// Disposes any pending transaction without committing it, so changes made after the last Flush
    /// are not committed here.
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

    /// <summary>
    /// Version byte written ahead of DateTime values.
    /// </summary>
    const byte Version = 1;

    /// <summary>
    /// The key holds PlayId, while the value holds the remaining fields; LoadPlays reads the id
    /// back from the key.
    /// </summary>
    public void PutPlay(ChannelPlay play)
    {
        TX.Put(KEY(CHANNEL_PLAY, play.PlayId), play.ToByteBuffer());
    }

    public IEnumerable<ChannelPlay> LoadPlays()
    {
        foreach (var kv in TX.LoadPrefixedByUnordered(KEY(CHANNEL_PLAY)))
        {
            var buffer = kv.Value;
            var key = kv.Key;

            int at = 0;
            BinaryHelper.ReadByte(key, ref at);
            // The play id comes from the key, because ToStream does not write it.
            var id = BinaryHelper.ReadLong(key, ref at);

            at = 0;
            ChannelPlay data;
            try
            {
                data = new ChannelPlay(id, buffer.Data, ref at);
            }
            finally
            {
                buffer.Release();
            }
            yield return data;
        }
    }

    /// <summary>
    /// Does nothing when no transaction is open. Lifecycle and disposed-object errors are rethrown
    /// unchanged, while any other commit failure is first reported through OnCorruptionDetected.
    /// The finally block always disposes and clears _tx, so the next access begins a fresh
    /// transaction even after a failure.
    /// </summary>
    public void Flush()
    {
        var sw = Stopwatch.StartNew();
        if (_tx != null)
        {
            if (_trace)
            {
                foreach (var key in _tx.PendingDeleteKeys)
                {
                    Debug.WriteTrace("    deleting {0}", _PrettyPrintKey(key));
                }
                foreach (var key in _tx.PendingWriteKeys)
                {
                    Debug.WriteTrace("    updating {0}", _PrettyPrintKey(key));
                }
            }
            _ = _tx.OpCount;
            _ = _tx.Size;
            try
            {
                _tx.Commit(false);
            }
            catch (Exception ex) when (ex is KvLifecycleException or ObjectDisposedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _db.OnCorruptionDetected(ex);
                throw;
            }
            finally
            {
                _tx.Dispose();
                _tx = null;
            }
            sw.Stop();
        }
    }

    /// <summary>
    /// Walks every entry of ks_from. For each local-channel record it decodes the message and
    /// passes its ImageId to op. Every entry is copied to ks_to unless ks_to is null, in which case
    /// the pass only visits entries. Each value is released and counted.
    /// </summary>
    public static void Vacuum(VacuumOperation op, IKeySpace ks_from, IKeySpace ks_to)
    {
        int nkeys = 0;
        foreach (var kv in ks_from)
        {
            var key = kv.Key;
            var data = kv.Value;

            if (key[0] == LOCAL_CHANNEL_DATA)
            {
                var msg = (LocalChannelData)PELRAVIAMessageHelper.DecodeBinaryMessage(data);
                op.VisitImage(msg.ImageId);
            }
            ks_to?.Put(key, data);
            data.Release();
            nkeys++;
        }
        VacuumOperation.Log.WriteInfo($"processed {nkeys} radio entries");
    }
}

/// <summary>
/// One play of a channel by a profile: the start time and the number of seconds played.
/// </summary>
public class ChannelPlay
{
    private const int CurrentVersion = 1;

    public long PlayId { get; set; }
    public Sooid ChannelId { get; set; }
    public Guid ProfileId { get; set; }
    public DateTime When { get; set; }
    public int SecondsPlayed { get; set; }

    /// <summary>
    /// The current UTC tick count becomes the play id, and PutPlay uses it as the key.
    /// </summary>
    public ChannelPlay()
    {
        PlayId = DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Reads a version byte and then the fields in the order ToStream writes them, advancing pos.
    /// Throws on any version other than 1.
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
    /// Writes the version byte first. PlayId is left out because it travels in the key.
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
        using var ms = new ByteBufferStream();
        ToStream(ms);
        // Retain gives the caller its own reference to the buffer before the stream is disposed on
        // return.
        return ms.Buffer.Retain();
    }
}
