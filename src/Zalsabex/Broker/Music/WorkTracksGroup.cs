/*
 * Holds a fixed list of track rows for one group of a work, set once at construction, and hands
 * pages of them to clients through Load. ExcludeInLibrary strips rows linked to library tracks and
 * reports whether the group is left empty; after Discard, loads report Canceled.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music;

public class WorkTracksGroup : SharedObject<WorkTracksGroup, MediaThread>, Api.WorkTracksGroup
{
    private static Event<Action<Api.WorkTracksGroup>> ChangedEvent = new Event<Action<Api.WorkTracksGroup>>();
    private readonly SharedList<Api.TrackBrowserItem> _items = [];
    private readonly Library _library;
    private readonly bool _iscompleteperformance;

    public DataList<Api.TrackBrowserItem> Items => _items;
    internal bool ExcludeInLibrary()
    {
        // Returns true when every row was a library track, leaving the group with nothing to show.
        _items.RemoveAll(x => ((TrackBrowserItem)x).LibraryTrack != null);
        return _items.Count == 0;
    }

    internal WorkTracksGroup(Library library, IList<TrackBrowserItem> tracks, bool iscompleteperformance = false)
    {
        _library = library;
        _items.Replace(tracks.ToDataList());
        _iscompleteperformance = iscompleteperformance;
    }

    public void Load(int offset, int count, Base.ResultCallback cb_result)
    {
        Post(async clientcx =>
        {
            // Checked inside the posted work, so a load whose check has already passed still
            // completes after Discard.
            if (_isdead)
            {
                clientcx.Post(() => cb_result(Base.Status.Canceled));
                return;
            }
            var max_age = DateTime.UtcNow - TimeSpan.FromHours(4.0);
            var result = await BrowserHelpers.Load<TrackBrowserItem, TrackLite>(offset, count, _items.Select(x => (TrackBrowserItem)x).ToList(), ids => _library.LoadBrowserTracks(ids), id => _library.State.Metadata.GetCachedTrackLite(id, max_age));
            clientcx.Post(() => cb_result(result));
        });
    }

    private bool _isdead;

    public bool IsCompletePerformance => _iscompleteperformance;

    public void Discard()
    {
        // Set directly on the caller's thread rather than posted; loads that reach their check
        // afterwards report Canceled.
        _isdead = true;
    }

    public void OnChanged()
    {
        WriteBarrier();
        FireEvent<Action<Zalsabex.Broker.Api.WorkTracksGroup>>(ChangedEvent, h => h(this));
    }

    public event Action<Api.WorkTracksGroup> Changed
    {
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
}
