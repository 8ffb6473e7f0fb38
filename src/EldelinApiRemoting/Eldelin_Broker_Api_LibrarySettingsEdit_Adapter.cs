/*
 * Translates LibrarySettingsEdit objects to and from a tagged binary record for the broker
 * remoting layer. Serialize writes a flex-int id from 1 to 41 followed by the value for each
 * setting that is set, and ends with a 0 id. Populate walks such a record, resolves each id
 * through the supplied PropertyMapping table and assigns the property chosen by its LocalId, until
 * it reads the 0. Create supplies the empty instance that Populate then fills. Bind and Unbind do
 * nothing, and Call rejects every method call, so the adapter only carries data.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Implements ITypeAdapter for this one settings type; apart from the context it keeps no fields,
/// so no per-object state lives in the adapter.
/// </summary>
public class Eldelin_Broker_Api_LibrarySettingsEdit_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    /// <summary>
    /// Only stores the context; no other setup is done, so the adapter is usable as soon as it is
    /// constructed.
    /// </summary>
    public Eldelin_Broker_Api_LibrarySettingsEdit_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The oid argument is not used; each call returns a new, separate LibrarySettingsEdit for
    /// Populate to fill.
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.LibrarySettingsEdit();
    }

    /// <summary>
    /// Reads (id, value) pairs from r starting at pos and leaves pos just past the terminating 0,
    /// so the caller can go on reading whatever follows this record. Only ids present in the data
    /// are assigned; any property the record does not mention keeps the value it already had on o.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var o = (Zalsabex.Broker.Api.LibrarySettingsEdit)obj;
        int idx;
        // A 0 id ends the record, and since 0 stops the loop, props[0] is never looked up here. An
        // empty record is a single 0 and leaves o unchanged.
        while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire id indexes the PropertyMapping table, and the mapping's LocalId, not the
            // wire id itself, picks the property; an id outside the array's bounds throws
            // IndexOutOfRangeException.
            var prop = props[idx];
            // Each case must read with the same helper that Serialize uses to write that id:
            // ReadString for 8, 23 to 29, 40 and 41, and ReadOptionalBoolean for all the others. A
            // mismatch would leave pos in the wrong place and corrupt every later field.
            switch (prop.LocalId) {
            case 1 : o.UseMetadataGenres = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 2 : o.UseLocalGenres = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 3 : o.AlbumPreferLocalTitle = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 4 : o.AlbumPreferLocalOriginalReleaseDate = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 5 : o.AlbumPreferLocalReleaseDate = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 6 : o.AlbumPreferLocalIsCompilation = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 7 : o.AlbumPreferLocalLabels = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 8 : o.AlbumPreferLocalMainImage = RemotingUtils.ReadString(r, ref pos); break;
            case 9 : o.AlbumPreferLocalProductCode = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 10 : o.AlbumPreferLocalCatalogNumber = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 11 : o.AlbumPreferLocalCountry = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 12 : o.AlbumPreferLocalPerformedBy = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 13 : o.AlbumPreferLocalPerformanceGrouping = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 14 : o.TrackPreferLocalTitle = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 15 : o.TrackPreferLocalIsLive = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 16 : o.TrackPreferLocalLyrics = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 17 : o.TrackPreferLocalLRC = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 18 : o.TrackPreferLocalTrackNumber = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 19 : o.TrackPreferLocalMediaNumber = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 20 : o.TrackPreferLocalPerformanceLocation = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 21 : o.TrackPreferLocalPerformanceStartDate = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 22 : o.TrackPreferLocalPerformanceEndDate = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 23 : o.TrackPreferLocalMainPerformerCredits = RemotingUtils.ReadString(r, ref pos); break;
            case 24 : o.TrackPreferLocalComposerCredits = RemotingUtils.ReadString(r, ref pos); break;
            case 25 : o.TrackPreferLocalProductionCredits = RemotingUtils.ReadString(r, ref pos); break;
            case 26 : o.TrackPreferLocalPerformerCredits = RemotingUtils.ReadString(r, ref pos); break;
            case 27 : o.TrackPreferLocalEnsembleCredits = RemotingUtils.ReadString(r, ref pos); break;
            case 28 : o.TrackPreferLocalConductorCredits = RemotingUtils.ReadString(r, ref pos); break;
            case 29 : o.TrackImportDateBehavior = RemotingUtils.ReadString(r, ref pos); break;
            case 30 : o.TrackImportDateUseImportDateTag = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 31 : o.TrackUseReplayGainTags = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 32 : o.TrackPreferReplayGainTags = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 33 : o.AlbumVersionSupportsParens = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 34 : o.AlbumVersionSupportsBrackets = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 35 : o.AlbumVersionSupportsBraces = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 36 : o.AlbumVersionSupportsAngles = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 37 : o.AlbumVersionExtractFromAlbumTitleTag = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 38 : o.AlbumVersionExtractFromVersionTag = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 39 : o.AlbumVersionExtractFromPaths = RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
            case 40 : o.ArtistTagDelimiters = RemotingUtils.ReadString(r, ref pos); break;
            case 41 : o.GenreTagDelimiters = RemotingUtils.ReadString(r, ref pos); break;
            // Unknown LocalIds are passed to the mapping's Skip, which must advance pos past the
            // value so the next read lands on an id; this lets a record carry properties this
            // adapter has no case for.
            default : prop.Skip(r, ref pos); break;
            }
        }
    }

    /// <summary>
    /// Writes only the properties that hold a value, each as its id and then its value, in
    /// ascending id order, and always ends with a 0. For example, an edit where only UseLocalGenres
    /// is true and GenreTagDelimiters is set writes id 2, the boolean, id 41, the string, then 0,
    /// and Populate reading it back assigns just those two properties.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var o = (Zalsabex.Broker.Api.LibrarySettingsEdit)obj;
        // Nullable booleans are tested with HasValue, so a null setting produces no bytes at all,
        // and Populate on the receiving side leaves that property as it was.
        if (o.UseMetadataGenres.HasValue) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(o.UseMetadataGenres, stream);
        }
        if (o.UseLocalGenres.HasValue) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalBoolean(o.UseLocalGenres, stream);
        }
        if (o.AlbumPreferLocalTitle.HasValue) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalTitle, stream);
        }
        if (o.AlbumPreferLocalOriginalReleaseDate.HasValue) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalOriginalReleaseDate, stream);
        }
        if (o.AlbumPreferLocalReleaseDate.HasValue) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalReleaseDate, stream);
        }
        if (o.AlbumPreferLocalIsCompilation.HasValue) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalIsCompilation, stream);
        }
        if (o.AlbumPreferLocalLabels.HasValue) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalLabels, stream);
        }
        // String settings are left out only when null; any non-null string is written, including
        // one with no characters.
        if (o.AlbumPreferLocalMainImage != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(o.AlbumPreferLocalMainImage, stream);
        }
        if (o.AlbumPreferLocalProductCode.HasValue) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalProductCode, stream);
        }
        if (o.AlbumPreferLocalCatalogNumber.HasValue) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalCatalogNumber, stream);
        }
        if (o.AlbumPreferLocalCountry.HasValue) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalCountry, stream);
        }
        if (o.AlbumPreferLocalPerformedBy.HasValue) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalPerformedBy, stream);
        }
        if (o.AlbumPreferLocalPerformanceGrouping.HasValue) {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumPreferLocalPerformanceGrouping, stream);
        }
        if (o.TrackPreferLocalTitle.HasValue) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalTitle, stream);
        }
        if (o.TrackPreferLocalIsLive.HasValue) {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalIsLive, stream);
        }
        if (o.TrackPreferLocalLyrics.HasValue) {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalLyrics, stream);
        }
        if (o.TrackPreferLocalLRC.HasValue) {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalLRC, stream);
        }
        if (o.TrackPreferLocalTrackNumber.HasValue) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalTrackNumber, stream);
        }
        if (o.TrackPreferLocalMediaNumber.HasValue) {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalMediaNumber, stream);
        }
        if (o.TrackPreferLocalPerformanceLocation.HasValue) {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalPerformanceLocation, stream);
        }
        if (o.TrackPreferLocalPerformanceStartDate.HasValue) {
            RemotingUtils.WriteFlexInt(21, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalPerformanceStartDate, stream);
        }
        if (o.TrackPreferLocalPerformanceEndDate.HasValue) {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferLocalPerformanceEndDate, stream);
        }
        if (o.TrackPreferLocalMainPerformerCredits != null) {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteString(o.TrackPreferLocalMainPerformerCredits, stream);
        }
        if (o.TrackPreferLocalComposerCredits != null) {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteString(o.TrackPreferLocalComposerCredits, stream);
        }
        if (o.TrackPreferLocalProductionCredits != null) {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteString(o.TrackPreferLocalProductionCredits, stream);
        }
        if (o.TrackPreferLocalPerformerCredits != null) {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteString(o.TrackPreferLocalPerformerCredits, stream);
        }
        if (o.TrackPreferLocalEnsembleCredits != null) {
            RemotingUtils.WriteFlexInt(27, stream);
            RemotingUtils.WriteString(o.TrackPreferLocalEnsembleCredits, stream);
        }
        if (o.TrackPreferLocalConductorCredits != null) {
            RemotingUtils.WriteFlexInt(28, stream);
            RemotingUtils.WriteString(o.TrackPreferLocalConductorCredits, stream);
        }
        if (o.TrackImportDateBehavior != null) {
            RemotingUtils.WriteFlexInt(29, stream);
            RemotingUtils.WriteString(o.TrackImportDateBehavior, stream);
        }
        if (o.TrackImportDateUseImportDateTag.HasValue) {
            RemotingUtils.WriteFlexInt(30, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackImportDateUseImportDateTag, stream);
        }
        if (o.TrackUseReplayGainTags.HasValue) {
            RemotingUtils.WriteFlexInt(31, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackUseReplayGainTags, stream);
        }
        if (o.TrackPreferReplayGainTags.HasValue) {
            RemotingUtils.WriteFlexInt(32, stream);
            RemotingUtils.WriteOptionalBoolean(o.TrackPreferReplayGainTags, stream);
        }
        if (o.AlbumVersionSupportsParens.HasValue) {
            RemotingUtils.WriteFlexInt(33, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionSupportsParens, stream);
        }
        if (o.AlbumVersionSupportsBrackets.HasValue) {
            RemotingUtils.WriteFlexInt(34, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionSupportsBrackets, stream);
        }
        if (o.AlbumVersionSupportsBraces.HasValue) {
            RemotingUtils.WriteFlexInt(35, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionSupportsBraces, stream);
        }
        if (o.AlbumVersionSupportsAngles.HasValue) {
            RemotingUtils.WriteFlexInt(36, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionSupportsAngles, stream);
        }
        if (o.AlbumVersionExtractFromAlbumTitleTag.HasValue) {
            RemotingUtils.WriteFlexInt(37, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionExtractFromAlbumTitleTag, stream);
        }
        if (o.AlbumVersionExtractFromVersionTag.HasValue) {
            RemotingUtils.WriteFlexInt(38, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionExtractFromVersionTag, stream);
        }
        if (o.AlbumVersionExtractFromPaths.HasValue) {
            RemotingUtils.WriteFlexInt(39, stream);
            RemotingUtils.WriteOptionalBoolean(o.AlbumVersionExtractFromPaths, stream);
        }
        if (o.ArtistTagDelimiters != null) {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteString(o.ArtistTagDelimiters, stream);
        }
        if (o.GenreTagDelimiters != null) {
            RemotingUtils.WriteFlexInt(41, stream);
            RemotingUtils.WriteString(o.GenreTagDelimiters, stream);
        }
        // The 0 id terminates the record. Populate's loop stops only on it, so without it the
        // reader would go on into whatever bytes follow.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind have empty bodies, so attaching or detaching an object through this adapter
    /// has no effect on it.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Every method id is answered at once with Status.NotSupported through the callback. Neither
    /// args nor pos is read, so pos stays where the caller left it.
    /// </summary>
    public void Call(object obj, Int32 methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result(Base.Status.NotSupported);
    }
}
