/*
 * Converts LibrarySettingsInfo objects to and from a tagged binary stream for the remoting layer.
 * Serialize writes each set property as a numeric key followed by its value and closes with a 0
 * key. Populate reads such keys back until it meets the 0, mapping each one through the supplied
 * PropertyMapping array to a local case. Create returns an empty object that Populate then fills,
 * so any property absent from the stream keeps its default. The adapter has no remote methods and
 * does nothing on Bind or Unbind.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LibrarySettingsInfo_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_LibrarySettingsInfo_Adapter(IRemotingContext cx) { _cx = cx; }

	/// <summary>
	/// The oid is not needed to build the object; a fresh instance with default values is returned,
	/// and Populate fills it afterwards.
	/// </summary>
	public object Create(long oid) { return new LibrarySettingsInfo();}

	/// <summary>
	/// Reads key/value pairs from r starting at pos and advances pos through the terminating 0 key,
	/// so the caller can go on reading whatever follows in r.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		LibrarySettingsInfo h = (LibrarySettingsInfo)obj;
		int __k;
		// A key of 0 ends the object, which is why no property uses 0 as its id; a stream that
		// holds only the 0 leaves the object untouched.
		while ((__k = r.ReadFlexInt(ref pos)) != 0)
		{
			// The key on the wire is an index into props rather than a local id, so props must
			// hold an entry at every key the sender writes, and that entry's LocalId then picks
			// the case. For example, if the sender writes key 2 and props[2].LocalId is 2, the
			// next value is read as a boolean into UseLocalGenres.
			PropertyMapping __p = props[__k];
			// Each case must read the same type that Serialize writes for that id: ids 8, 23 to
			// 29, 40 and 41 carry strings and the rest carry booleans. Reading the wrong type
			// would put pos in the wrong place for every later key.
			switch (__p.LocalId)
			{
				case 1 : h.UseMetadataGenres = r.ReadBoolean(ref pos); break;
				case 2 : h.UseLocalGenres = r.ReadBoolean(ref pos); break;
				case 3 : h.AlbumPreferLocalTitle = r.ReadBoolean(ref pos); break;
				case 4 : h.AlbumPreferLocalOriginalReleaseDate = r.ReadBoolean(ref pos); break;
				case 5 : h.AlbumPreferLocalReleaseDate = r.ReadBoolean(ref pos); break;
				case 6 : h.AlbumPreferLocalIsCompilation = r.ReadBoolean(ref pos); break;
				case 7 : h.AlbumPreferLocalLabels = r.ReadBoolean(ref pos); break;
				case 8 : h.AlbumPreferLocalMainImage = r.ReadString(ref pos); break;
				case 9 : h.AlbumPreferLocalProductCode = r.ReadBoolean(ref pos); break;
				case 10 : h.AlbumPreferLocalCatalogNumber = r.ReadBoolean(ref pos); break;
				case 11 : h.AlbumPreferLocalCountry = r.ReadBoolean(ref pos); break;
				case 12 : h.AlbumPreferLocalPerformedBy = r.ReadBoolean(ref pos); break;
				case 13 : h.AlbumPreferLocalPerformanceGrouping = r.ReadBoolean(ref pos); break;
				case 14 : h.TrackPreferLocalTitle = r.ReadBoolean(ref pos); break;
				case 15 : h.TrackPreferLocalIsLive = r.ReadBoolean(ref pos); break;
				case 16 : h.TrackPreferLocalLyrics = r.ReadBoolean(ref pos); break;
				case 17 : h.TrackPreferLocalLRC = r.ReadBoolean(ref pos); break;
				case 18 : h.TrackPreferLocalTrackNumber = r.ReadBoolean(ref pos); break;
				case 19 : h.TrackPreferLocalMediaNumber = r.ReadBoolean(ref pos); break;
				case 20 : h.TrackPreferLocalPerformanceLocation = r.ReadBoolean(ref pos); break;
				case 21 : h.TrackPreferLocalPerformanceStartDate = r.ReadBoolean(ref pos); break;
				case 22 : h.TrackPreferLocalPerformanceEndDate = r.ReadBoolean(ref pos); break;
				case 23 : h.TrackPreferLocalMainPerformerCredits = r.ReadString(ref pos); break;
				case 24 : h.TrackPreferLocalComposerCredits = r.ReadString(ref pos); break;
				case 25 : h.TrackPreferLocalProductionCredits = r.ReadString(ref pos); break;
				case 26 : h.TrackPreferLocalPerformerCredits = r.ReadString(ref pos); break;
				case 27 : h.TrackPreferLocalEnsembleCredits = r.ReadString(ref pos); break;
				case 28 : h.TrackPreferLocalConductorCredits = r.ReadString(ref pos); break;
				case 29 : h.TrackImportDateBehavior = r.ReadString(ref pos); break;
				case 30 : h.TrackImportDateUseImportDateTag = r.ReadBoolean(ref pos); break;
				case 31 : h.TrackUseReplayGainTags = r.ReadBoolean(ref pos); break;
				case 32 : h.TrackPreferReplayGainTags = r.ReadBoolean(ref pos); break;
				case 33 : h.AlbumVersionSupportsParens = r.ReadBoolean(ref pos); break;
				case 34 : h.AlbumVersionSupportsBrackets = r.ReadBoolean(ref pos); break;
				case 35 : h.AlbumVersionSupportsBraces = r.ReadBoolean(ref pos); break;
				case 36 : h.AlbumVersionSupportsAngles = r.ReadBoolean(ref pos); break;
				case 37 : h.AlbumVersionExtractFromAlbumTitleTag = r.ReadBoolean(ref pos); break;
				case 38 : h.AlbumVersionExtractFromVersionTag = r.ReadBoolean(ref pos); break;
				case 39 : h.AlbumVersionExtractFromPaths = r.ReadBoolean(ref pos); break;
				case 40 : h.ArtistTagDelimiters = r.ReadString(ref pos); break;
				case 41 : h.GenreTagDelimiters = r.ReadString(ref pos); break;
				// Ids this adapter does not know are passed to the mapping's Skip, which moves pos
				// past the value so the loop can read the next key.
				default : __p.Skip(r, ref pos); break;
			}
		}
	}

	/// <summary>
	/// Writes local ids 1 to 41 in ascending order and ends with key 0, the terminator Populate
	/// stops on.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		LibrarySettingsInfo h = (LibrarySettingsInfo)obj;
		// Booleans are written only when true and strings only when not null, so a false flag or a
		// null string is left out, and on the reading side that property keeps the value the new
		// object was created with. For example, an object whose only set values are UseLocalGenres
		// = true and ArtistTagDelimiters produces key 2, a boolean, key 40, a string, and then key
		// 0.
		if (h.UseMetadataGenres)
		{
			1.WriteFlexInt(stream);
			h.UseMetadataGenres.WriteBoolean(stream);
		}
		if (h.UseLocalGenres)
		{
			2.WriteFlexInt(stream);
			h.UseLocalGenres.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalTitle)
		{
			3.WriteFlexInt(stream);
			h.AlbumPreferLocalTitle.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalOriginalReleaseDate)
		{
			4.WriteFlexInt(stream);
			h.AlbumPreferLocalOriginalReleaseDate.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalReleaseDate)
		{
			5.WriteFlexInt(stream);
			h.AlbumPreferLocalReleaseDate.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalIsCompilation)
		{
			6.WriteFlexInt(stream);
			h.AlbumPreferLocalIsCompilation.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalLabels)
		{
			7.WriteFlexInt(stream);
			h.AlbumPreferLocalLabels.WriteBoolean(stream);
		}
		// Unlike the neighbouring flags, this property is handled as a string, so it is omitted
		// when null rather than when false; an empty string is still written.
		if (h.AlbumPreferLocalMainImage != null)
		{
			8.WriteFlexInt(stream);
			h.AlbumPreferLocalMainImage.WriteString(stream);
		}
		if (h.AlbumPreferLocalProductCode)
		{
			9.WriteFlexInt(stream);
			h.AlbumPreferLocalProductCode.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalCatalogNumber)
		{
			10.WriteFlexInt(stream);
			h.AlbumPreferLocalCatalogNumber.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalCountry)
		{
			11.WriteFlexInt(stream);
			h.AlbumPreferLocalCountry.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalPerformedBy)
		{
			12.WriteFlexInt(stream);
			h.AlbumPreferLocalPerformedBy.WriteBoolean(stream);
		}
		if (h.AlbumPreferLocalPerformanceGrouping)
		{
			13.WriteFlexInt(stream);
			h.AlbumPreferLocalPerformanceGrouping.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalTitle)
		{
			14.WriteFlexInt(stream);
			h.TrackPreferLocalTitle.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalIsLive)
		{
			15.WriteFlexInt(stream);
			h.TrackPreferLocalIsLive.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalLyrics)
		{
			16.WriteFlexInt(stream);
			h.TrackPreferLocalLyrics.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalLRC)
		{
			17.WriteFlexInt(stream);
			h.TrackPreferLocalLRC.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalTrackNumber)
		{
			18.WriteFlexInt(stream);
			h.TrackPreferLocalTrackNumber.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalMediaNumber)
		{
			19.WriteFlexInt(stream);
			h.TrackPreferLocalMediaNumber.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalPerformanceLocation)
		{
			20.WriteFlexInt(stream);
			h.TrackPreferLocalPerformanceLocation.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalPerformanceStartDate)
		{
			21.WriteFlexInt(stream);
			h.TrackPreferLocalPerformanceStartDate.WriteBoolean(stream);
		}
		if (h.TrackPreferLocalPerformanceEndDate)
		{
			22.WriteFlexInt(stream);
			h.TrackPreferLocalPerformanceEndDate.WriteBoolean(stream);
		}
		// The credit and import-date properties with ids 23 to 29 are strings as well and use the
		// same null test.
		if (h.TrackPreferLocalMainPerformerCredits != null)
		{
			23.WriteFlexInt(stream);
			h.TrackPreferLocalMainPerformerCredits.WriteString(stream);
		}
		if (h.TrackPreferLocalComposerCredits != null)
		{
			24.WriteFlexInt(stream);
			h.TrackPreferLocalComposerCredits.WriteString(stream);
		}
		if (h.TrackPreferLocalProductionCredits != null)
		{
			25.WriteFlexInt(stream);
			h.TrackPreferLocalProductionCredits.WriteString(stream);
		}
		if (h.TrackPreferLocalPerformerCredits != null)
		{
			26.WriteFlexInt(stream);
			h.TrackPreferLocalPerformerCredits.WriteString(stream);
		}
		if (h.TrackPreferLocalEnsembleCredits != null)
		{
			27.WriteFlexInt(stream);
			h.TrackPreferLocalEnsembleCredits.WriteString(stream);
		}
		if (h.TrackPreferLocalConductorCredits != null)
		{
			28.WriteFlexInt(stream);
			h.TrackPreferLocalConductorCredits.WriteString(stream);
		}
		if (h.TrackImportDateBehavior != null)
		{
			29.WriteFlexInt(stream);
			h.TrackImportDateBehavior.WriteString(stream);
		}
		if (h.TrackImportDateUseImportDateTag)
		{
			30.WriteFlexInt(stream);
			h.TrackImportDateUseImportDateTag.WriteBoolean(stream);
		}
		if (h.TrackUseReplayGainTags)
		{
			31.WriteFlexInt(stream);
			h.TrackUseReplayGainTags.WriteBoolean(stream);
		}
		if (h.TrackPreferReplayGainTags)
		{
			32.WriteFlexInt(stream);
			h.TrackPreferReplayGainTags.WriteBoolean(stream);
		}
		if (h.AlbumVersionSupportsParens)
		{
			33.WriteFlexInt(stream);
			h.AlbumVersionSupportsParens.WriteBoolean(stream);
		}
		if (h.AlbumVersionSupportsBrackets)
		{
			34.WriteFlexInt(stream);
			h.AlbumVersionSupportsBrackets.WriteBoolean(stream);
		}
		if (h.AlbumVersionSupportsBraces)
		{
			35.WriteFlexInt(stream);
			h.AlbumVersionSupportsBraces.WriteBoolean(stream);
		}
		if (h.AlbumVersionSupportsAngles)
		{
			36.WriteFlexInt(stream);
			h.AlbumVersionSupportsAngles.WriteBoolean(stream);
		}
		if (h.AlbumVersionExtractFromAlbumTitleTag)
		{
			37.WriteFlexInt(stream);
			h.AlbumVersionExtractFromAlbumTitleTag.WriteBoolean(stream);
		}
		if (h.AlbumVersionExtractFromVersionTag)
		{
			38.WriteFlexInt(stream);
			h.AlbumVersionExtractFromVersionTag.WriteBoolean(stream);
		}
		if (h.AlbumVersionExtractFromPaths)
		{
			39.WriteFlexInt(stream);
			h.AlbumVersionExtractFromPaths.WriteBoolean(stream);
		}
		if (h.ArtistTagDelimiters != null)
		{
			40.WriteFlexInt(stream);
			h.ArtistTagDelimiters.WriteString(stream);
		}
		if (h.GenreTagDelimiters != null)
		{
			41.WriteFlexInt(stream);
			h.GenreTagDelimiters.WriteString(stream);
		}
		// Always written, even when no property was, so the shortest output is a single 0 key.
		0.WriteFlexInt(stream);
	}

	/// <summary>
	/// Bind and Unbind do nothing for this type.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// This type has no remote methods, so every call is answered at once with Status.NotSupported
	/// through the callback, and args is not read.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
		return;
	}
}
