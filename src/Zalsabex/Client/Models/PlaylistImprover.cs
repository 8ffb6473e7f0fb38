/*
 * Wraps one kind of playlist improvement (remove duplicates, match unavailable, match to library
 * or upgrade quality) for the UI, keeping a per-item selection of which suggested changes to
 * apply. The model reads its improver from the playlist's helper, builds a map from old playlist
 * item id to suggested change, and marks every eligible item selected. Refresh rebuilds both maps
 * from the current helper while keeping earlier choices, and Commit sends the chosen items to the
 * improver. Every state change is pushed through the root's NotifyChanged. The exposure class and
 * utility below give script-facing names and parse the type string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// One instance serves one playlist and one improver type; _type stays fixed while _playlist,
    /// _helper and _cur_improver can be replaced by Refresh.
    /// </summary>
    public class PlaylistImprover
    {
        readonly Zalsabex.Logging.Logger Log;
		RootBase _root;
		Guid _id;

        Playlist _playlist;
        PlaylistImproverHelper _helper;
        Zalsabex.Broker.Api.PlaylistImprover _cur_improver;
        PlaylistImproverType _type;
        /// <summary>
        /// Keyed by playlist item id; only eligible items are present, and the value is whether the
        /// user keeps that change, so a missing key means the item cannot be improved.
        /// </summary>
        Dictionary<long, bool> _selected;
        /// <summary>
        /// Same keys as the improver's items (old item id), holding the full suggestion that Commit
        /// and the lookup methods read.
        /// </summary>
        Dictionary<long, ImprovedItem> _improveditemsmap;
        bool _is_loading;
        /// <summary>
        /// Bumped on each Refresh; a refresh whose number no longer matches reports Cancelled.
        /// </summary>
        int _refresh_seq = 0;

        public PlaylistImproverHelper Helper { get { return _helper; } }

        public Zalsabex.Broker.Api.PlaylistImprover CurImprover { get { return _cur_improver; } }

        public PlaylistImproverType Type { get { return _type; } }

        public Dictionary<long, bool> Selected { get { return _selected; } }

        /// <summary>
        /// Counts kept changes, e.g. {1:true, 2:false, 3:true} gives 2 while TotalCount gives 3.
        /// </summary>
        public int SelectedCount { get { return _selected.Values.Where(x => x == true).Count(); } }

        public int TotalCount { get { return _selected.Count; } }

        /// <summary>
        /// True once any eligible change has been deselected; with everything still selected it is
        /// false.
        /// </summary>
        public bool HasChanges { get { return _selected.Values.Any(x => x == false); } }

        /// <summary>
        /// Also reports loading while the helper itself is still computing.
        /// </summary>
        public bool IsLoading { get { return _is_loading || (_helper?.IsLoading ?? false);} }

        public PlaylistImprover(RootBase root, Playlist pl, string type)
        {
            _root = root;
            _id = System.Guid.NewGuid();
            _is_loading = true;
            _playlist = pl;
            _helper = pl.ImproverHelper;

            // Throws for a string that is not one of the four improver type names.
            _type = type.ToPlaylistImproverType();
            _cur_improver = _GetImprover(_type);

            if (_helper != null)
                _helper.Changed += ev_helper_changed;

            Log = new Zalsabex.Logging.Logger(null, null, null,
                        new[] { "playlistimprover", $"id={_id.ToString().Substring(0, 4)} name={_playlist?.Name}" }, null, false);

            _selected = new Dictionary<long, bool>();
            _improveditemsmap = new Dictionary<long, ImprovedItem>();

            if (_cur_improver != null)
            {
                foreach (var o in _cur_improver.ImprovedItems)
                {
                    _improveditemsmap[o.OldItem.PlaylistItemId] = o;

                    // For duplicate removal the eligible entries are those without a replacement;
                    // for the other types only entries with a replacement are eligible. Entries
                    // failing both tests get no selection key.
                    if (_cur_improver.ImproverType == PlaylistImproverType.RemoveDuplicates && o.NewItem == null)
                        _selected[o.OldItem.PlaylistItemId] = true;
                    else if (_cur_improver.ImproverType != PlaylistImproverType.RemoveDuplicates && o.NewItem != null)
                        _selected[o.OldItem.PlaylistItemId] = true;
                }
            }
            _is_loading = false;
            _root.NotifyChanged(this);

            string action = null;
            // The action name is derived from the improver actually found, so with no helper or no
            // improver of this type no analytics event is sent.
            switch (_cur_improver?.ImproverType)
            {
                case PlaylistImproverType.MatchUnavailable: action = "unavailable_match"; break;
                case PlaylistImproverType.MatchToLibrary: action = "library_match"; break;
                case PlaylistImproverType.RemoveDuplicates: action = "duplicates_removed"; break;
                case PlaylistImproverType.UpgradeQuality: action = "upgrade_quality"; break;
                default: break;
            }

            if (action != null)
            {
                Zalsabex.Analytics.EventManager.Instance.Report(
                    new Zalsabex.Analytics.Event[]
                    {
                    new Zalsabex.Analytics.Event
                    {
                        Type = "core.library.playlist_improver.action_clicked",
                        Properties = { {"playlist_id", _playlist.PlaylistId }, { "playlist_name", _playlist.Name },
                            { "playlist_improvements_prompted_count", _cur_improver?.ImproveCount }, { "action", action } }
                    }
                    });
            }
        }

        void ev_helper_changed(PlaylistImproverHelper helper)
        {
            this.Refresh("helper changed", _ => { }); // playlist ref may have changed! Needs an actual lookup
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Maps the type name to the matching helper property; returns null without a helper and
        /// throws on an unrecognised name.
        /// </summary>
        Zalsabex.Broker.Api.PlaylistImprover _GetImprover(string type)
        {
            if (_helper == null)
                return null;

            if (type == PlaylistImproverType.RemoveDuplicates.ToString()) return _helper.RemoveDuplicates;
            if (type == PlaylistImproverType.MatchUnavailable.ToString()) return _helper.MatchUnavailable;
            if (type == PlaylistImproverType.UpgradeQuality.ToString()) return _helper.UpgradeQuality;
            if (type == PlaylistImproverType.MatchToLibrary.ToString()) return _helper.MatchToLibrary;

            throw new Exception("Invalid type");
        }

        Zalsabex.Broker.Api.PlaylistImprover _GetImprover(PlaylistImproverType type)
        {
            return _GetImprover(type.ToString());
        }

        /// <summary>
        /// The callback gets Cancelled, Failed, Loading or Success; Failed also discards the model,
        /// and Loading means a later helper change or reload will refresh again.
        /// </summary>
        public void Refresh(string reason, Action<ImproverRefreshStatus> cb)
        {
            _refresh_seq = _refresh_seq+1;
            var seq = _refresh_seq;
            Log.WriteInfo($"attempting to refresh playlistimprover for type={_type} seq={seq} reason={reason ?? "n/a"}");
            if (seq != _refresh_seq)
            {
                Log.WriteInfo($"   cancelled due to new refresh request");
                cb(ImproverRefreshStatus.Cancelled);
                return;
            }

            void set_loading(bool is_loading)
            {
                _is_loading = is_loading;
                _root.NotifyChanged(this);
            }

            set_loading(true);

            // Re-resolves the playlist by id so a replaced playlist object is picked up; a deleted
            // playlist ends the model.
            _playlist = _root.Playlists.AllPlaylists.FirstOrDefault(x => x.PlaylistId == _playlist.PlaylistId);
            if (_playlist == null)
            {
                Log.WriteInfo($"playlist is null, nothing to do");
                set_loading(false);
                cb(ImproverRefreshStatus.Failed);
                this.Discard();
                return;
            }

            // The old helper is kept while it loads, and its Changed event triggers the next
            // Refresh.
            if (_helper != null && _helper.IsLoading)
            {
                Log.WriteInfo($"helper is still loading, waiting for it to finish");
                set_loading(true);
                cb(ImproverRefreshStatus.Loading);
                return;
            }

            _helper = _playlist.ImproverHelper;
            if (_helper == null)
            {
                Log.WriteInfo($"helper is null, trying to load it again");
                // With no helper, the broker is asked to generate one; on success the handler is
                // attached and Refresh runs again, while the first caller only hears Loading.
                _root.Broker.Library.Playlists.GeneratePlaylistImprover(_playlist, res =>
                {
                    if (!res.IsSuccess || _playlist.ImproverHelper == null)
                    {
                        Log.WriteInfo($"   failed to load helper");
                        set_loading(false);
                        cb(ImproverRefreshStatus.Failed);
                        this.Discard();
                        return;
                    }
                    Log.WriteInfo($"   loaded helper, hooking it up and listening for changes");
                    _helper = _playlist.ImproverHelper;
                    _helper.Changed -= ev_helper_changed;  // hate weird event impl
                    _helper.Changed += ev_helper_changed;
                    set_loading(true);
                    this.Refresh("hooked up helper", _ => { });
                    cb(ImproverRefreshStatus.Loading);
                });
                return;
            }
            // Removing before adding leaves one handler when the same helper is hooked on repeated
            // refreshes.
            _helper.Changed -= ev_helper_changed;  // hate weird event impl
            _helper.Changed += ev_helper_changed;

            _cur_improver = _GetImprover(_type);
            // An improver with nothing to improve is treated like a missing one and ends the
            // model.
            if (_cur_improver == null || _cur_improver.ImproveCount == 0)
            {
                Log.WriteInfo($"improver is null, nothing to do");
                set_loading(false);
                cb(ImproverRefreshStatus.Failed);
                this.Discard();
                return;
            }

            var selectedmap = new Dictionary<long, bool>();
            var improveditemsmap = new Dictionary<long, ImprovedItem>();
            foreach (var o in _cur_improver.ImprovedItems)
            {
                var plid = o.OldItem.PlaylistItemId;
                improveditemsmap[plid] = o;

                if (_cur_improver.ImproverType == PlaylistImproverType.RemoveDuplicates && o.NewItem == null)
                    selectedmap[plid] = _selected.TryGetValue(plid, out var v) ? v : true;
                else if (_cur_improver.ImproverType != PlaylistImproverType.RemoveDuplicates && o.NewItem != null)
                    selectedmap[plid] = _selected.TryGetValue(plid, out var v) ? v : true;
            }
            _selected = selectedmap;
            _improveditemsmap = improveditemsmap;

            set_loading(false);
            Log.WriteInfo($"helper successfully loaded");
            cb(ImproverRefreshStatus.Success);
        }

        /// <summary>
        /// Leaves an empty model: afterwards nothing can be improved, nothing is selected and
        /// Commit sends an empty list.
        /// </summary>
        public void Discard()
        {
            _selected.Clear();
            _improveditemsmap.Clear();
            if (_helper != null)
            {
                _helper.Changed -= ev_helper_changed;
            }
            _root.NotifyChanged(this);
        }

        public bool CanBeImproved(PlaylistItem playlistitem)
        {
            if (playlistitem == null || !_selected.ContainsKey(playlistitem.PlaylistItemId)) return false;
            return true;
        }

        public PlaylistItem GetImprovedPlaylistItem(PlaylistItem playlistitem)
        {
            if (!CanBeImproved(playlistitem)) return null;

            var plid = playlistitem.PlaylistItemId;

            // Duplicate removal has no replacement, so the old item itself is the item the change
            // applies to.
            if (_cur_improver.ImproverType == PlaylistImproverType.RemoveDuplicates)
                return _improveditemsmap[plid].OldItem;

            return _improveditemsmap[plid].NewItem;
        }

        public bool IsSelected(PlaylistItem playlistitem)
        {
            if (!CanBeImproved(playlistitem)) return false;
            return _selected[playlistitem.PlaylistItemId];
        }

        /// <summary>
        /// Returns the item to show: the suggested item when its change is kept, otherwise the
        /// original, so unselected or ineligible items pass through unchanged.
        /// </summary>
        public PlaylistItem GetSelectedItem(PlaylistItem sourcepli)
        {
            if (!IsSelected(sourcepli)) return sourcepli;

            var plid = sourcepli.PlaylistItemId;

            if (_cur_improver.ImproverType == PlaylistImproverType.RemoveDuplicates)
                return _improveditemsmap[plid].OldItem;

            return _improveditemsmap[plid].NewItem;
        }

        /// <summary>
        /// Toggles the choice rather than setting it, so two calls restore the original state.
        /// </summary>
        public void Select(PlaylistItem playlistitem)
        {
            if (!CanBeImproved(playlistitem))
            {
                Log.WriteInfo($"select called on item that cannot be improved");
                return;
            }

            _selected[playlistitem.PlaylistItemId] = !_selected[playlistitem.PlaylistItemId];
            _root.NotifyChanged(this);
        }

        public void SelectAll(bool select)
        {
            // Iterates a copy of the keys, because writing into a Dictionary while enumerating its
            // Keys can invalidate the enumerator.
            foreach (var pliid in new List<long>(_selected.Keys))
            {
                _selected[pliid] = select;
            }
            _root.NotifyChanged(this);
        }

        /// <summary>
        /// Sends only kept suggestions, e.g. 3 of 5 when two were deselected; the callback receives
        /// the result's status string.
        /// </summary>
        public void Commit(Action<string> cb)
        {
            var improveditems = new List<ImprovedItem>();
            foreach (var kvp in _selected)
            {
                if (kvp.Value)
                    improveditems.Add(_improveditemsmap[kvp.Key]);
            }
            Log.WriteWarning($"committing {improveditems.Count} changes out of {_selected.Count} possible improvements");
            _cur_improver.CommitImprovements(improveditems, result =>
            {
                Log.WriteInfo("commit result: " + result);
                cb(result.Status);
                _root.NotifyChanged(this);
            });
        }
    }

    /// <summary>
    /// Parses an improver type from its enum name; matching is exact and case-sensitive, and any
    /// other string throws.
    /// </summary>
    public static class PlaylistImproverUtil
    {
        public static PlaylistImproverType ToPlaylistImproverType(this string s)
        {
            if (s == PlaylistImproverType.RemoveDuplicates.ToString()) return PlaylistImproverType.RemoveDuplicates;
            if (s == PlaylistImproverType.MatchUnavailable.ToString()) return PlaylistImproverType.MatchUnavailable;
            if (s == PlaylistImproverType.UpgradeQuality.ToString()) return PlaylistImproverType.UpgradeQuality;
            if (s == PlaylistImproverType.MatchToLibrary.ToString()) return PlaylistImproverType.MatchToLibrary;

            throw new Exception("Invalid type");
        }
    }

	/// <summary>
	/// Makes the model's members reachable from script under the snake_case names given in each
	/// attribute.
	/// </summary>
	[Zendazo.Extension(typeof(PlaylistImprover))]
	[Zendazo.ExposeMethod("get_improved_playlist_item", "GetImprovedPlaylistItem")]
	[Zendazo.ExposeProperty("helper", "Helper")]
	[Zendazo.ExposeProperty("cur_improver", "CurImprover")]
	[Zendazo.ExposeProperty("type", "Type")]
	[Zendazo.ExposeProperty("selected", "Selected")]
	[Zendazo.ExposeMethod("is_selected", "IsSelected")]
	[Zendazo.ExposeMethod("get_selected_item", "GetSelectedItem")]
	[Zendazo.ExposeMethod("select", "Select")]
	[Zendazo.ExposeMethod("select_all", "SelectAll")]
	[Zendazo.ExposeMethod("commit", "Commit")]
	[Zendazo.ExposeProperty("selected_count", "SelectedCount")]
	[Zendazo.ExposeProperty("total_count", "TotalCount")]
	[Zendazo.ExposeProperty("has_changes", "HasChanges")]
	[Zendazo.ExposeMethod("refresh", "Refresh")]
	[Zendazo.ExposeMethod("discard", "Discard")]
	[Zendazo.ExposeProperty("is_loading", "IsLoading")]
    public static class brooexposure_PlaylistImprover
    {
		/// <summary>
		/// Accepts a plain playlist item or a virtual query element wrapping one; any other object,
		/// including null, gives false.
		/// </summary>
		public static bool method_can_be_improved(PlaylistImprover improvermodel, object item)
		{
			if (item is Zalsabex.Broker.Api.PlaylistItem p1)
				return improvermodel.CanBeImproved(p1);

			if (item is Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> p2)
				return improvermodel.CanBeImproved(p2.Data);

			return false;
		}
    }
}
