/*
 * Builds a read-only detail snapshot for a library track and keeps in-memory records for non-audio
 * files in a library location. LibraryTrackExtendedInfo does all its work in its constructor,
 * copying values from a LibraryTrack, its lite data and a tag multimap. LibraryAuxFile is filled
 * from AuxFileLiteData through a LibraryMutationEnv. Each load re-keys the library's id index,
 * detaches the record from its folder while it is referenced, and replaces its fields and
 * clumping-invalidation registrations before reattaching. The aux file's interface members read
 * state through Read.
 */
using MessagePack;
using MusicDb;
using Zalsabex.Broker;
using Zalsabex.Broker.Metadata;
using Zalsabex.Concurrency;
using Zalsabex.Core;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.MelveTro;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using System.Collections.Concurrent;
using System.Buffers;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using System.Net.Sockets;
using System.Threading.Channels;

using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.MetadataService2;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music;
using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
using FileFormat = Zalsabex.Broker.Api.FileFormat;

public class LibraryTrackExtendedInfo : ExtendedTrackInfo
{
    public LibraryTrackExtendedInfo(
        LibraryTrack track,
        string display_path,
        string local_path,
        in TrackLiteData data,
        MultiDictionary<string, string> tags
    )
    {
        Track = track;
        ContentSource = track.ContentSource;
        // The track stores its format as a string, which Base.Utils.Parse turns into the
        // FileFormat enum.
        Format = Base.Utils.Parse<FileFormat>(track.FileFormat);
        BitsPerSample = track.BitsPerSample;
        SampleRate = track.SampleRate;
        Channels = track.Channels;
        IsCorrupt = track.IsCorrupt;
        IsLossless = track.IsLossless;
        NormalizationGainDb = track.TrackGain;
        UserVisiblePath = display_path;
        UserVisibleDirectory = data.ClumpingData.ClumpingDirectory;
        // FileTags is created empty and stays empty here; tag values are written only into
        // FileTagsMulti at the end of the constructor.
        FileTags = new Dictionary<string, string>();
        FileTagsMulti = new List<Tuple<string, string>>();
        ImportDate = track.ImportDate;
        FileMetadata = tags.ToFileMetadata();
        FileImages = track
            .Images.Select(x => x)
            .ToDataList<Api.Image>();
        BitRate = track.BitRate;
        MQASampleRate = track.MQASampleRate;
        // A stored time of zero means unknown and becomes null. Any other value is read as
        // DateTime ticks in UTC.
        ModificationTime =
            data.ModificationTime != 0 ? new DateTime(data.ModificationTime, DateTimeKind.Utc) : null;
        CreationTime =
            data.CreationTime != 0 ? new DateTime(data.CreationTime, DateTimeKind.Utc) : null;
        LoudnessRange = track.LoudnessRange;
        // A service link is built only for Tidal and Qobuz tracks, and those branches expect
        // ServiceTrackId to be set. Every other source leaves ViewOnServiceUrl null.
        if (ContentSource == Api.MediaSource.Tidal)
            ViewOnServiceUrl = "https://listen.tidal.com/track/" + TinySooid.Get(track.ServiceTrackId!.Value).StringData;
        else if (ContentSource == Api.MediaSource.Qobuz)
            ViewOnServiceUrl = "https://open.qobuz.com/track/" + TinySooid.Get(track.ServiceTrackId!.Value).StringData;
        
        // Normalization data exists when either gain is known. The peaks are copied as they are
        // and may be null.
        if (track.TrackGain is not null || track.AlbumGain is not null)
        {
            VolumeNormalizationData = new VolumeNormalizationData
            {
                Source = track.VolumeNormalizationDataSource,
                TrackGainDb = track.TrackGain,
                TrackPeakDb = track.TrackPeak,
                AlbumGainDb = track.AlbumGain,
                AlbumPeakDb = track.AlbumPeak
            };
        }
        // PathInfo is set only when there is a display path; local_path may still be null inside
        // it.
        if (display_path is not null)
        {
            PathInfo = new FilePathInfo { UserVisiblePath = display_path, LocalPath = local_path };
        }
        // Each tag key becomes one pair per distinct value. For example, a key holding the values
        // A, A and B yields two pairs: (key, A) and (key, B).
        foreach (var group in tags)
        foreach (var value in group.Distinct())
            FileTagsMulti.Add(Tuple.Create(group.Key, value));
    }

    public TrackLite Track { get; private set; }
    public MediaSource ContentSource { get; private set; }
    public FileFormat Format { get; private set; }
    public string? ViewOnServiceUrl { get; private set; }
    public int? SampleRate { get; private set; }
    public int? BitsPerSample { get; private set; }
    public int? Channels { get; private set; }
    public int? BitRate { get; private set; }

    /// <summary>
    /// Bitrate returns the same value as BitRate.
    /// </summary>
    public int? Bitrate => BitRate;

    public int? MQASampleRate { get; private set; }
    public bool IsCorrupt { get; private set; }
    public bool IsLossless { get; private set; }
    public double? NormalizationGainDb { get; private set; }
    public double? LoudnessRange { get; private set; }
    public string? UserVisiblePath { get; private set; }
    public string? UserVisibleDirectory { get; private set; }
    public DateTime? ImportDate { get; private set; }

    public IDictionary<string, string> FileTags { get; private set; }
    public IList<Tuple<string, string>> FileTagsMulti { get; private set; }
    public FileMetadata FileMetadata { get; private set; }
    public DataList<Broker.Api.Image> FileImages { get; private set; }
    public FilePathInfo? PathInfo { get; private set; }
    public DateTime? ModificationTime { get; private set; }
    public DateTime? CreationTime { get; private set; }

    public VolumeNormalizationData? VolumeNormalizationData { get; private set; }
}

/// <summary>
/// A file that is not an audio file in a location.
/// </summary>
public class LibraryAuxFile : LibraryObject<LibraryAuxFile>, AuxFile, AuxFileBase, FolderItem
{
    /// <summary>
    /// This event is static, so every instance shares it; handlers receive the instance that
    /// changed.
    /// </summary>
    static private readonly Event<Action<AuxFile>> ChangedEvent = new();

    private long _auxfileid;
    private string _clumping_path; // The path beneath location id that uniquely identifies the datafile.
    private long _file_size;
    private long _filekey;
    private DateTime? _mtime;
    private DateTime? _ctime;
    private Guid _locationid;
    private AuxFileType _type;
    private bool _isdeleted;
    private AuxFileImageProperties? _imageprops;
    private AuxFileDocumentProperties? _documentprops;
    /// <summary>
    /// These keys are registered with the library under this object and must be removed before the
    /// list is replaced.
    /// </summary>
    private ShortList<SHA1Hash> _clumping_invalidation;
    private LibraryFolder? _folder;

    /// <summary>
    /// The constructor marks the object dirty with the flag set to true, unlike Load, and then runs
    /// the same _Load path.
    /// </summary>
    public LibraryAuxFile(LibraryMutationEnv env, AuxFileLiteData auxfile)
    {
        env.Dirty(this, true, DirtyFlag.Load);
        _Load(env, auxfile);
    }

    public void Load(LibraryMutationEnv env, AuxFileLiteData auxfile)
    {
        // WriteBarrier is called before any field changes.
        WriteBarrier(false);

        env.Dirty(this, false, DirtyFlag.Load);
        _Load(env, auxfile);
    }

    public override void Dirty(LibraryMutationEnv env)
    {
        env.Dirty(this, false, DirtyFlag.Load);
    }

    /// <summary>
    /// The order matters: folder membership is dropped first, then fields are replaced, and then
    /// membership is restored.
    /// </summary>
    private void _Load(LibraryMutationEnv env, AuxFileLiteData auxfile)
    {
        // When the id differs, the entry under the old id is removed and this object is inserted
        // under the new one. On the constructor path the old id is the default, 0.
        if (auxfile.AuxFileId != _auxfileid)
        {
            env.Library.RemoveAuxFileById(_auxfileid);
            _auxfileid = auxfile.AuxFileId;
            env.Library.InsertAuxFileById(_auxfileid, this);
        }

        // A referenced object detaches from its current folder before _folder is overwritten, so
        // OnDead releases the folder it actually joined.
        if (HasReferences)
        {
            OnDead(env);
        }
        _clumping_path = auxfile.ClumpingPath;
        _file_size = auxfile.FileSize;
        _mtime = auxfile.ModificationTime != 0 ? new DateTime(auxfile.ModificationTime, DateTimeKind.Utc) : null;
        _ctime = auxfile.CreationTime != 0 ? new DateTime(auxfile.CreationTime, DateTimeKind.Utc) : null;
        _locationid = auxfile.StorageBackendId;
        _filekey = auxfile.FileKey;
        _isdeleted = auxfile.IsDeleted;
        _type = auxfile.Type;
        _imageprops = auxfile.ImageProperties;
        _documentprops = auxfile.DocumentProperties;
        // The folder is looked up from the location and the directory part of the clumping path,
        // and it may be null.
        _folder = env.Library.GetFolder(new() { LocationId = _locationid, RelativePath = FolderUtils.GetDirectoryName(_clumping_path) });
        // Old invalidation keys are unregistered before the new set is registered, so a key
        // present in both is removed and then added again.
        foreach (SHA1Hash hash in _clumping_invalidation)
            env.Library.RemoveClumpingInvalidation(hash, this);
        _clumping_invalidation = auxfile.ClumpingInvalidationKeys.ToShortList();
        foreach (SHA1Hash hash in _clumping_invalidation)
            env.Library.AddClumpingInvalidation(hash, this);

        // Reattaching to the newly resolved folder mirrors the earlier OnDead call.
        if (HasReferences)
        {
            OnAlive(env);
        }

        env.Dirty(this, false, DirtyFlag.Load);
    }

    /// <summary>
    /// OnAlive retains the folder and lists this item in it, and OnDead undoes both; the two calls
    /// must stay paired.
    /// </summary>
    public override void OnAlive(LibraryMutationEnv env)
    {
        if (_folder is not null)
        {
            env.Retain(_folder);
            _folder.AddItem(this);
        }
    }

    public override void OnDead(LibraryMutationEnv env)
    {
        if (_folder is not null)
        {
            env.Release(_folder);
            _folder.RemoveItem(this);
        }
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the folder reference, the property
    /// objects and the key list.
    /// </summary>
    protected override LibraryAuxFile Copy()
    {
        return (LibraryAuxFile)MemberwiseClone();
    }

    public override void OnCompute(LibraryMutationEnv env)
    {
        WriteBarrier(false);
    }

    /// <summary>
    /// Delete removes only the id-index entry; this method leaves folder membership and
    /// invalidation keys untouched.
    /// </summary>
    public void Delete(LibraryMutationEnv env)
    {
        env.Library.RemoveAuxFileById(_auxfileid);
    }

    public long AuxFileId => _auxfileid;
    public string RelativePath => _clumping_path;
    public long FileSize => _file_size;
    public long FileKey => _filekey;
    public DateTime? ModificationTime => _mtime;
    public DateTime? CreationTime => _ctime;
    public Guid LocationId => _locationid;
    public AuxFileType Type => _type;
    public bool IsDeleted => _isdeleted;
    public AuxFileImageProperties? ImageProperties => _imageprops;
    public AuxFileDocumentProperties? DocumentProperties => _documentprops;
    public ShortList<SHA1Hash> ClumpingInvalidationKeys => _clumping_invalidation;
    public LibraryFolder? Folder => _folder;
    /// <summary>
    /// Aux files expose no URL, title or subtitle.
    /// </summary>
    public string? Url => null;
    public string? Title => null;
    public string? Subtitle => null;

    public override string ToString()
    {
        return "LibraryAuxFile[" + _auxfileid + ", " + _clumping_path + "]";
    }

    // <AuxFileBase>
    long AuxFileBase.AuxFileId => _auxfileid;
    /// <summary>
    /// Every aux file reports the broker from Modules.Core.Api rather than one held by the
    /// instance.
    /// </summary>
    Broker.Api.Broker AuxFileBase.Broker => Modules.Core.Api;

    MediaSource AuxFileBase.Source => MediaSource.Library;
    /// <summary>
    /// These interface members go through Read instead of the fields directly.
    /// </summary>
    DateTime? AuxFile.CreationTime => Read(self => self.CreationTime);
    /// <summary>
    /// The type is reported as its enum name in lowercase.
    /// </summary>
    string AuxFile.Type => Read(self => self.Type.ToString().ToLowerInvariant());
    long? AuxFile.FileKey => Read(self => self.FileKey);
    /// <summary>
    /// ImageProperties is converted to the API type with ToApi.
    /// </summary>
    Api.AuxFileImageProperties? AuxFile.ImageProperties => Read(self => self.ImageProperties.ToApi());
    Api.AuxFileDocumentProperties? AuxFile.DocumentProperties => Read(self => self.DocumentProperties.ToApi());

    // </AuxFileBase>

    // <FolderItem>
    string FolderItem.PathName => Read(self => FolderUtils.GetFileName(self._clumping_path));
    long? FolderItem.FileSize => Read(self => self.FileSize);
    /// <summary>
    /// An aux file always reports zero tracks to its folder.
    /// </summary>
    int? FolderItem.TrackCount => 0;
    DateTime? FolderItem.ModificationTime => Read(self => self.ModificationTime);
    /// <summary>
    /// The folder's added time is the file's creation time.
    /// </summary>
    DateTime? FolderItem.AddedTime => Read(self => self.CreationTime);
    /// <summary>
    /// A content location is the location id paired with the clumping path.
    /// </summary>
    ContentLocation FolderItem.ContentLocation => Read(self => new ContentLocation(self.LocationId, self.RelativePath));
    // </FolderItem>

    public override void OnChanged() { FireEvent(ChangedEvent, h => h(this)); }
    /// <summary>
    /// Handlers are stored in the shared static event, and OnChanged fires that event with this
    /// instance.
    /// </summary>
    public event Action<AuxFile> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
}
