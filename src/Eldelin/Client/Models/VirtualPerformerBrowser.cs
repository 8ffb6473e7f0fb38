/*
 * Backs a performer view with a virtual query over main performers, and keeps a
 * PerformerFocusStats object in step with the same criteria. QueryMethod builds criteria from
 * Focus plus the UI language and show-hidden setting, and sends them to the broker's library for
 * the current profile. It then creates the stats on the first call or re-initialises them on later
 * ones. Discard disposes the stats before the base is discarded. The property_selection_* members
 * read flags, counts and performer and composer tag lists from _query, with false, zero or null
 * while it is null.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;
using Base;

namespace Eldelin.Client.Models
{
	public class VirtualPerformerBrowser : 
        VirtualBrowser<PerformerLite, PerformerBase, PerformerFocus, VirtualPerformerLiteQuery>
    {
        public VirtualPerformerBrowser(RootBase root) 
            : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        /// <summary>
        /// Builds the criteria from Focus on each call and then overrides three fields. These are
        /// the UI language, main performers only, and whether hidden items are included. The hidden
        /// flag is read from the global RootBase.Instance, not from _root.
        /// </summary>
        public PerformerQueryCriteria ToQueryCriteria()
        {
            PerformerQueryCriteria crit = Focus.ToQueryCriteria();
            crit.UiLanguage = _uiLanguage;

            // Set to true on every call, so the query asks for main performers whatever the focus
            // holds.
            crit.RequireIsMainPerformer = true;

            crit.IncludeHidden = RootBase.Instance.ShowHidden;

            return crit;
        }

	    protected override QueryMethodDelegate QueryMethod
	    {
            get
            {
                // Without a ready broker, the callback gets Status.NotLoggedIn and the method
                // returns before the stats code. On that path _stats is neither created nor
                // re-initialised.
                return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualPerformerLiteQuery> cb)
                {
                    if (!_root.BrokerReady) { cb(Status.NotLoggedIn); return; }
                    _root.Broker.Library.VirtualPerformerQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                        ToQueryCriteria(), virtparams, cb);

                    // The stats follow the query: they are created on the first sent query and
                    // re-initialised on each later one. ToQueryCriteria is called again for each
                    // use, so Focus and ShowHidden are read afresh at this point.
                    if (_stats == null) _stats = new PerformerFocusStats(_root, ToQueryCriteria());
                    else _stats.Init(ToQueryCriteria());
                };
            }
	    }

        /// <summary>
        /// Null until a query has been sent with a ready broker, and null again after Discard.
        /// property_stats hands it out as is, so readers must handle null.
        /// </summary>
        private PerformerFocusStats _stats;

        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            return new PerformerFocus();
        }

        public override void Discard()
        {
            // Clearing the field after disposing means a second Discard does not dispose the same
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

        public bool property_selection_supports_export
        {
            get
            {
                return _query != null ? _query.SelectionSupportsExport : false;
            }
        }

        public bool property_selection_supports_composer_export
        {
            get
            {
                return _query != null ? _query.SelectionSupportsComposerExport : false;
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

        public int property_selection_composer_exportable_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionComposerExportableCount;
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

        public IList<TagRet> property_selection_performer_tags
        {
            get
            {
                if (_query != null)
                {
                    // A tag is "All" when its count matches _query.SelectedCount and "Some"
                    // otherwise. With 4 items selected, a count of 4 gives "All" and a count of 2
                    // gives "Some". "All" sorts ahead of "Some", then tags are ordered by name.
                    return _query.SelectionPerformerTags
                        .Select(i => 
                            new TagRet() { Tag = i.Value, Selected =  i.Count == _query.SelectedCount ? "All" : "Some" })
                        .OrderBy(x => x.Selected)
                        .ThenBy(x => x.Tag.Name)
                        .ToList();
                }
                return null;
            }
        }

        public IList<TagRet> property_selection_composer_tags
        {
            get
            {
                if (_query != null)
                {
                    // Composer tags get the same All/Some marking and ordering as the performer
                    // tags.
                    return _query.SelectionComposerTags
                        .Select(i => 
                            new TagRet() { Tag = i.Value, Selected =  i.Count == _query.SelectedCount ? "All" : "Some" })
                        .OrderBy(x => x.Selected)
                        .ThenBy(x => x.Tag.Name)
                        .ToList();
                }
                return null;
            }
        }

        public PerformerFocusStats property_stats
        {
            // May be null; see _stats.
            get { return _stats; }
        }
    }
}
