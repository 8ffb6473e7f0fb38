/*
 * Exposes discovery result lists and adds a change counter, so bindings see a new value whenever
 * the result changes. The counter lives in an attached property keyed by the result instance.
 * Subscribe hooks Changed and Unsubscribe unhooks it, so the two must be paired to stop the
 * counting and notifications.
 */
using System;

using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
[ExposeProperty("works",                       "Works")]
[ExposeProperty("main_performers",             "MainPerformers")]
[ExposeProperty("albums_released_in_the_past", "AlbumsReleasedInThePast")]
[ExposeProperty("recently_imported_albums",    "RecentlyImportedAlbums")]
[ExposeProperty("recently_released_albums",    "RecentlyReleasedAlbums")]
[ExposeProperty("blast_from_past_albums",      "BlastFromPastAlbums")]
[ExposeProperty("albums_from_much_played_style","AlbumsFromMuchPlayedStyle")]
[ExposeProperty("track_collaborations",        "TrackCollaborations")]
[ExposeProperty("collaborators",               "Collaborators")]
[ExposeProperty("labels",                      "Labels")]
[ExposeProperty("style_decades",               "StyleDecades")]
[ExposeProperty("label_decades",               "LabelDecades")]
[ExposeProperty("styles",                      "Styles")]
[ExposeProperty("decades",                     "Decades")]
[ExposeProperty("hot_tracks",                  "HotTracks")]

[Extension(typeof(DiscoverResult))]
public static class brooexposure_BROKERDiscoverResult {
	/// <summary>
	/// A result that has never been counted reads as 0.
	/// </summary>
	private static AttachedProperty<DiscoverResult, int> SeqProperty = new AttachedProperty<DiscoverResult,int>(dd=>0);
	/// <summary>
	/// Running the handler first makes seq 1 right after subscribing; two later Changed events take
	/// it to 3.
	/// </summary>
	public static void Subscribe(DiscoverResult dd, Zendazo.BrooContext cx) { ev_changed(dd); dd.Changed += ev_changed; }
	public static void Unsubscribe(DiscoverResult dd, Zendazo.BrooContext cx) { dd.Changed -= ev_changed; }
	/// <summary>
	/// The counter is bumped before the notification, so listeners that read seq see the new
	/// number.
	/// </summary>
	private static void ev_changed(DiscoverResult dd) {SeqProperty.Set(dd,SeqProperty.Get(dd)+1); RootBase.Instance.NotifyChanged(dd); }

	public static int property_get_seq(DiscoverResult dd) { return SeqProperty.Get(dd); }
	public static void method_discard(DiscoverResult dd) { ((IDisposable)dd).Dispose(); }

} // static class brooexposure_BROKERDiscoverResult
} // namespace
