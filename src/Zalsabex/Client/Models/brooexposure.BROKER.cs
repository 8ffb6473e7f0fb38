/*
 * Adapts broker types (Swim, SwimDescription, Queue, TransportItem) for the Zendazo exposure
 * layer: each static class carries attributes that pair snake_case names with members of the type
 * it extends, and adds static functions whose first parameter is an instance of that type. Most
 * functions start an asynchronous broker call with a ResultCallback and hand the outcome to an
 * Action callback as a status string, plus a value or null when there is one. The SwimDescription
 * getters cache their lists per description and extend them later from album criteria. The Queue
 * functions turn browser positions into broker insertion points.
 */
namespace Zalsabex.Client.Models;

/// <summary>
/// Each exposing function forwards to the Swim and passes only the result's Status, cast to string,
/// to cb, so callers see success or failure but no payload.
/// </summary>
[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Swim))]
[Zendazo.ExposePropertyAttribute("is_enabled", "IsEnabled")]
[Zendazo.ExposePropertyAttribute("is_recomputing", "IsRecomputing")]
[Zendazo.ExposePropertyAttribute("description", "Description")]
[Zendazo.ExposePropertyAttribute("swim_type", "SwimType")]
[Zendazo.ExposePropertyAttribute("swim_status", "SwimStatus")]
[Zendazo.ExposePropertyAttribute("supports_feedback", "SupportsFeedback")]
[Zendazo.ExposeMethodAttribute("clear", "Clear")]
[Zendazo.ExposeMethodAttribute("feedback", "Feedback")]
[Zendazo.ExposeMethodAttribute("thumbs_up", "ThumbsUp")]
[Zendazo.ExposeMethodAttribute("thumbs_down", "ThumbsDown")]
[Zendazo.ExposeMethodAttribute("set_thumbs_up", "SetThumbsUp")]
[Zendazo.ExposeMethodAttribute("remove_items", "RemoveItems")]
[Zendazo.ExposePropertyAttribute("supports_explicit_filter", "SupportsExplicitFilter")]
[Zendazo.ExposePropertyAttribute("explicit_filter", "ExplicitFilter")]
[Zendazo.ExposePropertyAttribute("supports_library_only", "SupportsLibraryOnly")]
[Zendazo.ExposePropertyAttribute("library_only", "LibraryOnly")]
[Zendazo.ExposePropertyAttribute("supports_get_log", "SupportsGetLog")]
[Zendazo.ExposePropertyAttribute("debug_id", "DebugId")]
public static class brooexposure_BROKERSwim
{
public static void method_add_to_queue(Zalsabex.Broker.Api.Swim swim, System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem> items, System.Action<string> cb)
{
swim.AddToQueue(items, new Base.ResultCallback((Base.Result result) =>
{
cb.Invoke((string)result.Status);
})       );
}
public static void method_pick_another(Zalsabex.Broker.Api.Swim swim, System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem> items, System.Action<string> cb)
{
swim.PickAnother(items, new Base.ResultCallback((Base.Result result) =>
{
cb.Invoke((string)result.Status);
})       );
}
public static void method_set_library_only(Zalsabex.Broker.Api.Swim swim, bool value, System.Action<string> cb)
{
swim.SetLibraryOnly(value, new Base.ResultCallback((Base.Result result) =>
{
cb.Invoke((string)result.Status);
})       );
}
public static void method_set_explicit_filter(Zalsabex.Broker.Api.Swim swim, bool value, System.Action<string> cb)
{
swim.SetExplicitFilter(value, new Base.ResultCallback((Base.Result result) =>
{
cb.Invoke((string)result.Status);
})       );
}
/// <summary>
/// cb receives the full path of the written file, or null when GetLog fails or the write throws.
/// </summary>
public static void method_dump_log(Zalsabex.Broker.Api.Swim swim, System.Action<string> cb)
{
swim.GetLog(new Base.ResultCallback<string>((Base.Result<string> result) =>
{
if (result.IsSuccess)
{
// The name is fixed, so every dump goes to the same desktop file, and File.WriteAllText replaces
// whatever it held.
var filename = "ZalsabexRadioLog.txt";
var dest = System.IO.Path.Combine(Zalsabex.AppEnvironment.GetDesktopDirectory(), filename);
try
{
System.IO.File.WriteAllText(dest, result.Value);
cb.Invoke(dest);
}
catch (System.Exception e)
{
// The exception is logged and not rethrown; cb's null is the only sign of failure the caller gets.
Base.Log.WriteException("dump radio log", e);
cb.Invoke((string)null);
}
}
else
{
cb.Invoke((string)null);
}
})       );
}
/// <summary>
/// A browser is built only on success, bound to RootBase.Instance and this swim; on failure cb
/// still receives the status, with a null browser.
/// </summary>
public static void method_get_item_browser(Zalsabex.Broker.Api.Swim swim, System.Action<string, SwimItemBrowser> cb)
{
swim.UpcomingItemsQuery(
new Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>>(
(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>> res) =>
{
if (res.IsSuccess)
{
cb.Invoke(res.Status, new SwimItemBrowser(Zalsabex.Client.RootBase.Instance, swim, res.Value));
}
else
{
cb.Invoke(res.Status, (SwimItemBrowser)null);
}
})       );
}
}

[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.SwimDescription))]
[Zendazo.ExposePropertyAttribute("limit_to_seed", "LimitToSeed")]
[Zendazo.ExposePropertyAttribute("is_play_artist", "IsPlayArtist")]
[Zendazo.ExposePropertyAttribute("playlists", "Playlists")]
[Zendazo.ExposePropertyAttribute("composers", "Composers")]
[Zendazo.ExposePropertyAttribute("performers", "Performers")]
[Zendazo.ExposePropertyAttribute("tracks", "Tracks")]
[Zendazo.ExposePropertyAttribute("albums", "Albums")]
[Zendazo.ExposePropertyAttribute("works", "Works")]
[Zendazo.ExposePropertyAttribute("performances", "Performances")]
public static class brooexposure_BROKERSwimDescription
{
/// <summary>
/// The factory returns null, which the getters below read as "not computed yet" for a description.
/// </summary>
static Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.SwimDescription, System.Collections.Generic.IList<string>> GenresProperty
=new Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.SwimDescription, System.Collections.Generic.IList<string>>(
(Zalsabex.Broker.Api.SwimDescription s) => null );
static Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.SwimDescription, System.Collections.Generic.IList<string>> LabelsProperty
=new Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.SwimDescription, System.Collections.Generic.IList<string>>(
(Zalsabex.Broker.Api.SwimDescription s) => null );
static Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.SwimDescription, System.Collections.Generic.IList<string>> TagsProperty
=new Zalsabex.Client.AttachedProperty<Zalsabex.Broker.Api.SwimDescription, System.Collections.Generic.IList<string>>(
(Zalsabex.Broker.Api.SwimDescription s) => null );
/// <summary>
/// Returns Genres at once and caches that list; when AlbumCriteria is set, the criteria are
/// deserialized asynchronously and the album focus genres are appended afterwards.
/// </summary>
public static System.Collections.Generic.IList<string> property_get_genres(Zalsabex.Broker.Api.SwimDescription d)
{
var rv = GenresProperty.Get(d);
if (rv == null)
{
rv = System.Linq.Enumerable.ToList<string>(d.Genres);
if (d.AlbumCriteria != null)
{
Zalsabex.Client.RootBase.Instance.Broker.Library.DeserializeAlbumQuery(d.AlbumCriteria, new Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryCriteria>(
(Base.Result<Zalsabex.Broker.Api.AlbumQueryCriteria> res) =>
{
if (!res.IsSuccess) return;
// Concat builds a new list rather than changing the one already returned, so earlier callers keep
// their list; the cache is replaced and NotifyChanged(d) signals that d's values changed.
rv = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Concat<string>(rv, System.Linq.Enumerable.Select<GenreFocusUnit, string>(new AlbumFocus(res.Value).property_genres, ((GenreFocusUnit x) => x.Value))));
                GenresProperty.Set(d, rv);
                Zalsabex.Client.RootBase.Instance.NotifyChanged(d);
})  );
}
// Storing the base list before any callback arrives makes later calls return it without starting
// another deserialization; if deserialization fails, the base list stays cached with no retry.
GenresProperty.Set(d, rv);
}
return rv;
}
/// <summary>
/// Same caching and async extension as genres, keeping only each tag's Name from both the
/// description and the album focus.
/// </summary>
public static System.Collections.Generic.IList<string> property_get_tags(Zalsabex.Broker.Api.SwimDescription d)
{
var rv = TagsProperty.Get(d);
if (rv == null)
{
rv = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select(d.Tags, ((Zalsabex.Broker.Api.SwimTagDescription x) => x.Name)));
if (d.AlbumCriteria != null)
{
Zalsabex.Client.RootBase.Instance.Broker.Library.DeserializeAlbumQuery(d.AlbumCriteria, new Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryCriteria>(
(Base.Result<Zalsabex.Broker.Api.AlbumQueryCriteria> res) =>
{
if (!res.IsSuccess) return;
rv = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Concat<string>(rv, System.Linq.Enumerable.Select<TagFocusUnit, string>(new AlbumFocus(res.Value).property_tags, ((TagFocusUnit x) => x.Value.Name))));
                TagsProperty.Set(d, rv);
                Zalsabex.Client.RootBase.Instance.NotifyChanged(d);
})  );
}
TagsProperty.Set(d, rv);
}
return rv;
}
/// <summary>
/// Same pattern as genres, over Labels.
/// </summary>
public static System.Collections.Generic.IList<string> property_get_labels(Zalsabex.Broker.Api.SwimDescription d)
{
var rv = LabelsProperty.Get(d);
if (rv == null)
{
rv = System.Linq.Enumerable.ToList<string>(d.Labels);
if (d.AlbumCriteria != null)
{
Zalsabex.Client.RootBase.Instance.Broker.Library.DeserializeAlbumQuery(d.AlbumCriteria, new Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryCriteria>(
(Base.Result<Zalsabex.Broker.Api.AlbumQueryCriteria> res) =>
{
                    if (!res.IsSuccess) return;
                    rv = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Concat<string>(rv, System.Linq.Enumerable.Select<LabelFocusUnit, string>(new AlbumFocus(res.Value).property_labels, ((LabelFocusUnit x) => x.Value))));
LabelsProperty.Set(d, rv);
Zalsabex.Client.RootBase.Instance.NotifyChanged(d);
})  );
}
LabelsProperty.Set(d, rv);
}
return rv;
}
}

[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.Queue))]
[Zendazo.ExposePropertyAttribute("length_seconds", "LengthSeconds")]
[Zendazo.ExposePropertyAttribute("count", "Count")]
[Zendazo.ExposePropertyAttribute("length_seconds_remaining", "LengthSecondsRemaining")]
[Zendazo.ExposePropertyAttribute("track_count_remaining", "TrackCountRemaining")]
[Zendazo.ExposeMethodAttribute("remove_all", "RemoveAll")]
[Zendazo.ExposeMethodAttribute("remove_items", "RemoveItems")]
public static class brooexposure_BROKERQueue
{
/// <summary>
/// With no current item this reports Count, one past the last index; for example, a queue of 5 with
/// none current gives 5.
/// </summary>
public static int property_get_current_item_index(Zalsabex.Broker.Api.Queue self)
{ return self.CurrentItemIndex ?? self.Count; }
/// <summary>
/// Starting() runs before the type checks, so it has already run when an unsupported type throws
/// InvalidOperationException.
/// </summary>
public static void method_skip_to(Zalsabex.Broker.Api.Queue q, object o)
{
ZalsabexPlayActions.Starting();
if (o is Zalsabex.Broker.Api.TransportTrack)
{
q.PlayFromHere((Zalsabex.Broker.Api.TransportTrack)o);
}
else if (o is Zalsabex.Broker.Api.TransportItem)
{
q.PlayFromHere((Zalsabex.Broker.Api.TransportItem)o);
}
else
{
throw new System.InvalidOperationException("expected BROKER.TransportTrack or BROKER.TransportItem in skip_to, instead got: " + o.GetType());
}
}
/// <summary>
/// Same dispatch as skip_to, but calls Play instead of PlayFromHere.
/// </summary>
public static void method_play_now(Zalsabex.Broker.Api.Queue q, object o)
{
ZalsabexPlayActions.Starting();
if (o is Zalsabex.Broker.Api.TransportTrack)
{
q.Play((Zalsabex.Broker.Api.TransportTrack)o);
}
else if (o is Zalsabex.Broker.Api.TransportItem)
{
q.Play((Zalsabex.Broker.Api.TransportItem)o);
}
else
{
throw new System.InvalidOperationException("expected BROKER.TransportTrack or BROKER.TransportItem in play_now, instead got: " + o.GetType());
}
}
/// <summary>
/// On success builds a QueueItemBrowser over the query result; otherwise cb receives the status and
/// a null browser.
/// </summary>
public static void method_get_item_browser(Zalsabex.Broker.Api.Queue q, System.Action<string, QueueItemBrowser> cb)
{
q.ItemsQuery(
new Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>>(
(Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>> res) =>
{
if (res.IsSuccess)
{
cb.Invoke(res.Status, new QueueItemBrowser(Zalsabex.Client.RootBase.Instance, q, res.Value));
}
else
{
cb.Invoke(res.Status, (QueueItemBrowser)null);
}
})       );
}
/// <summary>
/// Moves exactly one item with movedtoend false, so the item goes to the beginning or is placed
/// relative to a neighbour.
/// </summary>
public static void method_move_item(Zalsabex.Broker.Api.Queue q, QueueItemBrowser browser, int idx, int newidx, System.Action<string> cb)
{
method_move_items(q, browser, idx, 1, newidx, false, cb);
}
/// <summary>
/// Takes count consecutive items from browser positions idx to idx+count-1, then picks one
/// insertion point from newidx; the branches are tested in order, and the first match sends the
/// move.
/// </summary>
public static void method_move_items(Zalsabex.Broker.Api.Queue q, QueueItemBrowser browser, int idx, int count, int newidx, bool movedtoend, System.Action<string> cb)
{
var moveitems = new System.Collections.Generic.List<Zalsabex.Broker.Api.TransportItem>();
var curidx = idx;
while (count--!=0)
{
moveitems.Add(browser[curidx++].Data);
}
Base.Log.WriteWarning("moving {0} queue items from {1} to {2} (queue size is {3}, browser size is {4})",
moveitems.Count, idx, newidx, q.Count, browser.Count);
// Index 0 is tested before movedtoend, so a drop at 0 always goes to the beginning.
if (newidx==0)
{
q.MoveItems(moveitems, Zalsabex.Broker.Api.InsertionPoint.Beginning, null,
            new Base.ResultCallback( (Base.Result res) => { cb.Invoke(res.Status); } ));
return;
}
if (movedtoend)
{
q.MoveItems(moveitems, Zalsabex.Broker.Api.InsertionPoint.End, null,
            new Base.ResultCallback( (Base.Result res) => { cb.Invoke(res.Status); } ));
return;
}
// A target at or beyond the last position anchors after the item at browser[q.Count-1]; with Count
// 10, newidx 9 inserts after item 9.
if (newidx>=q.Count-1)
{
q.MoveItems(moveitems, Zalsabex.Broker.Api.InsertionPoint.After, browser[q.Count-1].Data,
            new Base.ResultCallback( (Base.Result res) => { cb.Invoke(res.Status); } ));
return;
}
// Moving up places the block in front of the item now at newidx; with idx 5 and newidx 2 it lands
// before browser[2].
if (newidx<idx)
{
q.MoveItems(moveitems, Zalsabex.Broker.Api.InsertionPoint.Before, browser[newidx].Data,
            new Base.ResultCallback( (Base.Result res) => { cb.Invoke(res.Status); } ));
return;
}
// Moving down anchors one further on, so the block ends up right after the item at newidx; with
// idx 2 and newidx 5 it goes before browser[6]. The branch above leaves newidx below Count-1 here,
// so newidx+1 is still in range.
if (newidx>=idx+1)
{
q.MoveItems(moveitems, Zalsabex.Broker.Api.InsertionPoint.Before, browser[newidx+1].Data,
            new Base.ResultCallback( (Base.Result res) => { cb.Invoke(res.Status); } ));
return;
}
// Only reached when newidx equals idx: nothing is sent, and cb still receives a status.
Base.Log.WriteWarning("unknown condition moving queue items from {0} to {1}",
newidx, idx);
cb.Invoke(Base.Status.Success);
}
}

[Zendazo.ExtensionAttribute(typeof(Zalsabex.Broker.Api.TransportItem))]
[Zendazo.ExposePropertyAttribute("tracks", "Tracks")]
[Zendazo.ExposePropertyAttribute("is_current", "IsCurrent")]
[Zendazo.ExposePropertyAttribute("is_from_swim", "IsFromSwim")]
[Zendazo.ExposePropertyAttribute("is_thumbs_up", "IsThumbsUp")]
public static class brooexposure_BROKERTransportItem
{
/// <summary>
/// Reads the first track only, so the item must have at least one track.
/// </summary>
public static System.Sooid property_get_profile_id(Zalsabex.Broker.Api.TransportItem self)
{ return self.Tracks[0].ProfileId; }
/// <summary>
/// Total length is the sum of the track lengths; an item with no tracks gives 0.
/// </summary>
public static int property_get_length_seconds(Zalsabex.Broker.Api.TransportItem self)
{
return System.Linq.Enumerable.Sum(self.Tracks, (Zalsabex.Broker.Api.TransportTrack x) => x.Track.LengthSeconds);
}
/// <summary>
/// Returns null only when no track has LastPlayed; otherwise it takes the latest value, since Max
/// over nullables skips nulls, converted to local time.
/// </summary>
public static System.Nullable<System.DateTime> property_get_last_played(Zalsabex.Broker.Api.TransportItem self)
{
if (System.Linq.Enumerable.All(self.Tracks, (Zalsabex.Broker.Api.TransportTrack x) => !x.LastPlayed.HasValue))
{
return default(System.Nullable<System.DateTime>);
}
return System.Linq.Enumerable.Max(self.Tracks, (Zalsabex.Broker.Api.TransportTrack x) => x.LastPlayed).Value.ToLocalTime();
}
/// <summary>
/// Sums SecondsPlayed over all tracks, so partly played tracks count toward the total.
/// </summary>
public static int property_get_seconds_played(Zalsabex.Broker.Api.TransportItem self)
{
return System.Linq.Enumerable.Sum(self.Tracks, (Zalsabex.Broker.Api.TransportTrack x) => x.SecondsPlayed);
}
}
