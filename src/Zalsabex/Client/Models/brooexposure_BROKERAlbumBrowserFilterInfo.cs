/*
 * Extends the broker AlbumBrowserFilterInfo with client histogram browsers for composers,
 * conductors, ensembles, producers and performers. The ExposeProperty attributes pair snake_case
 * names with the info's own properties. A browser is built on its first read, stored in an
 * attached property keyed by the info object, and returned from there on later reads.
 * CleanUpAttachedProperties discards whichever browsers were built.
 */
using Zalsabex.Client;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

[Zendazo.Extension(typeof(Zalsabex.Broker.Api.AlbumBrowserFilterInfo))]
[Zendazo.ExposeProperty("is_in_library", "IsInLibrary")]
[Zendazo.ExposeProperty("is_in_library_count", "IsInLibraryCount")]
[Zendazo.ExposeProperty("is_not_in_library_count", "IsNotInLibraryCount")]
[Zendazo.ExposeProperty("is_played_count", "IsPlayedCount")]
[Zendazo.ExposeProperty("is_not_played_count", "IsNotPlayedCount")]
[Zendazo.ExposeProperty("is_favorite_count", "IsFavoriteCount")]
[Zendazo.ExposeProperty("is_live_count", "IsLiveCount")]
[Zendazo.ExposeProperty("is_not_live_count", "IsNotLiveCount")]
[Zendazo.ExposeProperty("qualities", "Qualities")]
[Zendazo.ExposeProperty("sources", "Sources")]
[Zendazo.ExposeProperty("genres", "Genres")]
[Zendazo.ExposeProperty("genreobjects", "GenreObjects")]
[Zendazo.ExposeProperty("groups", "Groups")]
[Zendazo.ExposeProperty("roles", "Roles")]
[Zendazo.ExposeProperty("labels", "Labels")]
public static class brooexposure_BROKERAlbumBrowserFilterInfo
{
	/// <summary>
	/// One attached slot per performer role; each starts out null, so the lazy getter can tell that
	/// no browser has been built yet.
	/// </summary>
	static AttachedProperty<
	                            Zalsabex.Broker.Api.AlbumBrowserFilterInfo,
	        	            PerformerHistogramBrowser
	        	           >
	        Composers            = new(_ => null    as PerformerHistogramBrowser),
	        Conductors           = new(_ => null    as PerformerHistogramBrowser),
	        Ensembles            = new(_ => null    as PerformerHistogramBrowser),
	        Producers            = new(_ => null    as PerformerHistogramBrowser),
	        Performers           = new(_ => null    as PerformerHistogramBrowser)
	;

	/// <summary>
	/// Each getter passes its matching slot and broker histogram browser; the broker browser is
	/// read as an argument even when the cached model is returned.
	/// </summary>
	public static PerformerHistogramBrowser 	property_get_composers(Zalsabex.Broker.Api.AlbumBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Composers,self.Composers);
	public static PerformerHistogramBrowser 	property_get_conductors(Zalsabex.Broker.Api.AlbumBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Conductors,self.Conductors);
	public static PerformerHistogramBrowser 	property_get_ensembles(Zalsabex.Broker.Api.AlbumBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Ensembles,self.Ensembles);
	public static PerformerHistogramBrowser 	property_get_producers(Zalsabex.Broker.Api.AlbumBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Producers,self.Producers);
	public static PerformerHistogramBrowser 	property_get_performers(Zalsabex.Broker.Api.AlbumBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Performers,self.Performers);

	/// <summary>
	/// Get-or-create: a non-null stored browser is reused, so repeated reads of one info return the
	/// same model; otherwise a model wrapping brokerbrowser is built and stored before it is
	/// returned.
	/// </summary>
	static PerformerHistogramBrowser LazyPerformerHistogramBrowser (
	        Zalsabex.Broker.Api.AlbumBrowserFilterInfo self,
	        AttachedProperty<
	                Zalsabex.Broker.Api.AlbumBrowserFilterInfo,
	        	PerformerHistogramBrowser
	        	> prop,
	        Zalsabex.Broker.Api.PerformerHistogramBrowser brokerbrowser
	)
	{
		var browser = prop.Get(self);
		
		if (browser != null)
			return browser;
		
		browser = new PerformerHistogramBrowser(brokerbrowser);
		prop.Set(self, browser);
		
		return browser;
	}
	
	// Discards the attached models when the broker info is discarded
	public static void CleanUpAttachedProperties (Zalsabex.Broker.Api.AlbumBrowserFilterInfo self)
	{
		// Slots that were never read are still null, so the null-conditional call skips them.
		foreach (var model in new[] {Composers, Conductors, Ensembles, Producers, Performers})
			model.Get(self)?.Discard();
	}
}
