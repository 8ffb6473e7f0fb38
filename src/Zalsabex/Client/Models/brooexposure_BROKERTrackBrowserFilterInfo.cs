/*
 * Extends the broker TrackBrowserFilterInfo with lazily built client histogram browsers: five for
 * performer roles and one for works. Each browser is built on its first read, kept in an attached
 * property keyed by the info object, and reused afterwards. CleanUpAttachedProperties discards any
 * browsers that were built. Besides the album fields, the ExposeProperty attributes also pair
 * snake_case names with the completeness counts, periods, forms and instrumentations.
 */
using Zalsabex.Client;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

[Zendazo.Extension(typeof(Zalsabex.Broker.Api.TrackBrowserFilterInfo))]
[Zendazo.ExposeProperty("is_in_library", "IsInLibrary")]
[Zendazo.ExposeProperty("is_in_library_count", "IsInLibraryCount")]
[Zendazo.ExposeProperty("is_not_in_library_count", "IsNotInLibraryCount")]
[Zendazo.ExposeProperty("is_played_count", "IsPlayedCount")]
[Zendazo.ExposeProperty("is_not_played_count", "IsNotPlayedCount")]
[Zendazo.ExposeProperty("is_favorite_count", "IsFavoriteCount")]
[Zendazo.ExposeProperty("is_live_count", "IsLiveCount")]
[Zendazo.ExposeProperty("is_not_live_count", "IsNotLiveCount")]
[Zendazo.ExposeProperty("is_complete_performance_count", "IsCompletePerformanceCount")]
[Zendazo.ExposeProperty("is_not_complete_performance_count", "IsNotCompletePerformanceCount")]
[Zendazo.ExposeProperty("qualities", "Qualities")]
[Zendazo.ExposeProperty("sources", "Sources")]
[Zendazo.ExposeProperty("genres", "Genres")]
[Zendazo.ExposeProperty("genreobjects", "GenreObjects")]
[Zendazo.ExposeProperty("roles", "Roles")]
[Zendazo.ExposeProperty("labels", "Labels")]
[Zendazo.ExposeProperty("periods", "Periods")]
[Zendazo.ExposeProperty("forms", "Forms")]
[Zendazo.ExposeProperty("instrumentations", "Instrumentations")]
public static class brooexposure_BROKERTrackBrowserFilterInfo
{
	/// <summary>
	/// Performer-role slots, each null until the matching getter builds a browser for that info.
	/// </summary>
	static AttachedProperty<
	                            Zalsabex.Broker.Api.TrackBrowserFilterInfo,
	        	            PerformerHistogramBrowser
	        	           >
	        Composers            = new(_ => null    as PerformerHistogramBrowser),
	        Conductors           = new(_ => null    as PerformerHistogramBrowser),
	        Ensembles            = new(_ => null    as PerformerHistogramBrowser),
	        Producers            = new(_ => null    as PerformerHistogramBrowser),
	        Performers           = new(_ => null    as PerformerHistogramBrowser)
	;
	
	/// <summary>
	/// Works needs its own slot type because its browser wraps WorkLite histogram items instead of
	/// PerformerLite ones.
	/// </summary>
	static AttachedProperty<
	                            Zalsabex.Broker.Api.TrackBrowserFilterInfo,
	        	            WorkHistogramBrowser
	        	           >
	        Works           = new(_ => null    as WorkHistogramBrowser)
	;

	/// <summary>
	/// Every getter reads the broker browser as an argument on each call, even when the cached
	/// model is returned.
	/// </summary>
	public static PerformerHistogramBrowser 	property_get_composers(Zalsabex.Broker.Api.TrackBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Composers,self.Composers);
	public static PerformerHistogramBrowser 	property_get_conductors(Zalsabex.Broker.Api.TrackBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Conductors,self.Conductors);
	public static PerformerHistogramBrowser 	property_get_ensembles(Zalsabex.Broker.Api.TrackBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Ensembles,self.Ensembles);
	public static PerformerHistogramBrowser 	property_get_producers(Zalsabex.Broker.Api.TrackBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Producers,self.Producers);
	public static PerformerHistogramBrowser 	property_get_performers(Zalsabex.Broker.Api.TrackBrowserFilterInfo self) => LazyPerformerHistogramBrowser(self,Performers,self.Performers);
	/// <summary>
	/// Follows the same get-or-create path as the performer getters, routed through the
	/// work-specific helper.
	/// </summary>
	public static WorkHistogramBrowser 		property_get_works(Zalsabex.Broker.Api.TrackBrowserFilterInfo self) => LazyWorkHistogramBrowser(self,Works,self.Works);

	/// <summary>
	/// Returns the stored browser when it is non-null; otherwise wraps brokerbrowser and stores it,
	/// so later reads of this info get the same instance, then returns it.
	/// </summary>
	static PerformerHistogramBrowser LazyPerformerHistogramBrowser (
	        Zalsabex.Broker.Api.TrackBrowserFilterInfo self,
	        AttachedProperty<
	                Zalsabex.Broker.Api.TrackBrowserFilterInfo,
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
	
	/// <summary>
	/// Same logic as the performer helper, typed for work histograms.
	/// </summary>
	static WorkHistogramBrowser LazyWorkHistogramBrowser (
	        Zalsabex.Broker.Api.TrackBrowserFilterInfo self,
	        AttachedProperty<
	                Zalsabex.Broker.Api.TrackBrowserFilterInfo,
	        	WorkHistogramBrowser
	        	> prop,
	        Zalsabex.Broker.Api.WorkHistogramBrowser brokerbrowser
	)
	{
		var browser = prop.Get(self);
		
		if (browser != null)
			return browser;
		
		browser = new WorkHistogramBrowser(brokerbrowser);
		prop.Set(self, browser);
		
		return browser;
	}
	
	// Discards the attached models when the broker info is discarded
	public static void CleanUpAttachedProperties (Zalsabex.Broker.Api.TrackBrowserFilterInfo self)
	{
		// The performer slots share one element type, so one array covers them; slots never built
		// are null and are skipped.
		foreach (var model in new[] {Composers, Conductors, Ensembles, Producers, Performers})
			model.Get(self)?.Discard();
		
		// Works has a different type and cannot join the first array, so it gets a loop of its
		// own.
		foreach (var model in new[] {Works})
			model.Get(self)?.Discard();
	}
}
