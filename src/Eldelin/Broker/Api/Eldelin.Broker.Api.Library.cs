/*
 * Exposes a library's counts, capability flags and preferences through the Library interface by
 * forwarding each property read to the Read method inherited from the shared-object base class.
 * Every getter passes Read a lambda that selects the member of the same name from the object Read
 * hands it, and returns that result unchanged. The proxy adds no caching, defaults or conversion
 * of its own. No fields or state are declared in this part of the class, and each property access
 * is its own separate Read call, so reading five counts means five Read calls.
 */
using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Api
{
	public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
	{
		// Properties
		Zalsabex.Broker.Api.Playlists Library.Playlists
		{
			get
			{
				// The lambda is the only per-property logic, so adding a member to the Library
				// interface here means adding one more getter of this exact shape, with the lambda
				// naming the matching member of p.
				return Read(p => p.Playlists);
			}
		}

		/// <summary>
		/// Explicit implementation: FirstRun, like every property below, is reachable only through
		/// a reference typed as the Library interface, not through the proxy's own class type.
		/// </summary>
		System.DateTime Library.FirstRun
		{
			get
			{
				return Read(p => p.FirstRun);
			}
		}

		/// <summary>
		/// The count getters do no arithmetic and no range checks; whatever integer Read yields,
		/// including zero or a negative value, reaches the caller as is.
		/// </summary>
		int Library.AlbumCount
		{
			get
			{
				return Read(p => p.AlbumCount);
			}
		}

		int Library.PerformerCount
		{
			get
			{
				return Read(p => p.PerformerCount);
			}
		}

		int Library.MainPerformerCount
		{
			get
			{
				return Read(p => p.MainPerformerCount);
			}
		}

		/// <summary>
		/// This getter and MainPerformerCount are forwarded by separate Read calls, so the proxy
		/// itself never derives one value from the other or checks how the two compare.
		/// </summary>
		int Library.MainPerformerCountIncludingHidden
		{
			get
			{
				return Read(p => p.MainPerformerCountIncludingHidden);
			}
		}

		int Library.ComposerCount
		{
			get
			{
				return Read(p => p.ComposerCount);
			}
		}

		int Library.ClassicalComposerCount
		{
			get
			{
				return Read(p => p.ClassicalComposerCount);
			}
		}

		int Library.TrackCount
		{
			get
			{
				return Read(p => p.TrackCount);
			}
		}

		int Library.WorkCount
		{
			get
			{
				return Read(p => p.WorkCount);
			}
		}

		int Library.ClassicalWorkCount
		{
			get
			{
				return Read(p => p.ClassicalWorkCount);
			}
		}

		int Library.PerformanceCount
		{
			get
			{
				return Read(p => p.PerformanceCount);
			}
		}

		int Library.DuplicateAlbumCount
		{
			get
			{
				return Read(p => p.DuplicateAlbumCount);
			}
		}

		int Library.HiddenTrackCount
		{
			get
			{
				return Read(p => p.HiddenTrackCount);
			}
		}

		int Library.HiddenAlbumCount
		{
			get
			{
				return Read(p => p.HiddenAlbumCount);
			}
		}

		int Library.HiddenWorkCount
		{
			get
			{
				return Read(p => p.HiddenWorkCount);
			}
		}

		int Library.TracksInDatabase
		{
			get
			{
				return Read(p => p.TracksInDatabase);
			}
		}

		/// <summary>
		/// Boolean capability flags are forwarded the same way as the counts; the proxy holds no
		/// fallback value, so what a caller sees is exactly what Read returns for the selected
		/// member.
		/// </summary>
		bool Library.IsStreamingContentPreferencesSupported
		{
			get
			{
				return Read(p => p.IsStreamingContentPreferencesSupported);
			}
		}

		bool Library.IsStreamingContentPreferencesSupportedV2
		{
			get
			{
				return Read(p => p.IsStreamingContentPreferencesSupportedV2);
			}
		}

		string Library.ContentPreferencesString
		{
			get
			{
				return Read(p => p.ContentPreferencesString);
			}
		}

		/// <summary>
		/// The nullable type passes through unchanged, so a null from Read reaches the caller as
		/// null rather than being replaced by a default MediaSource.
		/// </summary>
		System.Nullable<MediaSource> Library.PreferredStreamingService
		{
			get
			{
				return Read(p => p.PreferredStreamingService);
			}
		}

		System.Nullable<bool> Library.PreferEditedVersions
		{
			get
			{
				return Read(p => p.PreferEditedVersions);
			}
		}

		string Library.MqaPreference
		{
			get
			{
				return Read(p => p.MqaPreference);
			}
		}

		/// <summary>
		/// The list is returned as the same reference Read gives back; this getter neither wraps
		/// nor copies it.
		/// </summary>
		System.Collections.Generic.IList<MediaSource> Library.LoggedInStreamingServices
		{
			get
			{
				return Read(p => p.LoggedInStreamingServices);
			}
		}

		bool Library.IsLocalizedNamesEnabled
		{
			get
			{
				return Read(p => p.IsLocalizedNamesEnabled);
			}
		}

		bool Library.IsLocalizedContentSourcesEnabled
		{
			get
			{
				return Read(p => p.IsLocalizedContentSourcesEnabled);
			}
		}

		/// <summary>
		/// DataList results, like the list above, are handed back exactly as Read returns them,
		/// with no filtering or sorting done in this getter.
		/// </summary>
		DataList<MetadataLanguage> Library.SupportedMetadataLanguages
		{
			get
			{
				return Read(p => p.SupportedMetadataLanguages);
			}
		}

		DataList<MetadataContentSource> Library.SupportedMetadataContentSources
		{
			get
			{
				return Read(p => p.SupportedMetadataContentSources);
			}
		}

		bool Library.SupportsGetGenreLites
		{
			get
			{
				return Read(p => p.SupportsGetGenreLites);
			}
		}

		int Library.CreditCount
		{
			get
			{
				return Read(p => p.CreditCount);
			}
		}

		int Library.AlbumsWithExtendedMetadata
		{
			get
			{
				return Read(p => p.AlbumsWithExtendedMetadata);
			}
		}

		int Library.TracksWithExtendedMetadata
		{
			get
			{
				return Read(p => p.TracksWithExtendedMetadata);
			}
		}

		int Library.MainPerformersWithExtendedMetadata
		{
			get
			{
				return Read(p => p.MainPerformersWithExtendedMetadata);
			}
		}

		int Library.PerformersWithExtendedMetadata
		{
			get
			{
				return Read(p => p.PerformersWithExtendedMetadata);
			}
		}

		int Library.AlbumsWithCovers
		{
			get
			{
				return Read(p => p.AlbumsWithCovers);
			}
		}

		int Library.MainPerformersWithImages
		{
			get
			{
				return Read(p => p.MainPerformersWithImages);
			}
		}

		int Library.PerformersWithImages
		{
			get
			{
				return Read(p => p.PerformersWithImages);
			}
		}

		int Library.TracksWithLyrics
		{
			get
			{
				return Read(p => p.TracksWithLyrics);
			}
		}

		int Library.AlbumsWithReview
		{
			get
			{
				return Read(p => p.AlbumsWithReview);
			}
		}

		int Library.MainPerformersWithBiography
		{
			get
			{
				return Read(p => p.MainPerformersWithBiography);
			}
		}

		int Library.PerformersWithBiography
		{
			get
			{
				return Read(p => p.PerformersWithBiography);
			}
		}

		int Library.TracksIdentified
		{
			get
			{
				return Read(p => p.TracksIdentified);
			}
		}

		int Library.TracksFailedToIdentify
		{
			get
			{
				return Read(p => p.TracksFailedToIdentify);
			}
		}

		int Library.TracksAwaitingIdentification
		{
			get
			{
				return Read(p => p.TracksAwaitingIdentification);
			}
		}

		int Library.TracksAnalyzed
		{
			get
			{
				return Read(p => p.TracksAnalyzed);
			}
		}

		int Library.TracksAwaitingAnalysis
		{
			get
			{
				return Read(p => p.TracksAwaitingAnalysis);
			}
		}

		/// <summary>
		/// Feature flags with a version suffix, such as this one and the V2 and v2 variants, each
		/// map to a distinct member and are read independently of their unsuffixed counterparts.
		/// </summary>
		bool Library.SupportsDumpToExcel2
		{
			get
			{
				return Read(p => p.SupportsDumpToExcel2);
			}
		}

		bool Library.SupportsGlobalBans
		{
			get
			{
				return Read(p => p.SupportsGlobalBans);
			}
		}

		bool Library.SupportsListenLater
		{
			get
			{
				return Read(p => p.SupportsListenLater);
			}
		}

		bool Library.SupportsFileSearch
		{
			get
			{
				return Read(p => p.SupportsFileSearch);
			}
		}

		bool Library.SupportsLayeredGenres
		{
			get
			{
				return Read(p => p.SupportsLayeredGenres);
			}
		}

		bool Library.IsSettingsSupported
		{
			get
			{
				return Read(p => p.IsSettingsSupported);
			}
		}

		bool Library.IsSkippedFilesSupported
		{
			get
			{
				return Read(p => p.IsSkippedFilesSupported);
			}
		}

		bool Library.SupportsSetMainImage
		{
			get
			{
				return Read(p => p.SupportsSetMainImage);
			}
		}

		bool Library.SupportsGetRecents
		{
			get
			{
				return Read(p => p.SupportsGetRecents);
			}
		}

		/// <summary>
		/// SupportsGetRecents and SupportsGetRecentsv2 are separate properties; a caller that
		/// checks both makes two Read calls, and this proxy relates the two in no way.
		/// </summary>
		bool Library.SupportsGetRecentsv2
		{
			get
			{
				return Read(p => p.SupportsGetRecentsv2);
			}
		}

		bool Library.SupportsGetProfileListening
		{
			get
			{
				return Read(p => p.SupportsGetProfileListening);
			}
		}

		bool Library.SupportsGetProfileStats
		{
			get
			{
				return Read(p => p.SupportsGetProfileStats);
			}
		}

		/// <summary>
		/// The genre names come back as a DataList of strings exactly as Read supplies them; the
		/// proxy makes no change to their order or content.
		/// </summary>
		DataList<string> Library.ToplevelGenreNames
		{
			get
			{
				return Read(p => p.ToplevelGenreNames);
			}
		}

		bool Library.SupportsAddRecentSearch
		{
			get
			{
				return Read(p => p.SupportsAddRecentSearch);
			}
		}

		bool Library.IsFolderBrowserSupported
		{
			get
			{
				return Read(p => p.IsFolderBrowserSupported);
			}
		}

		bool Library.SupportsGetNewReleasesForYou
		{
			get
			{
				return Read(p => p.SupportsGetNewReleasesForYou);
			}
		}

		bool Library.SupportsGetNewReleasesForYouLocalized
		{
			get
			{
				return Read(p => p.SupportsGetNewReleasesForYouLocalized);
			}
		}

		bool Library.SupportsOneBoxFeaturedCoveredPerformer
		{
			get
			{
				return Read(p => p.SupportsOneBoxFeaturedCoveredPerformer);
			}
		}

		bool Library.SupportsOneBoxFeaturedCollaboration
		{
			get
			{
				return Read(p => p.SupportsOneBoxFeaturedCollaboration);
			}
		}

		bool Library.SupportsOneBoxGenresForYou
		{
			get
			{
				return Read(p => p.SupportsOneBoxGenresForYou);
			}
		}

		bool Library.SupportsOneBoxTopPerformers
		{
			get
			{
				return Read(p => p.SupportsOneBoxTopPerformers);
			}
		}

		bool Library.SupportsOneBoxFeaturedPerformers
		{
			get
			{
				return Read(p => p.SupportsOneBoxFeaturedPerformers);
			}
		}

		bool Library.SupportsOneBoxRecommendedPerformers
		{
			get
			{
				return Read(p => p.SupportsOneBoxRecommendedPerformers);
			}
		}

		bool Library.SupportsOneBoxHeydayAlbums
		{
			get
			{
				return Read(p => p.SupportsOneBoxHeydayAlbums);
			}
		}

		/// <summary>
		/// The localized variant is read through its own lambda, separately from
		/// SupportsOneBoxHeydayAlbums above.
		/// </summary>
		bool Library.SupportsOneBoxHeydayAlbumsLocalized
		{
			get
			{
				return Read(p => p.SupportsOneBoxHeydayAlbumsLocalized);
			}
		}
	}
}
