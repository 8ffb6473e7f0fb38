/*
 * Converts LibrarySettingsEdit objects to and from a tagged binary form used by the broker's
 * remoting layer. Serialize writes each non-null property as a numeric key followed by its value,
 * and ends the record with key 0. Boolean-style flags go through the optional-boolean writer, and
 * the rest are written as strings. Populate reads the same form, looking each key up in a
 * caller-supplied PropertyMapping table and switching on the mapped local id, so the numbers
 * Serialize writes and the ids in that switch must stay in step. Create returns a new empty object
 * that Populate can fill, and Call rejects every method call.
 */
using System.IO;
using Base;
using System.Linq;

/// <summary>
/// Implements ITypeAdapter for a type that carries only data: all of its properties travel in the
/// byte stream, and no remote methods are served.
/// </summary>
public class Zalsabex_Broker_Api_LibrarySettingsEdit_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Stores the context exactly as given; no null check is made here.
	/// </summary>
	public Zalsabex_Broker_Api_LibrarySettingsEdit_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) { _cx = cx; }
	/// <summary>
	/// Each call returns a distinct new LibrarySettingsEdit whose properties start at whatever the
	/// type itself sets. Populate overwrites only the properties present in the stream.
	/// </summary>
	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.LibrarySettingsEdit();
	}
	/// <summary>
	/// Reads key/value pairs from r starting at pos and assigns them onto obj. It advances pos past
	/// everything consumed, including the closing 0 key, so the caller can go on reading the next
	/// item from the same buffer. Properties whose keys do not appear keep their current values, so
	/// an existing object can receive a partial update.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		// The cast throws InvalidCastException when obj is not a LibrarySettingsEdit.
		var h = (Zalsabex.Broker.Api.LibrarySettingsEdit)obj;
		int key;
		// Key 0 ends the record, which is why Serialize numbers its properties from 1 and writes 0
		// last. For example, a stream holding key 2, a boolean, key 44, a string and then 0 runs
		// this loop twice, sets UseLocalGenres and GenreTagDelimiters, and stops.
		while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// The key read from the stream indexes props and is not itself the property id; the
			// mapping entry supplies the local id. A key at or beyond props.Length throws
			// IndexOutOfRangeException before any value is read.
			var prop = props[key];
			// Each case must call the reader that matches how Serialize wrote that id. A
			// mismatched reader would leave pos at the wrong offset and misparse every key after
			// it.
			switch (prop.LocalId)
			{
				// Case ids mirror the numbers Serialize writes. A new property needs both a case
				// here and a line in Serialize, using the same id and a matching reader/writer
				// pair.
				case 1: h.UseMetadataGenres = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 2: h.UseLocalGenres = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 3: h.AlbumPreferLocalTitle = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 4: h.AlbumPreferLocalOriginalReleaseDate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 5: h.AlbumPreferLocalReleaseDate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 6: h.AlbumPreferLocalIsCompilation = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 7: h.AlbumPreferLocalLabels = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				// Ids 8, 16, 26 to 32, 43 and 44 are read as strings rather than optional
				// booleans, matching the WriteString calls on the sending side.
				case 8: h.AlbumPreferLocalMainImage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 9: h.AlbumPreferLocalProductCode = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 10: h.AlbumPreferLocalCatalogNumber = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 11: h.AlbumPreferLocalCountry = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 12: h.AlbumPreferLocalPerformedBy = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 13: h.AlbumPreferLocalPerformanceGrouping = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 14: h.DiscPreferLocalTitle = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 15: h.DiscPreferLocalReleaseDate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 16: h.DiscPreferLocalImage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 17: h.TrackPreferLocalTitle = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 18: h.TrackPreferLocalIsLive = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 19: h.TrackPreferLocalLyrics = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 20: h.TrackPreferLocalLRC = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 21: h.TrackPreferLocalTrackNumber = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 22: h.TrackPreferLocalMediaNumber = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 23: h.TrackPreferLocalPerformanceLocation = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 24: h.TrackPreferLocalPerformanceStartDate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 25: h.TrackPreferLocalPerformanceEndDate = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 26: h.TrackPreferLocalMainPerformerCredits = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 27: h.TrackPreferLocalComposerCredits = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 28: h.TrackPreferLocalProductionCredits = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 29: h.TrackPreferLocalPerformerCredits = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 30: h.TrackPreferLocalEnsembleCredits = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 31: h.TrackPreferLocalConductorCredits = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 32: h.TrackImportDateBehavior = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 33: h.TrackImportDateUseImportDateTag = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 34: h.TrackUseReplayGainTags = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 35: h.TrackPreferReplayGainTags = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 36: h.AlbumVersionSupportsParens = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 37: h.AlbumVersionSupportsBrackets = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 38: h.AlbumVersionSupportsBraces = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 39: h.AlbumVersionSupportsAngles = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 40: h.AlbumVersionExtractFromAlbumTitleTag = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 41: h.AlbumVersionExtractFromVersionTag = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 42: h.AlbumVersionExtractFromPaths = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos); break;
				case 43: h.ArtistTagDelimiters = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 44: h.GenreTagDelimiters = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				// Ids without a case are stepped over by the mapping's own Skip, which keeps pos
				// aligned so later keys still parse; their values are discarded.
				default: prop.Skip(r, ref pos); break;
			}
		}
	}
	/// <summary>
	/// Writes only the non-null properties, in ascending id order from 1 to 44, each as its id
	/// followed by its value, and then a terminating 0. An object with every property null produces
	/// just the terminator, which Populate reads as an empty record that changes nothing.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		var h = (Zalsabex.Broker.Api.LibrarySettingsEdit)obj;
		// The id written here is the local id used in Populate's switch. The receiving side's
		// props table has to map it back to that same id.
		if (h.UseMetadataGenres is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.UseMetadataGenres, stream); }
		if (h.UseLocalGenres is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.UseLocalGenres, stream); }
		if (h.AlbumPreferLocalTitle is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalTitle, stream); }
		if (h.AlbumPreferLocalOriginalReleaseDate is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalOriginalReleaseDate, stream); }
		if (h.AlbumPreferLocalReleaseDate is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalReleaseDate, stream); }
		if (h.AlbumPreferLocalIsCompilation is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalIsCompilation, stream); }
		if (h.AlbumPreferLocalLabels is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalLabels, stream); }
		// This image setting is a string, so it goes through WriteString. The null test means an
		// unset value is not written at all, and the receiver leaves its own value in place.
		if (h.AlbumPreferLocalMainImage is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.AlbumPreferLocalMainImage, stream); }
		if (h.AlbumPreferLocalProductCode is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalProductCode, stream); }
		if (h.AlbumPreferLocalCatalogNumber is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalCatalogNumber, stream); }
		if (h.AlbumPreferLocalCountry is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalCountry, stream); }
		if (h.AlbumPreferLocalPerformedBy is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalPerformedBy, stream); }
		if (h.AlbumPreferLocalPerformanceGrouping is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumPreferLocalPerformanceGrouping, stream); }
		if (h.DiscPreferLocalTitle is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.DiscPreferLocalTitle, stream); }
		if (h.DiscPreferLocalReleaseDate is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.DiscPreferLocalReleaseDate, stream); }
		if (h.DiscPreferLocalImage is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.DiscPreferLocalImage, stream); }
		if (h.TrackPreferLocalTitle is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalTitle, stream); }
		if (h.TrackPreferLocalIsLive is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalIsLive, stream); }
		if (h.TrackPreferLocalLyrics is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalLyrics, stream); }
		if (h.TrackPreferLocalLRC is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalLRC, stream); }
		if (h.TrackPreferLocalTrackNumber is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalTrackNumber, stream); }
		if (h.TrackPreferLocalMediaNumber is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalMediaNumber, stream); }
		if (h.TrackPreferLocalPerformanceLocation is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalPerformanceLocation, stream); }
		if (h.TrackPreferLocalPerformanceStartDate is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalPerformanceStartDate, stream); }
		if (h.TrackPreferLocalPerformanceEndDate is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferLocalPerformanceEndDate, stream); }
		if (h.TrackPreferLocalMainPerformerCredits is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackPreferLocalMainPerformerCredits, stream); }
		if (h.TrackPreferLocalComposerCredits is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackPreferLocalComposerCredits, stream); }
		if (h.TrackPreferLocalProductionCredits is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackPreferLocalProductionCredits, stream); }
		if (h.TrackPreferLocalPerformerCredits is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackPreferLocalPerformerCredits, stream); }
		if (h.TrackPreferLocalEnsembleCredits is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackPreferLocalEnsembleCredits, stream); }
		if (h.TrackPreferLocalConductorCredits is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackPreferLocalConductorCredits, stream); }
		// TrackImportDateBehavior is string-typed, unlike the flags around it, so it uses
		// WriteString.
		if (h.TrackImportDateBehavior is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.TrackImportDateBehavior, stream); }
		if (h.TrackImportDateUseImportDateTag is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackImportDateUseImportDateTag, stream); }
		if (h.TrackUseReplayGainTags is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackUseReplayGainTags, stream); }
		if (h.TrackPreferReplayGainTags is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(35, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.TrackPreferReplayGainTags, stream); }
		if (h.AlbumVersionSupportsParens is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(36, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionSupportsParens, stream); }
		if (h.AlbumVersionSupportsBrackets is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(37, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionSupportsBrackets, stream); }
		if (h.AlbumVersionSupportsBraces is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(38, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionSupportsBraces, stream); }
		if (h.AlbumVersionSupportsAngles is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(39, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionSupportsAngles, stream); }
		if (h.AlbumVersionExtractFromAlbumTitleTag is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(40, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionExtractFromAlbumTitleTag, stream); }
		if (h.AlbumVersionExtractFromVersionTag is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(41, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionExtractFromVersionTag, stream); }
		if (h.AlbumVersionExtractFromPaths is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(42, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.AlbumVersionExtractFromPaths, stream); }
		// Delimiter settings are sent as whole strings; Serialize neither splits nor checks their
		// contents.
		if (h.ArtistTagDelimiters is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(43, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.ArtistTagDelimiters, stream); }
		if (h.GenreTagDelimiters is not null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(44, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.GenreTagDelimiters, stream); }
		// This terminator is what stops Populate's loop. Without it, the reader would take
		// whatever bytes follow in the buffer as further keys.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}
	/// <summary>
	/// Bind and Unbind do nothing for this type, so an instance needs no setup or teardown around
	/// its use through this adapter.
	/// </summary>
	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	/// <summary>
	/// Every methodid is rejected: the callback receives Status.NotSupported, and args is never
	/// read, so pos stays where it was.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}
