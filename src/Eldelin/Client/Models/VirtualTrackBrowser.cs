/*
 * Backs a track view with a virtual query and keeps a TrackFocusStats object fed with the same
 * criteria. QueryMethod builds criteria from Focus, the UI language and the show-hidden setting,
 * and sends them to the broker's library for the current profile. It then creates the stats on the
 * first call or re-initialises them after that. Discard disposes the stats before discarding the
 * base. The constructor hooks broker-ready and show-hidden changes. The selection members read
 * flags, counts and tags from _query, with false, zero or null while it is null.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;
using Base;

namespace Eldelin.Client.Models
{
	public class VirtualTrackBrowser : 
        VirtualBrowser<TrackLite, TrackBase, TrackFocus, VirtualTrackLiteQuery>
    {
        public VirtualTrackBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public TrackQueryCriteria ToQueryCriteria()
        {
            // Built from Focus on each call, then given the UI language and the global show-hidden
            // setting from RootBase.Instance. Unlike the performer criteria, no main-performer
            // restriction is added.
            TrackQueryCriteria crit = Focus.ToQueryCriteria();
            crit.UiLanguage = _uiLanguage;

            crit.IncludeHidden = RootBase.Instance.ShowHidden;

            return crit;
        }

	    protected override QueryMethodDelegate QueryMethod
	    {
	        get
	        {
                // Without a ready broker, the callback gets Status.NotLoggedIn and the method
                // returns before the query and the stats code.
                return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualTrackLiteQuery> cb)
                {
                    if (!_root.BrokerReady) { cb(Status.NotLoggedIn); return; }
                    _root.Broker.Library.VirtualTrackQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                        ToQueryCriteria(), virtparams, cb);

                    // The stats are created on the first sent query and re-initialised on each
                    // later one. Criteria are rebuilt for this call, so they reflect Focus and
                    // ShowHidden as they are now.
                    if (_stats == null) _stats = new TrackFocusStats(_root, ToQueryCriteria());
                    else _stats.Init(ToQueryCriteria());
                };
            }
	    }

        /// <summary>
        /// Null until a query is sent with a ready broker, and null again after Discard;
        /// property_stats can therefore return null.
        /// </summary>
        private TrackFocusStats _stats;

        protected override TrackFocus CreateDefaultFocusRequest()
        {
            return new TrackFocus();
        }

        public override void Discard()
        {
            // Clearing the field after disposing keeps a repeated Discard from disposing the same
            // stats twice.
            if (_stats != null) { _stats.Dispose(); _stats = null; }
            base.Discard();
        }
    
        // Selection data
        /////////////////

        public bool property_selection_contains_library_items
        {
            get
            {
                // Every selection member returns false, 0 or null while _query is null.
                return _query != null ? _query.SelectionContainsLibraryItems : false;
            }
        }

        public bool property_selection_contains_local_items
        {
            get
            {
                return _query != null ? _query.SelectionContainsLocalItems : false;
            }
        }

        public bool property_selection_supports_export
        {
            get
            {
                return _query != null ? _query.SelectionSupportsExport : false;
            }
        }

        public bool property_selection_supports_add_to_library
        {
            get
            {
                return _query != null ? _query.SelectionSupportsAddToLibrary : false;
            }
        }

        public int property_selection_addable_listen_later_items_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionAddableListenLaterItemsCount;
            }
        }

        public int property_selection_removable_listen_later_items_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionRemovableListenLaterItemsCount;
            }
        }

        public int property_selection_is_identified_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsIdentifiedCount;
            }
        }

        public int property_selection_editable_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionEditableCount;
            }
        }

        public int property_selection_exportable_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionExportableCount;
            }
        }

        public int property_selection_is_favorite_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsFavoriteCount;
            }
        }

        public int property_selection_is_banned_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsBannedCount;
            }
        }

        public int property_selection_is_hidden_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsHiddenCount;
            }
        }

        public int property_selection_not_is_hidden_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionNotIsHiddenCount;
            }
        }

        public int property_selection_is_playable_count
        {
            get
            {
                // ?? 0 gives the same zero fallback as the explicit null checks above.
                return _query?.SelectionIsPlayableCount ?? 0;
            }
        }

        public bool property_selection_is_all_tidal
        {
            get
            {
                return _query?.SelectionIsAllTidal ?? false;
            }
        }

        public bool property_selection_is_all_qobuz
        {
            get
            {
                return _query?.SelectionIsAllQobuz ?? false;
            }
        }

        public bool property_selection_is_all_kkbox
        {
            get
            {
                return _query?.SelectionIsAllKKBox ?? false;
            }
        }

        public IList<TagRet> property_selection_tags
        {
            get
            {
                if (_query != null)
                {
                    // A tag is "All" when its count equals _query.SelectedCount and "Some"
                    // otherwise. With 2 selected tracks, a tag on both is "All" and a tag on one
                    // is "Some". "All" sorts first, then tags are ordered by name.
                    return _query.SelectionTags
                        .Select(i => 
                            new TagRet() { Tag = i.Value, Selected =  i.Count == _query.SelectedCount ? "All" : "Some" })
                        .OrderBy(x => x.Selected)
                        .ThenBy(x => x.Tag.Name)
                        .ToList();
                }
                // Returns null rather than an empty list when there is no query.
                return null;
            }
        }

        public TrackFocusStats property_stats
        {
            // May be null; see _stats.
            get { return _stats; }
        }
    }
}
