/*
 * Converts a LibrarySettingsInfo to and from a tagged binary form and exposes no remote methods.
 * Serialize writes each field as a flex-int key followed by its value, skipping booleans that are
 * false and strings that are null, then ends with key 0. Populate reads those key/value pairs
 * until it sees 0, maps each key through the supplied PropertyMapping array to a local id, and
 * assigns the matching field. For the two sides to agree, each id must be read with the same Read
 * call that Serialize uses to write it.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;
using Base;

public
class Zalsabex_Broker_Api_LibrarySettingsInfo_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_LibrarySettingsInfo_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// The oid is ignored, and every call returns a new instance with constructor defaults.
	/// Populate is what fills it from received data.
	/// </summary>
	public object Create(long oid)
	{
		return new LibrarySettingsInfo();
	}

	/// <summary>
	/// Fields with no key in the data are left untouched. For a new object from Create, that means
	/// any boolean sent as false by Serialize keeps its constructor value. If the data holds the
	/// same key twice, the later value wins.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (LibrarySettingsInfo)obj;
		// Key 0 is the end marker, so no property can use 0 as its wire key. Every branch below
		// must advance pos past exactly one value, so that the next ReadFlexInt lands on a key.
		for (int k; (k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0;)
		{
			// The wire key k is an index into props, not the local id. A key outside the array's
			// bounds throws IndexOutOfRangeException.
			var p = props[k];
			switch (p.LocalId)
			{
				// Ids 1 to 7 are booleans. ReadBoolean must pair with WriteBoolean for the same id
				// in Serialize.
				case   1: h.UseMetadataGenres = RemotingUtils.ReadBoolean(r, ref pos); break;
				case   2: h.UseLocalGenres = RemotingUtils.ReadBoolean(r, ref pos); break;
				case   3: h.AlbumPreferLocalTitle = RemotingUtils.ReadBoolean(r, ref pos); break;
				case   4: h.AlbumPreferLocalOriginalReleaseDate = RemotingUtils.ReadBoolean(r, ref pos); break;
				case   5: h.AlbumPreferLocalReleaseDate = RemotingUtils.ReadBoolean(r, ref pos); break;
				case   6: h.AlbumPreferLocalIsCompilation = RemotingUtils.ReadBoolean(r, ref pos); break;
				case   7: h.AlbumPreferLocalLabels = RemotingUtils.ReadBoolean(r, ref pos); break;
				// Id 8 is read as a string although its neighbours are booleans. Reading it as a
				// boolean would leave pos inside the string and misread every later field.
				case   8: h.AlbumPreferLocalMainImage = RemotingUtils.ReadString(r, ref pos); break;
				case   9: h.AlbumPreferLocalProductCode = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  10: h.AlbumPreferLocalCatalogNumber = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  11: h.AlbumPreferLocalCountry = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  12: h.AlbumPreferLocalPerformedBy = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  13: h.AlbumPreferLocalPerformanceGrouping = RemotingUtils.ReadBoolean(r, ref pos); break;
				
				// Ids 14 and 15 are booleans and 16 is a string, the same order and types that
				// Serialize writes.
				case  14: h.DiscPreferLocalTitle = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  15: h.DiscPreferLocalReleaseDate = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  16: h.DiscPreferLocalImage = RemotingUtils.ReadString(r, ref pos); break;

				case  17: h.TrackPreferLocalTitle = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  18: h.TrackPreferLocalIsLive = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  19: h.TrackPreferLocalLyrics = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  20: h.TrackPreferLocalLRC = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  21: h.TrackPreferLocalTrackNumber = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  22: h.TrackPreferLocalMediaNumber = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  23: h.TrackPreferLocalPerformanceLocation = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  24: h.TrackPreferLocalPerformanceStartDate = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  25: h.TrackPreferLocalPerformanceEndDate = RemotingUtils.ReadBoolean(r, ref pos); break;
				// Ids 26 to 32 are all strings. Serialize writes each of them only when it is
				// non-null, so a null on the sending side arrives as "no key" rather than as a
				// value.
				case  26: h.TrackPreferLocalMainPerformerCredits = RemotingUtils.ReadString(r, ref pos); break;
				case  27: h.TrackPreferLocalComposerCredits = RemotingUtils.ReadString(r, ref pos); break;
				case  28: h.TrackPreferLocalProductionCredits = RemotingUtils.ReadString(r, ref pos); break;
				case  29: h.TrackPreferLocalPerformerCredits = RemotingUtils.ReadString(r, ref pos); break;
				case  30: h.TrackPreferLocalEnsembleCredits = RemotingUtils.ReadString(r, ref pos); break;
				case  31: h.TrackPreferLocalConductorCredits = RemotingUtils.ReadString(r, ref pos); break;
				case  32: h.TrackImportDateBehavior = RemotingUtils.ReadString(r, ref pos); break;
				// Ids 33 to 42 return to booleans.
				case  33: h.TrackImportDateUseImportDateTag = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  34: h.TrackUseReplayGainTags = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  35: h.TrackPreferReplayGainTags = RemotingUtils.ReadBoolean(r, ref pos); break;
	
				case  36: h.AlbumVersionSupportsParens = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  37: h.AlbumVersionSupportsBrackets = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  38: h.AlbumVersionSupportsBraces = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  39: h.AlbumVersionSupportsAngles = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  40: h.AlbumVersionExtractFromAlbumTitleTag = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  41: h.AlbumVersionExtractFromVersionTag = RemotingUtils.ReadBoolean(r, ref pos); break;
				case  42: h.AlbumVersionExtractFromPaths = RemotingUtils.ReadBoolean(r, ref pos); break;
				// Id 43 is a string, read the same way as the other string ids.
				case  43: h.ArtistTagDelimiters = RemotingUtils.ReadString(r ,ref pos); break;
	
				case  44: h.GenreTagDelimiters = RemotingUtils.ReadString(r, ref pos); break;

				// A local id with no case here is not an error. The mapping's own Skip advances
				// pos past the value, so the loop can continue with the next key.
				default: p.Skip(r, ref pos); break;
			}
		}
	}

	/// <summary>
	/// The numbers written here are the local ids in the switch of Populate, and they go out in
	/// ascending order. For example, if only UseLocalGenres is true and GenreTagDelimiters is
	/// non-null, the output is key 2, a boolean, key 44, a string, then key 0.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		var h = (LibrarySettingsInfo)obj;
		// A false boolean is not written at all. The receiver cannot tell it apart from a field
		// that was never sent, and keeps its own value for it.
		if (h.UseMetadataGenres != false)
		{
			RemotingUtils.WriteFlexInt(  1, stream);
			RemotingUtils.WriteBoolean(h.UseMetadataGenres, stream);
		}
		if (h.UseLocalGenres != false)
		{
			RemotingUtils.WriteFlexInt(  2, stream);
			RemotingUtils.WriteBoolean(h.UseLocalGenres, stream);
		}
		if (h.AlbumPreferLocalTitle != false)
		{
			RemotingUtils.WriteFlexInt(  3, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalTitle, stream);
		}
		if (h.AlbumPreferLocalOriginalReleaseDate != false)
		{
			RemotingUtils.WriteFlexInt(  4, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalOriginalReleaseDate, stream);
		}
		if (h.AlbumPreferLocalReleaseDate != false)
		{
			RemotingUtils.WriteFlexInt(  5, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalReleaseDate, stream);
		}
		if (h.AlbumPreferLocalIsCompilation != false)
		{
			RemotingUtils.WriteFlexInt(  6, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalIsCompilation, stream);
		}
		if (h.AlbumPreferLocalLabels != false)
		{
			RemotingUtils.WriteFlexInt(  7, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalLabels, stream);
		}
		// String fields are compared with null, not false. A null string is omitted, while any
		// other string is written with WriteString.
		if (h.AlbumPreferLocalMainImage != null)
		{
			RemotingUtils.WriteFlexInt(  8, stream);
			RemotingUtils.WriteString(h.AlbumPreferLocalMainImage, stream);
		}
		if (h.AlbumPreferLocalProductCode != false)
		{
			RemotingUtils.WriteFlexInt(  9, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalProductCode, stream);
		}
		if (h.AlbumPreferLocalCatalogNumber != false)
		{
			RemotingUtils.WriteFlexInt( 10, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalCatalogNumber, stream);
		}
		if (h.AlbumPreferLocalCountry != false)
		{
			RemotingUtils.WriteFlexInt( 11, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalCountry, stream);
		}
		if (h.AlbumPreferLocalPerformedBy != false)
		{
			RemotingUtils.WriteFlexInt( 12, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalPerformedBy, stream);
		}
		if (h.AlbumPreferLocalPerformanceGrouping != false)
		{
			RemotingUtils.WriteFlexInt( 13, stream);
			RemotingUtils.WriteBoolean(h.AlbumPreferLocalPerformanceGrouping, stream);
		}

		// Ids 14 to 16 follow the same write-only-if-set rule.
		if (h.DiscPreferLocalTitle != false)
		{
			RemotingUtils.WriteFlexInt( 14, stream);
			RemotingUtils.WriteBoolean(h.DiscPreferLocalTitle, stream);
		}
		if (h.DiscPreferLocalReleaseDate != false)
		{
			RemotingUtils.WriteFlexInt( 15, stream);
			RemotingUtils.WriteBoolean(h.DiscPreferLocalReleaseDate, stream);
		}
		if (h.DiscPreferLocalImage != null)
		{
			RemotingUtils.WriteFlexInt( 16, stream);
			RemotingUtils.WriteString(h.DiscPreferLocalImage, stream);
		}

		// Ids 17 to 25 are booleans written only when true.
		if (h.TrackPreferLocalTitle != false)
		{
			RemotingUtils.WriteFlexInt( 17, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalTitle, stream);
		}
		if (h.TrackPreferLocalIsLive != false)
		{
			RemotingUtils.WriteFlexInt( 18, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalIsLive, stream);
		}
		if (h.TrackPreferLocalLyrics != false)
		{
			RemotingUtils.WriteFlexInt( 19, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalLyrics, stream);
		}
		if (h.TrackPreferLocalLRC != false)
		{
			RemotingUtils.WriteFlexInt( 20, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalLRC, stream);
		}
		if (h.TrackPreferLocalTrackNumber != false)
		{
			RemotingUtils.WriteFlexInt( 21, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalTrackNumber, stream);
		}
		if (h.TrackPreferLocalMediaNumber != false)
		{
			RemotingUtils.WriteFlexInt( 22, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalMediaNumber, stream);
		}
		if (h.TrackPreferLocalPerformanceLocation != false)
		{
			RemotingUtils.WriteFlexInt( 23, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalPerformanceLocation, stream);
		}
		if (h.TrackPreferLocalPerformanceStartDate != false)
		{
			RemotingUtils.WriteFlexInt( 24, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalPerformanceStartDate, stream);
		}
		if (h.TrackPreferLocalPerformanceEndDate != false)
		{
			RemotingUtils.WriteFlexInt( 25, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferLocalPerformanceEndDate, stream);
		}
		// Ids 26 to 32 are strings written only when non-null.
		if (h.TrackPreferLocalMainPerformerCredits != null)
		{
			RemotingUtils.WriteFlexInt( 26, stream);
			RemotingUtils.WriteString(h.TrackPreferLocalMainPerformerCredits, stream);
		}
		if (h.TrackPreferLocalComposerCredits != null)
		{
			RemotingUtils.WriteFlexInt( 27, stream);
			RemotingUtils.WriteString(h.TrackPreferLocalComposerCredits, stream);
		}
		if (h.TrackPreferLocalProductionCredits != null)
		{
			RemotingUtils.WriteFlexInt( 28, stream);
			RemotingUtils.WriteString(h.TrackPreferLocalProductionCredits, stream);
		}
		if (h.TrackPreferLocalPerformerCredits != null)
		{
			RemotingUtils.WriteFlexInt( 29, stream);
			RemotingUtils.WriteString(h.TrackPreferLocalPerformerCredits, stream);
		}
		if (h.TrackPreferLocalEnsembleCredits != null)
		{
			RemotingUtils.WriteFlexInt( 30, stream);
			RemotingUtils.WriteString(h.TrackPreferLocalEnsembleCredits, stream);
		}
		if (h.TrackPreferLocalConductorCredits != null)
		{
			RemotingUtils.WriteFlexInt( 31, stream);
			RemotingUtils.WriteString(h.TrackPreferLocalConductorCredits, stream);
		}
		if (h.TrackImportDateBehavior != null)
		{
			RemotingUtils.WriteFlexInt( 32, stream);
			RemotingUtils.WriteString(h.TrackImportDateBehavior, stream);
		}
		// Ids 33 to 35 are booleans again.
		if (h.TrackImportDateUseImportDateTag != false)
		{
			RemotingUtils.WriteFlexInt( 33, stream);
			RemotingUtils.WriteBoolean(h.TrackImportDateUseImportDateTag, stream);
		}
		if (h.TrackUseReplayGainTags != false)
		{
			RemotingUtils.WriteFlexInt( 34, stream);
			RemotingUtils.WriteBoolean(h.TrackUseReplayGainTags, stream);
		}
		if (h.TrackPreferReplayGainTags != false)
		{
			RemotingUtils.WriteFlexInt( 35, stream);
			RemotingUtils.WriteBoolean(h.TrackPreferReplayGainTags, stream);
		}

		// Ids 36 to 42 are booleans written only when true.
		if (h.AlbumVersionSupportsParens != false)
		{
			RemotingUtils.WriteFlexInt( 36, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionSupportsParens, stream);
		}
		if (h.AlbumVersionSupportsBrackets != false)
		{
			RemotingUtils.WriteFlexInt( 37, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionSupportsBrackets, stream);
		}
		if (h.AlbumVersionSupportsBraces != false)
		{
			RemotingUtils.WriteFlexInt( 38, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionSupportsBraces, stream);
		}
		if (h.AlbumVersionSupportsAngles != false)
		{
			RemotingUtils.WriteFlexInt( 39, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionSupportsAngles, stream);
		}
		if (h.AlbumVersionExtractFromAlbumTitleTag != false)
		{
			RemotingUtils.WriteFlexInt( 40, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionExtractFromAlbumTitleTag, stream);
		}
		if (h.AlbumVersionExtractFromVersionTag != false)
		{
			RemotingUtils.WriteFlexInt( 41, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionExtractFromVersionTag, stream);
		}
		if (h.AlbumVersionExtractFromPaths != false)
		{
			RemotingUtils.WriteFlexInt( 42, stream);
			RemotingUtils.WriteBoolean(h.AlbumVersionExtractFromPaths, stream);
		}
		if (h.ArtistTagDelimiters != null)
		{
			RemotingUtils.WriteFlexInt( 43, stream);
			RemotingUtils.WriteString(h.ArtistTagDelimiters, stream);
		}

		// The last field, id 44, is a string.
		if (h.GenreTagDelimiters != null)
		{
			RemotingUtils.WriteFlexInt( 44, stream);
			RemotingUtils.WriteString(h.GenreTagDelimiters, stream);
		}
		// The terminator matches the != 0 loop test in Populate. Without it, a reader would go on
		// reading keys past the end of this object.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Bind and Unbind do nothing for this type, so no setup or cleanup happens around an object's
	/// lifetime.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// Every method id is answered through the callback with Status.NotSupported, and args is not
	/// read.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result((Result<byte[]>)Status.NotSupported);
	}

}
