/*
 * Converts untyped values passed in as object into typed CLR values through three families of
 * static helpers. Each helper takes a Zendazo.Runtime.Binding plus an object and returns object.
 * The BoxNullable helpers cast the value to one nullable type and let null through. The Create
 * helpers wrap a ZendazoList or ZendazoMap in a typed IList_Adapter or IDictionary_Adapter and
 * pass the binding along with it. The Copy helpers copy an object[] element by element into a new
 * array of a fixed element type. The class has no fields, so calls share no state and can happen
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

/// <summary>
/// Every helper has the same shape: a Binding parameter marked with the InteropServices In
/// attribute, an untyped object, and an object result. Because of this, any of them fits one
/// delegate signature whatever type it produces.
/// </summary>
public static class CreateHelpers
{
    /// <summary>
    /// Unboxes arg1 as double?. A boxed 2.5 comes back as a box holding 2.5. A boxed int 2 throws
    /// InvalidCastException, because unboxing checks the exact type and does no numeric widening.
    /// </summary>
    public static object BoxNullableDouble([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        // Null is answered with null before any cast is tried.
        if (arg1==null) {
            return null;
        }
        // Converting the double? back to object boxes the plain double inside it, so callers get a
        // boxed double, never a boxed Nullable<double>.
        return (double?)arg1;
    }
    /// <summary>
    /// Same null check and cast as BoxNullableDouble, here for Padding?. A non-null value of an
    /// unrelated type throws InvalidCastException at the cast.
    /// </summary>
    public static object BoxNullablePadding([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (Padding?)arg1;
    }
    /// <summary>
    /// Needs a boxed int. A boxed long 5L or a boxed short throws InvalidCastException, even though
    /// both values would fit in an int.
    /// </summary>
    public static object BoxNullableInt([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (int?)arg1;
    }
    /// <summary>
    /// Same pattern for Point?: null returns null, and a value of an unrelated type fails at the
    /// cast with InvalidCastException.
    /// </summary>
    public static object BoxNullablePoint([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (Point?)arg1;
    }
    /// <summary>
    /// Accepts only a boxed bool. A boxed int 1 is not read as true; it throws
    /// InvalidCastException.
    /// </summary>
    public static object BoxNullableBool([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (bool?)arg1;
    }
    /// <summary>
    /// A boxed Guid passes. A string holding a Guid's text is not parsed and throws
    /// InvalidCastException.
    /// </summary>
    public static object BoxNullableGuid([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (Guid?)arg1;
    }
    /// <summary>
    /// Null returns null; a non-null value is cast to MediaSource? and must already be of that
    /// type.
    /// </summary>
    public static object BoxNullableMediaSource([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (MediaSource?)arg1;
    }
    /// <summary>
    /// A boxed int 7 throws InvalidCastException here, because unboxing to long? demands a boxed
    /// long such as 7L.
    /// </summary>
    public static object BoxNullableLong([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (long?)arg1;
    }
    /// <summary>
    /// Same null check and cast, for DiscLinkSource?. The cast performs no conversion from other
    /// types.
    /// </summary>
    public static object BoxNullableDiscLinkSource([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (DiscLinkSource?)arg1;
    }
    /// <summary>
    /// A boxed DateTime passes through. A string date or a long tick count throws
    /// InvalidCastException, because the cast does no parsing or conversion.
    /// </summary>
    public static object BoxNullableDateTime([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (DateTime?)arg1;
    }
    /// <summary>
    /// Null returns null; otherwise arg1 must already be a ReleaseMediaFormat for the cast to
    /// succeed.
    /// </summary>
    public static object BoxNullableReleaseMediaFormat([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (ReleaseMediaFormat?)arg1;
    }
    /// <summary>
    /// Same pattern for Sooid?. Compare CreateSooidList below, which wraps a whole list of this
    /// type instead of one value.
    /// </summary>
    public static object BoxNullableSooid([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (Sooid?)arg1;
    }
    /// <summary>
    /// Null returns null; a value that is not a PerformerType throws InvalidCastException at the
    /// cast.
    /// </summary>
    public static object BoxNullablePerformerType([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (PerformerType?)arg1;
    }
    /// <summary>
    /// Same null check and cast, for AlbumType?.
    /// </summary>
    public static object BoxNullableAlbumType([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (AlbumType?)arg1;
    }
    /// <summary>
    /// Same null check and cast, for ImageSize?. A value of an unrelated type throws
    /// InvalidCastException.
    /// </summary>
    public static object BoxNullableImageSize([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (ImageSize?)arg1;
    }
    /// <summary>
    /// Same null check and cast, for FileFormat?, the last of the nullable boxing helpers.
    /// </summary>
    public static object BoxNullableFileFormat([In] Zendazo.Runtime.Binding inval, object arg1)
    {
        if (arg1==null) {
            return null;
        }
        return (FileFormat?)arg1;
    }
    public static object CreateObjectList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // The cast to ZendazoList throws InvalidCastException for any non-null value of another type.
        // A null value passes the cast and reaches the adapter constructor as null. The element
        // type argument only types the adapter; the cast itself does not inspect the elements.
        return new IList_Adapter<object>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// Adapter typed to TransportItem. CreateTransportItemList2 builds the identical adapter type,
    /// so either gives an equivalent wrapper for the same list.
    /// </summary>
    public static object CreateTransportItemList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TransportItem>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// Typed to int, a value type. CreateIntList2 constructs the identical
    /// IList_Adapter&lt;int&gt;.
    /// </summary>
    public static object CreateIntList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<int>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// Typed to TrackBase. CreateTrackBaseList2 builds the same adapter type.
    /// </summary>
    public static object CreateTrackBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TrackBase>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// Typed to PlaylistItem. CreatePlaylistItemList2 builds the same adapter type.
    /// </summary>
    public static object CreatePlaylistItemList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PlaylistItem>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// The element type is string; as with every list helper, the binding and the cast list go to
    /// the adapter together.
    /// </summary>
    public static object CreateStringList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<string>(list, (ZendazoList)arg1);
    }
    public static object CreateGenreMappingInfoList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<GenreMappingInfo>(list, (ZendazoList)arg1);
    }
    public static object CreatePerformerMappingInfoList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PerformerMappingInfo>(list, (ZendazoList)arg1);
    }
    public static object CreateWorkMappingInfoList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<WorkMappingInfo>(list, (ZendazoList)arg1);
    }
    public static object CreatePerformerLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PerformerLite>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<AlbumLite>(list, (ZendazoList)arg1);
    }
    public static object CreateTrackLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TrackLite>(list, (ZendazoList)arg1);
    }
    public static object CreatePlaylistList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Playlist>(list, (ZendazoList)arg1);
    }
    public static object CreateZenvenexArtistList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<ZenvenexArtist>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// Same construction as CreateIntList. Editing one of the two leaves the other unchanged, so
    /// keep them in step if both must behave alike.
    /// </summary>
    public static object CreateIntList2([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<int>(list, (ZendazoList)arg1);
    }
    public static object CreateLRCLineList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<LRCLine>(list, (ZendazoList)arg1);
    }
    public static object CreateDspConfigItemList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<DspConfigItem>(list, (ZendazoList)arg1);
    }
    public static object CreateConvolutionFilterParseErrorList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<ConvolutionFilterParseError>(list, (ZendazoList)arg1);
    }
    public static object CreatePEQFilterList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PEQFilter>(list, (ZendazoList)arg1);
    }
    public static object CreatePEQRemixRuleList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PEQRemixRule>(list, (ZendazoList)arg1);
    }
    public static object CreateExternalSourceControlList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<ExternalSourceControl>(list, (ZendazoList)arg1);
    }
    public static object CreateDsdStrategyList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<DsdStrategy>(list, (ZendazoList)arg1);
    }
    public static object CreateTrackWrapForMergeList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.TrackWrapForMerge>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// The element type is Tuple&lt;string, string&gt;, so the adapter exposes each entry as a pair
    /// read through Item1 and Item2.
    /// </summary>
    public static object CreateStringPairList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Tuple<string, string>>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<AlbumBase>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumizerTrackList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.AlbumizerTrack>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumizerDiscList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.AlbumizerDisc>(list, (ZendazoList)arg1);
    }
    public static object CreateTrackBaseList2([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TrackBase>(list, (ZendazoList)arg1);
    }
    public static object CreateTagItemList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TagItem>(list, (ZendazoList)arg1);
    }
    public static object CreateTagItemElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // The element type is the nested Element of Browser<TagItem, TagItemFocus>. This adapter
        // and CreateTagItemList therefore wrap lists of different element types.
        return new IList_Adapter<Zalsabex.Client.Models.Browser<TagItem, Zalsabex.Client.Models.TagItemFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumLiteVersionsList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<AlbumLiteVersions>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumLiteVersionsElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // Element of Browser<AlbumLiteVersions, AlbumFocus>. AlbumFocus is also the focus type in
        // CreateAlbumElementList, but the item types differ, so the Element types differ too.
        return new IList_Adapter<Zalsabex.Client.Models.Browser<AlbumLiteVersions, Zalsabex.Client.Models.AlbumFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateWorkLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<WorkLite>(list, (ZendazoList)arg1);
    }
    public static object CreatePerformerWorkElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<WorkLite, Zalsabex.Client.Models.PerformerWorkFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreatePerformanceBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PerformanceBase>(list, (ZendazoList)arg1);
    }
    public static object CreatePerformerBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PerformerBase>(list, (ZendazoList)arg1);
    }
    public static object CreateLongList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<long>(list, (ZendazoList)arg1);
    }
    public static object CreateEndpointList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Endpoint>(list, (ZendazoList)arg1);
    }
    public static object CreateMixList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Mix>(list, (ZendazoList)arg1);
    }
    public static object CreateWorkBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<WorkBase>(list, (ZendazoList)arg1);
    }
    public static object CreateMixItemList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<MixItem>(list, (ZendazoList)arg1);
    }
    public static object CreatePlaylistItemBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PlaylistItemBase>(list, (ZendazoList)arg1);
    }
    public static object CreatePlaylistItemList2([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PlaylistItem>(list, (ZendazoList)arg1);
    }
    public static object CreateTagBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TagBase>(list, (ZendazoList)arg1);
    }
    public static object CreateTransportItemList2([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TransportItem>(list, (ZendazoList)arg1);
    }
    public static object CreateSwimWorkDescriptionList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<SwimWorkDescription>(list, (ZendazoList)arg1);
    }
    public static object CreateSwimTrackDescriptionList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<SwimTrackDescription>(list, (ZendazoList)arg1);
    }
    public static object CreateSwimPerformanceDescriptionList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<SwimPerformanceDescription>(list, (ZendazoList)arg1);
    }
    public static object CreateSwimAlbumDescriptionList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<SwimAlbumDescription>(list, (ZendazoList)arg1);
    }
    public static object CreateTransportItemElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // Closes Browser over TransportItem with object as the second type argument. Every other
        // Element list here uses a specific focus type, so this Element type matches none of them.
        return new IList_Adapter<Zalsabex.Client.Models.Browser<TransportItem, object>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateImportFileList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.ImportFile>(list, (ZendazoList)arg1);
    }
    public static object CreateTagLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TagLite>(list, (ZendazoList)arg1);
    }
    public static object CreateGenreLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<GenreLite>(list, (ZendazoList)arg1);
    }
    public static object CreateBrowserGenreList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<BrowserGenre>(list, (ZendazoList)arg1);
    }
    public static object CreateTagRetList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<TagRet>(list, (ZendazoList)arg1);
    }
    public static object CreateCreditRoleLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<CreditRoleLite>(list, (ZendazoList)arg1);
    }
    public static object CreateCreditRoleElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<CreditRoleLite, Zalsabex.Client.Models.CreditRoleFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateLabelLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<LabelLite>(list, (ZendazoList)arg1);
    }
    public static object CreateLabelElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<LabelLite, Zalsabex.Client.Models.LabelFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreatePlaceLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<PlaceLite>(list, (ZendazoList)arg1);
    }
    public static object CreatePlaceElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<PlaceLite, Zalsabex.Client.Models.PlaceFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateCountryLiteList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<CountryLite>(list, (ZendazoList)arg1);
    }
    public static object CreateCountryElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<CountryLite, Zalsabex.Client.Models.CountryFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateChannelList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Channel>(list, (ZendazoList)arg1);
    }
    public static object CreateChannelElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<Channel, Zalsabex.Client.Models.ChannelFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateTagList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Tag>(list, (ZendazoList)arg1);
    }
    public static object CreateTagElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<Tag, Zalsabex.Client.Models.TagFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateGenreElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<GenreLite, Zalsabex.Client.Models.GenreFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateHistoryPlayList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<HistoryPlay>(list, (ZendazoList)arg1);
    }
    public static object CreateHistoryPlayElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<HistoryPlay, Zalsabex.Client.Models.HistoryFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateGenreHistogramList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // The element type is HistogramItem<GenreLite>, a generic item closed over GenreLite
        // rather than GenreLite itself.
        return new IList_Adapter<HistogramItem<GenreLite>>(list, (ZendazoList)arg1);
    }
    public static object CreateTrackElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<TrackLite, Zalsabex.Client.Models.TrackFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateAlbumElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<AlbumLite, Zalsabex.Client.Models.AlbumFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateWorkElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<WorkLite, Zalsabex.Client.Models.WorkFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreatePerformerElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<PerformerLite, Zalsabex.Client.Models.PerformerFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateFileSystemEntryList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<FileSystemEntry>(list, (ZendazoList)arg1);
    }
    public static object CreateImageList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // Image is written fully qualified, so the element type binds to Zalsabex.Broker.Api.Image
        // even if another Image is in scope.
        return new IList_Adapter<Zalsabex.Broker.Api.Image>(list, (ZendazoList)arg1);
    }
    public static object CreateDiscEditUnitList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.DiscEditUnit>(list, (ZendazoList)arg1);
    }
    public static object CreateCreditList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Credit>(list, (ZendazoList)arg1);
    }
    public static object CreateVendorList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Vendor>(list, (ZendazoList)arg1);
    }
    public static object CreateSooidList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Sooid>(list, (ZendazoList)arg1);
    }
    public static object CreateQobuzGenreList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<QobuzGenre>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// Same construction as CreateObjectList, producing an IList_Adapter&lt;object&gt;.
    /// </summary>
    public static object CreateObjectList2([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<object>(list, (ZendazoList)arg1);
    }
    public static object CreateHistoryPlayBaseList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<HistoryPlayBase>(list, (ZendazoList)arg1);
    }
    public static object CreateDeletePreviewList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<DeletePreview>(list, (ZendazoList)arg1);
    }
    public static object CreateListenLaterItemList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<ListenLaterItem>(list, (ZendazoList)arg1);
    }
    public static object CreateMediaSourceList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<MediaSource>(list, (ZendazoList)arg1);
    }
    public static object CreateDropGapTrackList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<DropGapTrack>(list, (ZendazoList)arg1);
    }
    public static object CreateInstrumentationElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<InstrumentationElement>(list, (ZendazoList)arg1);
    }
    public static object CreateGenreFocusUnitList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.GenreFocusUnit>(list, (ZendazoList)arg1);
    }
    public static object CreateLocationFocusUnitList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.LocationFocusUnit>(list, (ZendazoList)arg1);
    }
    public static object CreateLabelFocusUnitList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.LabelFocusUnit>(list, (ZendazoList)arg1);
    }
    public static object CreateTagFocusUnitList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.TagFocusUnit>(list, (ZendazoList)arg1);
    }
    public static object CreatePlaylistItemElementList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Zalsabex.Client.Models.Browser<PlaylistItem, Zalsabex.Client.Models.PlaylistItemFocus>.Element>(list, (ZendazoList)arg1);
    }
    public static object CreateChannelStreamList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<ChannelStream>(list, (ZendazoList)arg1);
    }
    public static object CreateRadioCategoryList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<RadioCategory>(list, (ZendazoList)arg1);
    }
    public static object CreateContentLocationList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<ContentLocation>(list, (ZendazoList)arg1);
    }
    public static object CreateRectList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        // Rect and Rectangle, in the next helper, are separate element types, so their adapters
        // are not interchangeable.
        return new IList_Adapter<Rect>(list, (ZendazoList)arg1);
    }
    public static object CreateRectangleList([In] Zendazo.Runtime.Binding list, object arg1)
    {
        return new IList_Adapter<Rectangle>(list, (ZendazoList)arg1);
    }
    /// <summary>
    /// The Create*Map helpers mirror the list helpers for ZendazoMap. Any non-null value that is not a
    /// ZendazoMap throws InvalidCastException at the cast.
    /// </summary>
    public static object CreateStringImageMap([In] Zendazo.Runtime.Binding map, object arg1)
    {
        // A null arg1 passes the cast and reaches the adapter constructor as null. Keys are typed
        // string and values Zalsabex.Broker.Api.Image.
        return new IDictionary_Adapter<string, Zalsabex.Broker.Api.Image>(map, (ZendazoMap)arg1);
    }
    public static object CreateStringObjectMap([In] Zendazo.Runtime.Binding map, object arg1)
    {
        // Values are typed object, so the adapter places no type constraint on map values beyond
        // the cast to ZendazoMap.
        return new IDictionary_Adapter<string, object>(map, (ZendazoMap)arg1);
    }
    public static object CreateStringStringMap([In] Zendazo.Runtime.Binding map, object arg1)
    {
        // Both keys and values are typed string.
        return new IDictionary_Adapter<string, string>(map, (ZendazoMap)arg1);
    }
    /// <summary>
    /// Copies an object[] into a new string[] of the same length. By array covariance the cast also
    /// accepts any reference-type array, such as string[]. A null arg1 passes the cast and throws
    /// NullReferenceException when Length is read.
    /// </summary>
    public static object CopyStringArray([In] Zendazo.Runtime.Binding arr, object arg1)
    {
        // n comes from the source length, so the copy spans every element, and an empty source
        // gives an empty string[].
        int n = ((object[])arg1).Length;
        var __ret = new string[n];
        // Array.Copy casts each element to string. A non-string element such as a boxed 3 makes it
        // throw InvalidCastException, while null elements copy as null.
        Array.Copy((object[])arg1, (Array)__ret, n);
        return __ret;
    }
    /// <summary>
    /// Returns a new object[] holding the same references as the source, a shallow copy. Replacing
    /// a slot in one array leaves the other as it was, but changes made inside a shared element
    /// show through both.
    /// </summary>
    public static object CopyObjectArray([In] Zendazo.Runtime.Binding arr, object arg1)
    {
        int n = ((object[])arg1).Length;
        var __ret = new object[n];
        Array.Copy((object[])arg1, (Array)__ret, n);
        return __ret;
    }
    public static object CopyDoubleArray([In] Zendazo.Runtime.Binding arr, object arg1)
    {
        // A double[] argument is not an object[], so it fails this cast with InvalidCastException;
        // the source must be an object array of boxed values.
        int n = ((object[])arg1).Length;
        var __ret = new double[n];
        // Array.Copy unboxes each element into the double array: {1.5, 2.0} gives n = 2 and a
        // double[] holding 1.5 and 2.0. An element that does not unbox to double makes the copy
        // throw.
        Array.Copy((object[])arg1, (Array)__ret, n);
        return __ret;
    }
    /// <summary>
    /// Copies references to the lists, not their contents, so each List&lt;long&gt; in the result
    /// is the same instance found in the source. Elements must be List&lt;long&gt; or null.
    /// </summary>
    public static object CopyLongListArray([In] Zendazo.Runtime.Binding arr, object arg1)
    {
        int n = ((object[])arg1).Length;
        var __ret = new List<long>[n];
        // The destination element type is List<long>, so Array.Copy casts each element down to it,
        // and a slot holding any other object throws InvalidCastException.
        Array.Copy((object[])arg1, (Array)__ret, n);
        return __ret;
    }
    /// <summary>
    /// Each element is unboxed into the new byte array. For a source of {(byte)1, (byte)255}, n is
    /// 2 and the result holds 1 and 255.
    /// </summary>
    public static object CopyByteArray([In] Zendazo.Runtime.Binding arr, object arg1)
    {
        int n = ((object[])arg1).Length;
        var __ret = new byte[n];
        // As in the other Copy helpers, the full length n is copied, so the result matches the
        // source one for one, and a zero-length source returns an empty byte[].
        Array.Copy((object[])arg1, (Array)__ret, n);
        return __ret;
    }
}
