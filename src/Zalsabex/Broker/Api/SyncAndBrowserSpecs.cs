/*
 * Declares [ByVal] data types for share-link resolution, recorded plays, track and playlist sync,
 * and work and album browser settings. Every IList property here starts as an empty list, so
 * callers can add items at once, while byte arrays and messages start null. The browser specs and
 * WorkBrowserFilter copy their lists when cloned, so a clone can be changed without touching the
 * original, and each spec's Clone hands filter copying to its filter's own Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Remoting;
using IMessage = global::Messaging.IMessage;
using Sooid = System.Sooid;

namespace Zalsabex.Broker.Api
{
	[ByVal]
	public sealed class TranslateShareLinkResponse
	{
		public long? AlbumId { get; set; }
		public long? TrackId { get; set; }
		public long? ArtistId { get; set; }
		public int? ResolvePriority { get; set; }
		public string ResolveStatus { get; set; }
	}

	[ByVal]
	public class Play
	{
		public Sooid ZoneId { get; set; }
		public Guid ProfileId { get; set; }
		public int Seconds { get; set; }
		public DateTime Time { get; set; }
		public Guid BrokerId { get; set; }
		public long? MediaId { get; set; }
		public long? MetadataId { get; set; }
		public long? ContentId { get; set; }
		public long? LibraryId { get; set; }
		public byte[] FileSignature { get; set; }
	}

	[ByVal]
	public sealed class TrackSyncInfo
	{
		/// <summary>
		/// Creating both lists up front lets sync code append images and metadata without null
		/// checks; the public setters can still replace them with null.
		/// </summary>
		public TrackSyncInfo()
		{
			Metadata = new List<MetadataSyncInfo>();
			LocalImages = new List<ImageSyncInfo>();
		}

		public long TrackId { get; set; }
		public long Timestamp { get; set; }
		public string RemoteUrlPath { get; set; }
		public IMessage LocalTrack { get; set; }
		public IList<ImageSyncInfo> LocalImages { get; set; }
		public long ModificationTime { get; set; }
		public byte[] Signature { get; set; }
		public IList<MetadataSyncInfo> Metadata { get; set; }
	}

	[ByVal]
	public sealed class MetadataSyncInfo
	{
		public MetadataSyncInfo()
		{
			Images = new List<ImageSyncInfo>();
		}
		public Sooid MediaId { get; set; }
		public IMessage Metadata { get; set; }
		public IMessage Overlay { get; set; }
		public IList<ImageSyncInfo> Images { get; set; }
	}

	[ByVal]
	public sealed class ImageSyncInfo
	{
		public Image Image { get; set; }
		public byte[] Hash { get; set; }
	}

	
	[ByVal]
	public sealed class SyncSpec
	{
		public SyncSpec()
		{
			Tracks = new List<SyncTrackSpec>();
			Playlists = new List<SyncPlaylistSpec>();
		}

		public IList<SyncTrackSpec> Tracks { get; set; }
		public IList<SyncPlaylistSpec> Playlists { get; set; }
	}

	[ByVal]
	public sealed class SyncTrackSpec
	{
		public long TrackId { get; set; }
		public long Timestamp { get; set; }
        public DateTime SyncTimestamp { get; set; }
	}

	[ByVal]
	public sealed class SyncPlaylistSpec
	{
		public SyncPlaylistSpec()
		{
			TrackIds = new List<long>();
		}

		public Sooid PlaylistId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public long Timestamp { get; set; }
		public IList<long> TrackIds { get; set; }
	} 

	[ByVal]
	public sealed class WorkBrowserSpec
	{
		/// <summary>
		/// A fresh spec has Grouping "None", Ordering "Popularity", an empty filter and no language
		/// preferences, and OrderingIsAscending stays null.
		/// </summary>
		public string Grouping { get; set; } = "None";
		public string Ordering { get; set; } = "Popularity";
		public WorkBrowserFilter Filter { get; set; } = new WorkBrowserFilter();
		public IList<string> LanguagePreferences { get; set; } = new List<string>();
		public string CatalogNumberingSystem { get; set; }
		public bool? OrderingIsAscending { get; set; }
		/// <summary>
		/// Filter and LanguagePreferences get new copies so that edits to the clone's lists leave
		/// this spec intact, while MemberwiseClone takes the strings and nullables as they are.
		/// Both must be non-null, or Clone throws.
		/// </summary>
		public WorkBrowserSpec Clone()
		{
			var clone = (WorkBrowserSpec)MemberwiseClone();
			clone.Filter = Filter.Clone();
			clone.LanguagePreferences = new List<string>(LanguagePreferences);
			return clone;
		}
	}

	[ByVal]
	public sealed class WorkBrowserFilter
	{
		public IList<string> RequirePeriods { get; set; } = new List<string>();
		public IList<string> ExcludePeriods { get; set; } = new List<string>();

		public IList<string> RequireForms { get; set; } = new List<string>();
		public IList<string> ExcludeForms { get; set; } = new List<string>();

		public IList<string> RequireInstrumentations { get; set; } = new List<string>();
		public IList<string> ExcludeInstrumentations { get; set; } = new List<string>();

		public string TextFilter { get; set; }
		public bool RequireInLibrary { get; set; }
		public bool ExcludeInLibrary { get; set; }
		public bool RequireIsFavorite { get; set; }
		public bool ExcludeIsFavorite { get; set; }

		public CriteriaMode PeriodsMode { get; set; }
		public CriteriaMode FormsMode { get; set; }
		public CriteriaMode InstrumentationsMode { get; set; }

		/// <summary>
		/// Copies first and then runs the mutator on the copy, so f.CloneWith(x =&gt;
		/// x.RequireForms.Add("Sonata")) returns a filter with one more form while f.RequireForms
		/// keeps its old count.
		/// </summary>
		public WorkBrowserFilter CloneWith(Action<WorkBrowserFilter> mutator)
		{
            var clone = Clone();
			mutator(clone);
			return clone;
		}
		
		public WorkBrowserFilter Clone()
		{
			// MemberwiseClone carries over TextFilter, the four flags and the three modes; each of
			// the six lists is then replaced by ToList, which throws ArgumentNullException if that
			// list was set to null.
			var clone = (WorkBrowserFilter)MemberwiseClone();
			clone.RequirePeriods = RequirePeriods.ToList();
			clone.ExcludePeriods = ExcludePeriods.ToList();
			clone.RequireForms = RequireForms.ToList();
			clone.ExcludeForms = ExcludeForms.ToList();
			clone.RequireInstrumentations = RequireInstrumentations.ToList();
			clone.ExcludeInstrumentations = ExcludeInstrumentations.ToList();
			return clone;
		}
	}

	[ByVal]
	public sealed class AlbumBrowserSpec
	{
		public int DiscographyVersion { get; set; } = 1;
		public string Grouping { get; set; } = "Auto";
		public string Ordering { get; set; } = "Popularity";
		public AlbumBrowserFilter Filter { get; set; } = new AlbumBrowserFilter();
		public IList<string> LanguagePreferences { get; set; } = new List<string>();
		public string UiLanguage { get; set; }
		public bool? OrderingIsAscending { get; set; }
		public bool IncludeHidden { get; set; }
		public bool DisableEquivalenceBasedDuplicateHandling { get; set; }
		/// <summary>
		/// Follows the same copy rule as WorkBrowserSpec.Clone, and MemberwiseClone takes over
		/// UiLanguage, the flags and DiscographyVersion.
		/// </summary>
		public AlbumBrowserSpec Clone()
		{
			var clone = (AlbumBrowserSpec)MemberwiseClone();
			clone.Filter = Filter.Clone();
			clone.LanguagePreferences = new List<string>(LanguagePreferences);
			return clone;
		}
	}
}
