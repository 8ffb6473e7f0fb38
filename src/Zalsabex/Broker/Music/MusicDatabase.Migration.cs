using Base;
using PELRAVIA;
using Meltelio;
using Messaging;
using Zalsabex.Analytics;
using Zalsabex.Kv;
using Sqlite.Kv;
using Eldelin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Debug = Eldelin.Debug;
using RecordType = Zalsabex.Broker.Music.MusicDatabase;

namespace Zalsabex.Broker.Music;

public partial class MusicDatabase : IDisposable
{
#region Lyrics cache
    /// <summary>
    /// Looks the lyrics up with the given cache flag and throws when none is found, so callers
    /// never get a null. The message carries the id in both its long and its TinySooid form.
    /// </summary>
    private LyricsData _GenerateLyrics(long lyricsid, bool cache = false)
    {
        LyricsData lyricsdata;
        if (TryGetValue(lyricsid, out lyricsdata, cache))
        {
            return lyricsdata;
        }
        throw new InvalidOperationException($"missing lyrics {lyricsid} ({TinySooid.Get(lyricsid)})");
    }
#endregion

#region AuxFile cache
    /// <summary>
    /// Reads a stored auxfile record. A record written in an older encoding is rebuilt from its
    /// source, written back as committed and then returned, so a version change costs one extra
    /// write per record and never fails the read.
    /// </summary>
    public bool TryGetValue(long auxfileid, out AuxFileLiteData data)
    {
        ByteBuffer rvalue;
        var bkey = KEY(RecordType.LOAD_AUXFILE, auxfileid);
        if(_TryGetValue(bkey, out rvalue))
        {
            try
            {
                data = new AuxFileLiteData(rvalue);
                return true;
            }
            catch (InvalidVersionException)
            {
                // Reported before the rebuild so the upgrade is noted even when the rebuild
                // throws.
                OnUpgrading();
                rvalue = _GenerateAuxFile(auxfileid).ToByteBuffer();
                data = new AuxFileLiteData(rvalue);
                _PutCommitted(bkey, rvalue);
                return true;
            }
            finally
            {
                // Runs on every path out of the try, including the upgrade path where rvalue has
                // been reassigned to the rebuilt buffer.
                rvalue.Release();
            }
        }

        data = null;
        return false;
    }

    /// <summary>
    /// Builds the auxfile from the cached source record and throws when none exists. The upgrade in
    /// TryGetValue relies on this never returning null.
    /// </summary>
    private AuxFileData _GenerateAuxFile(long auxfileid)
    {
        AuxFileData auxfiledata;
        if (TryGetValue(auxfileid, out auxfiledata, true))
        {
            return auxfiledata;
        }
        throw new InvalidOperationException($"missing auxfile {auxfileid} ({TinySooid.Get(auxfileid)})");
    }
#endregion

    public void Preload(params byte[] subprefixes)
    {
        _Preload(subprefixes);
    }

    /// <summary>
    /// Renders a raw key for trace output only. Byte 0 is the record type, so offset starts at 1.
    /// Arguments are evaluated left to right, so each read advances offset in the order the key was
    /// written. An unlisted type prints as "UNKNOWN" instead of throwing.
    /// </summary>
    private string _PrettyPrintKey(byte[] r)
    {
        var offset = 1;
        switch (r[0])
        {
            case RecordType.MIGRATION_VERSION: return "MIGRATION_VERSION";
            case RecordType.LIBRARY_SETTINGS: return "LIBRARY_SETTINGS";

            case RecordType.METADATA_TRACK: return string.Format("METADATA_TRACK[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.METADATA_ALBUM: return string.Format("METADATA_ALBUM[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.METADATA_PERFORMER: return string.Format("METADATA_PERFORMER[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.METADATA_WORK: return string.Format("METADATA_WORK[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.METADATA_PERFORMANCE: return string.Format("METADATA_PERFORMANCE[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.METADATA_LYRICS: return string.Format("METADATA_LYRICS[{0}]", BinaryHelper.ReadSooid(r, ref offset));

            case RecordType.LOCAL_TRACK: return string.Format("LOCAL_TRACK[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_ALBUM: return string.Format("LOCAL_ALBUM[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_PERFORMER: return string.Format("LOCAL_PERFORMER[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_WORK: return string.Format("LOCAL_WORK[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_PERFORMANCE: return string.Format("LOCAL_PERFORMANCE[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_TRACK_TAGS: return string.Format("LOCAL_TRACK_TAGS[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_LYRICS: return string.Format("LOCAL_LYRICS[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.LOCAL_AUXFILE: return string.Format("LOCAL_AUXFILE[{0}]", BinaryHelper.ReadSooid(r, ref offset));

            case RecordType.OVERLAY_TRACK: return string.Format("OVERLAY_TRACK[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.OVERLAY_ALBUM: return string.Format("OVERLAY_ALBUM[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.OVERLAY_PERFORMER: return string.Format("OVERLAY_PERFORMER[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.OVERLAY_WORK: return string.Format("OVERLAY_WORK[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.OVERLAY_PERFORMANCE: return string.Format("OVERLAY_PERFORMANCE[{0}]", BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.OVERLAY_LYRICS: return string.Format("OVERLAY_LYRICS[{0}]", BinaryHelper.ReadSooid(r, ref offset));

            case RecordType.FILEKEY_DATA: return string.Format("FILEKEY_DATA[{0},{1}]", BinaryHelper.ReadGuid(r, ref offset), BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.SIGNATURE_FILEKEY: return string.Format("SIGNATURE_FILEKEY[{0},{1},{2}]", MusicBinaryHelper.ReadSHA1Hash(r, ref offset), BinaryHelper.ReadGuid(r, ref offset), BinaryHelper.ReadSooid(r, ref offset));

            case RecordType.INVALIDATION_LINK: return string.Format("INVALIDATION_LINK[{0},{1}]", BinaryHelper.ReadSooid(r, ref offset), BinaryHelper.ReadSooid(r, ref offset));

            case RecordType.TRACK_TO_ALBUM_EDITION: return string.Format("TRACK_TO_ALBUM_EDITION[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.PERFORMER_BY_MERGEKEY: return string.Format("PERFORMER_BY_MERGEKEY[{0},{1}]", BinaryHelper.ReadString(r, ref offset), BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.WORK_BY_MERGEKEY: return string.Format("WORK_BY_MERGEKEY[{0},{1}]", BinaryHelper.ReadString(r, ref offset), BinaryHelper.ReadSooid(r, ref offset));
            case RecordType.ALBUM_TRACK: return string.Format("ALBUM_TRACK[{0},{1}]", BinaryHelper.ReadLong(r, ref offset), BinaryHelper.ReadLong(r, ref offset));

            case RecordType.CLUMPING_INVALIDATION_PRIMARY: return string.Format("CLUMPING_INVALIDATION_PRIMARY[{0},{1}]", MusicBinaryHelper.ReadSHA1Hash(r, ref offset), BinaryHelper.ReadLong(r, ref offset));
            case RecordType.CLUMPING_INVALIDATION_SECONDARY: return string.Format("CLUMPING_INVALIDATION_SECONDARY[{0},{1}]", MusicBinaryHelper.ReadSHA1Hash(r, ref offset), BinaryHelper.ReadLong(r, ref offset));

            case RecordType.LOAD_TRACK: return string.Format("LOAD_TRACK[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.LOAD_AUXFILE: return string.Format("LOAD_AUXFILE[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.LOAD_ALBUM: return string.Format("LOAD_ALBUM[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.LOAD_PERFORMER: return string.Format("LOAD_PERFORMER[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.LOAD_WORK: return string.Format("LOAD_WORK[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.LOAD_PERFORMANCE: return string.Format("LOAD_PERFORMANCE[{0}]", BinaryHelper.ReadLong(r, ref offset));
            case RecordType.LOAD_LYRICS: return string.Format("LOAD_LYRICS[{0}]", BinaryHelper.ReadLong(r, ref offset));

            case RecordType.PERFORMER_MAPPING: return string.Format("PERFORMER_MAPPING[{0},{1}]", BinaryHelper.ReadLong(r, ref offset), BinaryHelper.ReadLong(r, ref offset));
            case RecordType.WORK_MAPPING: return string.Format("WORK_MAPPING[{0},{1}]", BinaryHelper.ReadLong(r, ref offset), BinaryHelper.ReadLong(r, ref offset));

            case RecordType.TAG: return string.Format("TAG[{0}]", BinaryHelper.ReadSooid(r, ref offset));
        }
        return "UNKNOWN";
    }

    public void BeginTransaction()
    {
    }

    public void EndMutation()
    {
        Flush();
    }

    /// <summary>
    /// The caches are flushed first so that their pending writes land in the store's open
    /// transaction and are committed with it. Reversing the order would leave cache writes for a
    /// later commit.
    /// </summary>
    public void Flush()
    {
        _trackcache.Flush();
        _albumcache.Flush();
        _workcache.Flush();
        _performancecache.Flush();
        _performercache.Flush();
        _lyricscache.Flush();

        if (_store.HasTransaction)
        {
            // The pending keys are listed before Commit, while the transaction still holds them.
            if (_trace)
            {
                foreach (var k in _store.PendingDeleteKeys)
                {
                    Debug.WriteTrace("    deleting {0}", _PrettyPrintKey(k));
                }
                foreach (var k in _store.PendingWriteKeys)
                {
                    Debug.WriteTrace("    updating {0}", _PrettyPrintKey(k));
                }
            }

            // Captured before Commit, since the commit ends the transaction these counters
            // describe.
            var opcount = _store.OpCount;
            var size = _store.Size;
            double ms;
            try
            {
                ms = _store.Commit(_trace);
            }
            catch (Exception e) when (e is KvLifecycleException or ObjectDisposedException)
            {
                // the database was closed underneath the commit: that is not corruption
                throw;
            }
            catch (Exception e)
            {
                // damage that first surfaces here, at commit time, is reported the same way
                // damage found at read time is
                _db.OnCorruptionDetected(e);
                throw;
            }

            // An empty commit is not logged and does not add to the running totals.
            if (size > 0 || opcount > 0 || ms > 0.0)
            {
                _cumsize += size;
                _cumops += opcount;
                _cumms += ms;
                Debug.WriteTrace("[dbperf] flush {0} bytes, {1} ops in {2} ms (cumulative {3} bytes, {4} ops in {5} ms)",
                                    size, opcount, ms, _cumsize, _cumops, _cumms);
            }
        }
    }

    /// <summary>
    /// Migrate from one Music DB to another
    /// 
    /// Every record is copied to the target key space, if there is one, while the ids and
    /// images it refers to are reported to the vacuum operation. Oversized tag values are
    /// trimmed on the way.
    /// </summary>
    public static void Vacuum(VacuumOperation op, LevelDb.KeySpace ks_from, LevelDb.KeySpace ks_to)
    {
        // Reports every Sooid in an PELRAVIA value as a referenced id. An Int64 counts as an image only
        // when its field name contains "ImageId" or "CoverId". Unnamed Int64 fields are never
        // treated as images.
        void WalkPELRAVIA(ByteBuffer bb)
        {
            var reader = new PELRAVIA.BinaryReader(bb.Data);
            while (reader.Read())
            {
                if (reader.DataType == DataType.Sooid)
                    op.VisitSooid(reader.Sooid);
                if (reader.DataType == DataType.Int64 && reader.Name != null)
                {
                    if (reader.Name.Contains("ImageId") || reader.Name.Contains("CoverId"))
                        op.VisitImage(reader.Int64);
                }
            }
        }

        // Counts every entry copied. FILEKEY_DATA records also add to it inside their own case.
        var keyvalues = 0;
        foreach (var kvp in ks_from)
        {
            var key = kvp.Key;
            var val = kvp.Value;

            // Types that only break here hold no ids worth visiting, but they are still copied
            // below. Every key in ks_from reaches ks_to whatever its type.
            switch (key[0])
            {
                case RecordType.MIGRATION_VERSION:
                    break;
                case RecordType.METADATA_TRACK:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.METADATA_ALBUM:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.METADATA_PERFORMER:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.METADATA_WORK:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.METADATA_PERFORMANCE:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.METADATA_LYRICS:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_TRACK:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_ALBUM:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_PERFORMER:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_WORK:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_PERFORMANCE:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_TRACK_TAGS:
                    // A single tag value - an imported embedded picture - can be as large as the
                    // tag block itself. Trim those before the vacuum carries them forward. If the
                    // tags cannot be decoded, leave them alone rather than lose the file behind them.
                    TrackTags tags = null;
                    try
                    {
                        // The slice drops the record-type byte, leaving the key's id part.
                        tags = TrackTags.FromStored(key[1..], val);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteWarning("[music/db] vacuum: a tag blob does not decode ({0}); it is copied unchanged", e.Message);
                    }
                    if (tags != null)
                    {
                        // The limit is on length, so a 32768-byte value stays and a 40000-byte
                        // value is dropped. Every other tag pair is kept in its original order.
                        tags.Tags.RemoveAll(pair => pair.Value.Length > 32768);
                        val = tags.ToStoredValue();
                    }
                    break;
                case RecordType.LOCAL_LYRICS:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.LOCAL_AUXFILE:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.OVERLAY_TRACK:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.OVERLAY_ALBUM:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.OVERLAY_PERFORMER:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.OVERLAY_WORK:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.OVERLAY_PERFORMANCE:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.OVERLAY_LYRICS:
                    WalkPELRAVIA(val);
                    break;
                case 46:
                    WalkPELRAVIA(val);
                    break;
                case RecordType.INVALIDATION_LINK:
                    break;
                case RecordType.TRACK_TO_ALBUM_EDITION:
                    break;
                case RecordType.PERFORMER_BY_MERGEKEY:
                    break;
                case RecordType.WORK_BY_MERGEKEY:
                    break;
                case RecordType.ALBUM_TRACK:
                    // The key holds two longs after the type byte. Both are reported as
                    // TinySooids.
                    var offset = 1;
                    op.VisitTinySooid(BinaryHelper.ReadLong(key, ref offset));
                    op.VisitTinySooid(BinaryHelper.ReadLong(key, ref offset));
                    break;
                case RecordType.CLUMPING_INVALIDATION_PRIMARY:
                    break;
                case RecordType.CLUMPING_INVALIDATION_SECONDARY:
                    break;
                case RecordType.LOAD_TRACK:
                    break;
                case RecordType.LOAD_AUXFILE:
                    break;
                case RecordType.LOAD_ALBUM:
                    break;
                case RecordType.LOAD_PERFORMER:
                    break;
                case RecordType.LOAD_WORK:
                    break;
                case RecordType.LOAD_PERFORMANCE:
                    break;
                case RecordType.LOAD_LYRICS:
                    break;
                case RecordType.SIGNATURE_FILEKEY:
                    break;
                case RecordType.FILEKEY_DATA:
                    offset = 1;
                    var fileid = BinaryHelper.ReadGuid(key, ref offset);
                    var objectid = BinaryHelper.ReadSooid(key, ref offset);
                    ++keyvalues;
                    var fk = new FileKeyData(kvp.Value, fileid, objectid);
                    op.VisitTinySooid(fk.ObjectId);
                    break;
                case RecordType.PERFORMER_MAPPING:
                    offset = 1;
                    op.VisitTinySooid(BinaryHelper.ReadLong(key, ref offset));
                    op.VisitTinySooid(BinaryHelper.ReadLong(key, ref offset));
                    break;
                case RecordType.WORK_MAPPING:
                    offset = 1;
                    var artistid = BinaryHelper.ReadLong(key, ref offset);
                    var workid = BinaryHelper.ReadLong(key, ref offset);
                    op.VisitTinySooid(artistid);
                    op.VisitTinySooid(workid);
                    break;
                case RecordType.TAG:
                    // The tag's image and each item's long and tiny ids and file keys are all
                    // reported, so the records they name survive the vacuum.
                    var tag = global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<MusicDb.Tag>(val);
                    op.VisitImage(tag.ImageId);
                    foreach (var tagitem in tag.Items)
                    {
                        op.VisitSooid(tagitem.ItemId);
                        op.VisitTinySooid(tagitem.TinyItemId);
                        op.VisitSooid(tagitem.FileKey);
                        op.VisitTinySooid(tagitem.TinyFileKey);
                    }
                    break;
                case 208:
                    offset = 1;
                    // The string is read only to move offset past it to the long that follows. Its
                    // value is discarded.
                    BinaryHelper.ReadString(key, ref offset);
                    op.VisitTinySooid(BinaryHelper.ReadLong(key, ref offset));
                    break;
            }

            // With no target key space the walk only collects references and nothing is copied.
            // val is released after the put in either case.
            ks_to?.Put(key, val);
            val.Release();
            ++keyvalues;
        }

        VacuumOperation.Log.WriteInfo($"processed {keyvalues} music entries");
    }

#region enhanced interface to RDB database
    /// <summary>
    /// Only these four exception types are reported as corruption before being rethrown. `throw;`
    /// keeps the original stack. Any other exception passes through unreported.
    /// </summary>
    private T PELRAVIADecodeWrap<T>(Func<T> cb)
    {
        try
        {
            return cb();
        }
        catch (InvalidDocumentVersionException e)
        {
            _db.OnCorruptionDetected(e);
            throw;
        }
        catch (EndOfStreamException e)
        {
            _db.OnCorruptionDetected(e);
            throw;
        }
        catch (InvalidOperationException e)
        {
            _db.OnCorruptionDetected(e);
            throw;
        }
        catch (OverflowException e)
        {
            _db.OnCorruptionDetected(e);
            throw;
        }
    }

    public IMessage DecodeBinaryMessage(byte[] s) => this.PELRAVIADecodeWrap(() => global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(s));

    public T DecodeBinaryMessage<T>(byte[] s) where T : global::Messaging.IMessage => this.PELRAVIADecodeWrap(() => global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<T>(s));

    public IMessage DecodeBinaryMessage(ByteBuffer s) => this.PELRAVIADecodeWrap(() => global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(s));

    public T DecodeBinaryMessage<T>(ByteBuffer s) where T : global::Messaging.IMessage => this.PELRAVIADecodeWrap(() => global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage<T>(s));
#endregion

#region Migration Methods
    /// <summary>
    /// Step numbers are offset by 9 from versions, so the step climbing 9-&gt;10 is LadderStep 1.
    /// </summary>
    private LadderStep _CurrentStep => (LadderStep)(_step.Value.To - 9);

    private string _StepText => $"{_step.Value.From}->{_step.Value.To} ({_CurrentStep})";

    /// <summary>
    /// Record the migration progress: the version the current step climbs to, and the
    /// promoted-set fingerprint of that version.
    /// </summary>
    private void _StampMigrationVersion()
    {
        // The version and its fingerprint are written into one transaction and committed together
        // by the Flush. _stampedVersion is set only after the commit succeeds, so a failed commit
        // leaves the climb's stamp check to throw.
        var to = _step.Value.To;
        using var ms = new MemoryStream();
        BinaryHelper.WriteInteger(to, ms);
        _Put(KEY(RecordType.MIGRATION_VERSION), ByteBuffer.Get(ms.ToArray()));
        _Put(KEY(91), ByteBuffer.Get(Encoding.UTF8.GetBytes(PromotedSetFingerprint.ForVersion(to))));
        Flush();
        _stampedVersion = to;
    }

    /// <summary>
    /// Climb the ladder one step at a time from the given version, running every step this
    /// build knows that follows it. Each step has to stamp its own version.
    /// </summary>
    private void _ClimbSqliteLadder(int migration_version)
    {
        // Walks the enum in declared order. A step runs only when it is exactly one version above
        // the current one and not beyond CurrentMigrationVersion. Setting migration_version at the
        // end of each step lets the next step in the list chain on. A database already at or above
        // a step skips it.
        foreach (var step in Enum.GetValues<LadderStep>())
        {
            var version = VersionOf(step);
            if (migration_version != version - 1 || CurrentMigrationVersion < version)
                continue;

            // Keeps any step already in progress. The first eligible step fills it in.
            _step ??= (version - 1, version);

            // the step starts from a committed transaction
            Flush();

            _BeginStep(version - 1, version);
            _RunStep(step);

            // every step ends by stamping its own version
            if (_stampedVersion != version)
                throw new InvalidOperationException($"[music/db] {_StepText}: the step ended without the stamp of version {version}");
            // Reached only after the stamp check passes, so a step that fails to stamp stops the
            // climb here.
            migration_version = version;
            _dispatchversion = version;
        }
    }
#endregion

    /// <summary>
    /// Run one step of the ladder and keep what it counted. A column fill skips its own fill when
    /// an earlier step of this boot already wrote the columns of its record type: the promotion
    /// move, or the fill before it. The rows step stamps here, once its rows are filled and read
    /// back; the rows and tags steps report their counts.
    /// </summary>
    private void _RunStep(LadderStep step)
    {
        // The local track fills before this one that ran in this boot.
        bool wroteLocalTracks = _promotedThisBoot
            || ScalarStep is { FillSkipped: false } || LocalMetadataStep is { FillSkipped: false }
            || LocalTrackListsStep is { FillSkipped: false };
        switch (step)
        {
            case LadderStep.Promotion:
                _PromoteRecords();
                break;
            case LadderStep.Rows:
            {
                var counts = _FillRowsFromBlobs();
                _StampMigrationVersion();
                ReportEvent(RowsMigrationEventType, RowsMigrationProperties(_step!.Value.From, _step.Value.To, counts, null));
                break;
            }
            case LadderStep.Indexes:
                IndexStep = _FillLocalTrackColumnsAndDropKvIndexes();
                break;
            case LadderStep.Scalars:
                ScalarStep = _FillLocalTrackScalars(_promotedThisBoot);
                break;
            case LadderStep.Tags:
            {
                var counts = _MoveTagsToTables();
                ReportEvent(TagsMigrationEventType, TagsMigrationProperties(_step!.Value.From, _step.Value.To, counts));
                break;
            }
            case LadderStep.LocalMetadata:
                LocalMetadataStep = _FillLocalTrackMetadata(wroteLocalTracks);
                break;
            case LadderStep.LocalTrackLists:
                LocalTrackListsStep = _FillLocalTrackLists(wroteLocalTracks);
                break;
            case LadderStep.WaveformLyrics:
                WaveformLyricsStep = _FillLocalTrackWaveformLyrics(wroteLocalTracks);
                break;
            case LadderStep.MetadataTrack:
                MetadataTrackStep = _FillMetadataTrack();
                break;
            case LadderStep.LocalizedTitle:
                LocalizedTitleStep = _FillLocalizedTitle(MetadataTrackStep is { FillSkipped: false });
                break;
            case LadderStep.BlobStrip:
                _StripLocalTrackBlobs();
                break;
        }
    }

    #region migration versions 9 through 13
    /// <summary>
    /// Move the promoted records into their typed tables and stamp the step's version.
    /// Whether the typed tables were empty beforehand is kept as whether this boot promoted.
    /// </summary>
    private void _PromoteRecords()
    {
        // The preflight runs before anything is written. A failure there leaves no fingerprint and
        // no rows behind.
        _PreflightPromotedRecords();

        // The fingerprint is committed on its own before the move, ahead of the version stamp.
        _Put(KEY(91), ByteBuffer.Get(Encoding.UTF8.GetBytes(PromotedSetFingerprint.ForVersion(_step!.Value.To))));
        Flush();

        // whether the table was empty has to be read before any row is written
        var recordtype = RecordType.LOCAL_TRACK;
        // A limit of 1 is enough to tell empty from non-empty. Only LOCAL_TRACK's table is
        // checked.
        var first = _TypedTx.TypedKeysCommitted(PromotedAccessors.TableName(recordtype), _KeyColumn(recordtype), null, 1).Count == 0;

        _MovePromotedRecordsToTypedTables();

        Debug.WriteInfo($"[music/database] done migrating {_StepText} (promoted columns)");

        _StampMigrationVersion();
        // Set only after the stamp succeeds. A step that throws leaves the flag as it was.
        _promotedThisBoot = first;
    }
    #endregion

    #region migration version 13
    /// <summary>
    /// The key column of the promoted table a record type is read from.
    /// </summary>
    private static string _KeyColumn(byte recordtype) => PromotedAccessors.Columns(recordtype)[0];

    /// <summary>
    /// Every table that depends on a promoted table's rows, by the record type of its rows:
    /// the promoted table's own child tables and the side-blob table.
    /// </summary>
    private static IReadOnlyList<(string Table, string KeyColumn)> _RowsDependents(byte recordtype)
    {
        // Every dependent table is keyed on the same key column as the promoted table.
        var keycolumn = _KeyColumn(recordtype);
        var dependents = new List<(string, string)>();
        foreach (var table in PromotedAccessors.ChildTables(recordtype))
            dependents.Add((table, keycolumn));
        dependents.Add((PromotedAccessors.BlobTable(recordtype), keycolumn));
        return dependents;
    }

    /// <summary>
    /// Fails when a record type is read from its rows before the database has reached the
    /// version that fills them.
    /// </summary>
    private void _RequireRowsRead(byte recordtype)
    {
        if (!IsRowsRead)
            throw new InvalidOperationException($"[music/db] record type {recordtype} reads from its rows, and this database is not yet at version {MigrationVersionWithRows}");
    }

    /// <summary>
    /// The child-table queries for a record type, in the order of its child tables. The queries
    /// are built once per record type.
    /// </summary>
    private static ChildQuery[] _ChildQueries(byte recordtype) =>
        _childqueries.GetOrAdd(recordtype, static rt =>
        {
            var queries = new ChildQuery[PromotedAccessors.ChildTables(rt).Length];
            for (var i = 0; i < queries.Length; i++)
                queries[i] = new ChildQuery(PromotedAccessors.ChildSelect(rt, i), PromotedAccessors.ChildColumnCount(rt, i), PromotedAccessors.ChildCountIndex(rt, i));
            return queries;
        });

    /// <summary>
    /// One committed version of a key's rows, read in one query, and the message it builds.
    /// null when there are no rows to build from.
    /// </summary>
    internal static IMessage ReadRows(Transaction typed, byte recordtype, byte[] tail)
    {
        // Reads the committed state only. Writes still pending in the open transaction are not
        // seen, which is why the fill commits a chunk before reading it back.
        var rows = typed.QueryRecordCommitted(PromotedAccessors.RowsSelect(recordtype), PromotedAccessors.RowsColumnCount(recordtype), _ChildQueries(recordtype), tail);
        if (rows == null)
            return null;
        // The child row counts are checked against the parent's count columns before the message
        // is built from them.
        PromotedAccessors.CheckChildCounts(recordtype, rows.Parent, rows.Children);
        return FromRows(recordtype, rows.Parent, rows.Children);
    }

    /// <summary>
    /// The message a record type's rows build: the parent row of the promoted table and the
    /// children of every child table.
    /// </summary>
    internal static IMessage FromRows(byte recordtype, object[] parent, List<object[]>[] children)
    {
        var message = PromotedAccessors.Create(recordtype, parent);
        PromotedAccessors.Apply(recordtype, message, parent, children);
        return message;
    }

    /// <summary>
    /// Write a message's rows over a key: the promoted table's row, its child rows and the
    /// side blob. The side blob is kept when asked to, set when the message holds fields the
    /// accessors do not read, and deleted otherwise.
    /// </summary>
    private void _PutRows(byte[] key, IMessage msg, byte[] blob, bool keepSideBlob = false)
    {
        // The key's first byte is the record type. The remaining tail is the key column value.
        var recordtype = key[0];
        var tail = _KeyTail(key);
        var table = PromotedAccessors.TableName(recordtype);
        var keycolumn = _KeyColumn(recordtype);
        var rows = PromotedAccessors.CaptureRows(recordtype, msg, tail);

        var blobtable = PromotedAccessors.BlobTable(recordtype);
        SideBlob sideblob;
        // The fill passes true so that a record's blob stays until its rows have been verified.
        if (keepSideBlob)
            sideblob = SideBlob.Keep(blobtable, keycolumn, "Blob");
        else if (PromotedAccessors.HasUnknownFields(recordtype, msg))
            sideblob = SideBlob.Set(blobtable, keycolumn, "Blob", blob);
        else
            sideblob = SideBlob.Delete(blobtable, keycolumn, "Blob");

        _store.PutRows(table, keycolumn, rows.Parent, _ChildRowsOf(recordtype, keycolumn, rows), sideblob);
    }

    /// <summary>
    /// The rows of a record type over a set of child tables, each with the column its children
    /// are keyed on and the parent column that counts them.
    /// </summary>
    private static Sqlite.Kv.ChildRows[] _ChildRowsOf(byte recordtype, string keycolumn, PromotedAccessors.RowSet rows)
    {
        var tables = PromotedAccessors.ChildTables(recordtype);
        var children = new Sqlite.Kv.ChildRows[tables.Length];
        // Children are ordered by the "ord" column and counted by the parent column the accessors
        // name for child table i.
        for (var i = 0; i < children.Length; i++)
            children[i] = new Sqlite.Kv.ChildRows(tables[i], keycolumn, "ord", PromotedAccessors.ChildCountColumn(recordtype, i), rows.Children[i]);
        return children;
    }

    /// <summary>
    /// Write a message's rows with the given side blob handling.
    /// </summary>
    private void _PutSideBlobRecord(byte recordtype, IMessage msg, byte[] tail, SideBlob side) =>
        _PutRows(recordtype, PromotedAccessors.CaptureRows(recordtype, msg, tail), side);

    private void _PutRows(byte recordtype, PromotedAccessors.RowSet rows, SideBlob side)
    {
        var keycolumn = _KeyColumn(recordtype);
        _store.PutRows(PromotedAccessors.TableName(recordtype), keycolumn, rows.Parent, _ChildRowsOf(recordtype, keycolumn, rows), side);
    }

    private void _DeleteRows(byte[] key)
    {
        var recordtype = key[0];
        _store.DeleteRows(PromotedAccessors.TableName(recordtype), _KeyColumn(recordtype), _KeyTail(key), _RowsDependents(recordtype));
    }

    /// <summary>
    /// Whether a record type has its rows filled from its blobs at step ten.
    /// </summary>
    internal static bool FillsRowsAtStepTen(byte recordtype) => recordtype == RecordType.OVERLAY_TRACK;

    /// <summary>
    /// The counters a rows step reports for itself, as result properties.
    /// </summary>
    internal static IReadOnlyDictionary<string, PropertyValue> RowsMigrationProperties(int from, int to, RowsStepCounts counts, (StoreGate.Counts Counts, TimeSpan Across)? gate)
    {
        var properties = new Dictionary<string, PropertyValue>
        {
            ["from_version"] = from,
            ["to_version"] = to,
            ["records"] = counts.Records,
            ["blobs_deleted"] = counts.BlobsDeleted,
            ["blobs_kept"] = counts.BlobsKept,
            ["records_done_before"] = counts.DoneBefore,
            ["copy_ms"] = (long)counts.Copy.TotalMilliseconds,
            ["check_ms"] = (long)counts.Check.TotalMilliseconds,
        };
        // The gate counters are added only when a gate result is passed.
        if (gate is { } given)
        {
            properties["gate_records"] = given.Counts.Records;
            properties["gate_unknown_fields"] = given.Counts.WithUnknownFields;
            properties["gate_older_encoding"] = given.Counts.OlderEncoding;
            properties["gate_ms"] = (long)given.Across.TotalMilliseconds;
        }
        return properties;
    }

    /// <summary>
    /// Fill the rows from the blobs, record type by record type and chunk by chunk, and verify
    /// every row by reading it back. A blob whose rows read back equal to it is deleted; one
    /// whose rows read back equal only in the fields the accessors know is kept. Returns what
    /// was filled and kept, and how long the part that fills the rows and the part that
    /// verifies them took.
    /// </summary>
    private RowsStepCounts _FillRowsFromBlobs()
    {
        // Times are summed as Stopwatch ticks and converted once at the end. For example,
        // 5,000,000 ticks at a Frequency of 10,000,000 gives 0.5 s.
        long records = 0, deleted = 0, kept = 0, done = 0;
        var copytime = 0L;
        var checktime = 0L;

        foreach (var recordtype in PromotedAccessors.PromotedRecordTypes)
        {
            if (!FillsRowsAtStepTen(recordtype))
                continue;

            var blobtable = PromotedAccessors.BlobTable(recordtype);
            var keycolumn = _KeyColumn(recordtype);
            var blobselect = _SideBlobSelect(recordtype);

            // Counted before this run writes any rows, so records it fills are not included.
            done += _DoneBefore(recordtype);

            byte[] after = null;
            var batch = 0;
            while (true)
            {
                var typed = _TypedTx;
                // Keyset paging: each chunk resumes after the last key of the one before and stops
                // at the first empty chunk. Records deleted from the blob table during a chunk do
                // not shift later pages.
                var keys = typed.TypedKeysCommitted(blobtable, keycolumn, after, MoveBatch);
                if (keys.Count == 0)
                    break;
                after = keys[^1];

                // read and decode the committed blobs of the chunk and write their rows; the
                // chunk is committed before it is read back
                var copystarted = Stopwatch.GetTimestamp();
                var pending = new Dictionary<int, (IMessage Message, byte[] Bytes)>();
                for (var i = 0; i < keys.Count; i++)
                {
                    var rows = typed.QueryRowsCommitted(blobselect, keys[i], 1);
                    // A key whose blob row is gone by the time it is read is skipped and not
                    // counted.
                    if (rows.Count == 0)
                        continue;
                    var blob = (byte[])rows[0][0];
                    var message = DecodeBinaryMessage(ByteBuffer.Get(blob));
                    _RequirePromotedType(recordtype, keys[i], message);

                    // Prefixes the record type to rebuild a full key, because _PutRows expects the
                    // type byte in front of the tail.
                    var tail = new byte[keys[i].Length + 1];
                    tail[0] = recordtype;
                    Array.Copy(keys[i], 0, tail, 1, keys[i].Length);
                    _PutRows(tail, message, blob, true);
                    // Indexed by position in keys, so only the records actually written are read
                    // back.
                    pending[i] = (message, Encode(message));
                }
                // The chunk must be committed before the read-back, since ReadRows sees only
                // committed rows.
                Flush();
                copytime += Stopwatch.GetTimestamp() - copystarted;
                MigrationFault?.Invoke(MigrationPoint.AfterCopyCommit, batch);

                // read the committed rows back and delete the blobs they rebuild
                var checkstarted = Stopwatch.GetTimestamp();
                typed = _TypedTx;
                foreach (var (i, (message, bytes)) in pending)
                {
                    var rebuilt = ReadRows(typed, recordtype, keys[i]);
                    // The read-back hook runs only on rows that were found. A missing record stays
                    // null and is not rebuilt.
                    if (rebuilt != null && ReadBackFault != null)
                        rebuilt = ReadBackFault(recordtype, rebuilt);
                    records++;

                    switch (_DeleteIfRebuilt(recordtype, keys[i], message, bytes, rebuilt))
                    {
                        case BlobVerdict.Deleted:
                            deleted++;
                            break;
                        case BlobVerdict.Kept:
                            kept++;
                            break;
                        default:
                            // Thrown before the check Flush. The chunk's blob deletions stay
                            // uncommitted, and the blob of the failing record is never deleted.
                            throw new InvalidOperationException(
                                $"[music/db] {_StepText}: the rows of record type {recordtype} key " +
                                $"{Convert.ToHexStringLower(keys[i])} do not read back as the record they were written from. " +
                                "Its blob is kept.");
                    }
                }
                Flush();
                checktime += Stopwatch.GetTimestamp() - checkstarted;
                MigrationFault?.Invoke(MigrationPoint.AfterCheckCommit, batch);

                batch++;
            }
        }

        return new RowsStepCounts(
            records, deleted, kept, done,
            TimeSpan.FromSeconds((double)copytime / Stopwatch.Frequency),
            TimeSpan.FromSeconds((double)checktime / Stopwatch.Frequency));
    }

    /// <summary>
    /// The query that reads the side blob of a key.
    /// </summary>
    private static string _SideBlobSelect(byte recordtype) =>
        "SELECT \"Blob\" FROM \"" + PromotedAccessors.BlobTable(recordtype) + "\" WHERE \"" + _KeyColumn(recordtype) + "\" = @pk";

    /// <summary>
    /// The records of a type that already have their rows and no side blob.
    /// </summary>
    private long _DoneBefore(byte recordtype)
    {
        // Counts promoted rows that have no side blob, meaning records whose rows were filled and
        // verified in an earlier run.
        var blobtable = PromotedAccessors.BlobTable(recordtype);
        var keycolumn = _KeyColumn(recordtype);
        var query = "SELECT count(*) FROM \"" + PromotedAccessors.TableName(recordtype) + "\" p " +
            "WHERE NOT EXISTS (SELECT 1 FROM \"" + blobtable + "\" s WHERE s.\"" + keycolumn + "\" = p.\"" + keycolumn + "\")";
        return (long)_TypedTx.QueryRowsCommitted(query, Array.Empty<byte>(), 1)[0][0];
    }

    private BlobVerdict _DeleteIfRebuilt(byte recordtype, byte[] tail, IMessage original, byte[] originalBytes, IMessage rebuilt)
    {
        // Byte-for-byte equality of the re-encoded message proves the rows hold everything, so
        // only then is the blob deleted. If only the known fields match, the blob is kept for the
        // rest.
        if (rebuilt != null && _BytesEqual(Encode(rebuilt), originalBytes))
        {
            _store.DeletePromoted(PromotedAccessors.BlobTable(recordtype), _KeyColumn(recordtype), tail);
            return BlobVerdict.Deleted;
        }
        if (rebuilt is not null && PromotedAccessors.KnownFieldsEqual(recordtype, original, rebuilt))
            return BlobVerdict.Kept;
        return BlobVerdict.NotRebuilt;
    }

    /// <summary>
    /// Copies the encoded bytes out and always releases the pooled buffer, even when the copy
    /// throws.
    /// </summary>
    internal static byte[] Encode(IMessage msg)
    {
        var bb = PELRAVIAMessageHelper.ToByteBuffer(msg);
        try
        {
            return bb.ToArray();
        }
        finally
        {
            bb.Release();
        }
    }

    private static bool _BytesEqual(byte[] a, byte[] b) => a.AsSpan().SequenceEqual(b);
#endregion

    internal IndexStepCounts? IndexStep { get; private set; }
}
