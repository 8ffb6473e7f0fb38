/*
 * Presents the items of one folder as a virtual browser whose query is built when browsing starts.
 * The folder is either assigned directly or named by a location id and relative path. On the first
 * query without a folder, the broker looks the folder up and caches it in _folder, then runs the
 * item query with criteria taken from the focus. Each setter notifies the root so bound views
 * refresh. Selection and count properties read through to the current query and fall back to
 * false, zero or null while there is no query.
 */
using Base;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Client.Models
{
    public class VirtualFolderItemBrowser : VirtualBrowser<FolderItem, FolderItem, FolderItemFocus, VirtualFolderItemQuery>
    {
        Folder _folder;
        /// <summary>
        /// These two fields matter only while _folder is null. Once a folder is set or resolved,
        /// the getters report the folder's own content location instead.
        /// </summary>
        Guid _location_id;
        string _relative_path;

        public VirtualFolderItemBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public FolderItemQueryCriteria ToQueryCriteria()
        {
            return Focus.ToQueryCriteria();
        }

        protected override FolderItemFocus CreateDefaultFocusRequest()
        {
            return new FolderItemFocus();
        }

        public Folder property_folder { get { return _folder; } set { _folder = value; _root.NotifyChanged(this); } }
        public string property_relative_path { get { return _folder != null ? _folder.ContentLocation.RelativePath : _relative_path; } set { _relative_path = value; _root.NotifyChanged(this); } }
        /// <summary>
        /// Setting null stores Guid.Empty, which the query method treats as unset. A non-null
        /// string that is not a valid Guid makes Guid.Parse throw before anything is stored.
        /// </summary>
        public string property_location_id { get { return (_folder != null ? _folder.ContentLocation.LocationId : _location_id).ToString() ; } set { _location_id = value == null ? Guid.Empty : Guid.Parse(value); _root.NotifyChanged(this); } }

        /// <summary>
        /// The callback gets an empty list both before any query exists and when the recursive
        /// fetch fails, so an empty result and a failure look the same to the caller.
        /// </summary>
        public void method_get_tracks_recursive(Action<IList<TrackBase>> cb)
        {
            if (_query == null) {
                cb(new List<TrackBase> ());
                return;
            }

            _query.GetTracksRecursive (result => {
                if (result.IsSuccess)
                    cb (result.Value);
                else {
                    cb (new List<TrackBase> ());
                }
            });
        }

        /// <summary>
        /// Same contract as method_get_tracks_recursive, but limited to the current selection.
        /// </summary>
        public void method_get_selected_tracks_recursive(Action<IList<TrackBase>> cb)
        {
            if (_query == null) {
                cb(new List<TrackBase> ());
                return;
            }

            _query.GetSelectedTracksRecursive (result => {
                if (result.IsSuccess)
                    cb (result.Value);
                else {
                    cb (new List<TrackBase> ());
                }
            });
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return (virtparams, cb) => {
                    // When the broker is not ready, the delegate reports NotLoggedIn through the
                    // callback instead of throwing.
                    if (!_root.BrokerReady) { cb (Status.NotLoggedIn); return; }
                    if (_folder != null)
                        _root.Broker.Library.VirtualFolderItemQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _folder, ToQueryCriteria(), virtparams, cb);
                    else {
                        // Without a folder, both a location id and a relative path are required.
                        // Guid.Empty counts as unset, and the exception is raised synchronously
                        // from the query call.
                        if (_location_id == default(Guid) || _relative_path == null)
                            throw new Exception ("VirtualFolderItemBrowser: either folder or location_id and relative_path must be set before browsing a foler ");
                        // The folder lookup is asynchronous. On success the folder is cached, so
                        // later queries skip the lookup. NotifyChanged follows so that the
                        // location and path getters now report the folder's values. On failure
                        // only the status reaches the caller.
                        _root.Broker.Library.GetFolder (_location_id, _relative_path, result => {
                            Log.WriteInfo ($"Get Folder {_location_id} {_relative_path} => {result.Status}");
                            if (result.IsSuccess) {
                                _folder = result.Value;
                                Log.WriteInfo ("Set folder => "+_folder);
                                _root.Broker.Library.VirtualFolderItemQuery (_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _folder, ToQueryCriteria (), virtparams, cb);
                                _root.NotifyChanged (this);
                            } else
                                cb (result.Status);
                        });
                    }
                };
            }
        }

        public bool property_selection_contains_library_items { get { return _query != null && _query.SelectionContainsLibraryItems; } }
        public bool property_selection_contains_local_items { get { return _query != null && _query.SelectionContainsLocalItems; } }
        public bool property_selection_supports_export { get { return _query != null && _query.SelectionSupportsExport; } }
        public bool property_selection_supports_add_to_library { get { return _query != null && _query.SelectionSupportsAddToLibrary; } }
        public int property_selection_editable_count { get { return _query?.SelectionEditableCount ?? 0; } }
        public int property_selection_exportable_count { get { return _query?.SelectionExportableCount ?? 0; } }
        public int property_selection_is_favorite_count { get { return _query?.SelectionIsFavoriteCount ?? 0; } }
        public int property_selection_is_banned_count { get { return _query?.SelectionIsBannedCount ?? 0; } }
        public int property_selection_is_hidden_count { get { return _query?.SelectionIsHiddenCount ?? 0; } }
        public int property_selection_not_is_hidden_count { get { return _query?.SelectionNotIsHiddenCount ?? 0; } }
        public int property_selection_is_playable_count { get { return _query?.SelectionIsPlayableCount ?? 0; } }
        public int property_selection_is_identified_count { get { return _query?.SelectionIsIdentifiedCount ?? 0; } }
        public IList<TagRet> property_selection_tags
        {
            get
            {
                if (_query != null) {
                    // A tag is "All" when every selected item carries it and "Some" otherwise.
                    // With 3 items selected, a tag counted 3 times is "All" and one counted once
                    // is "Some". Sorting puts the "All" tags first, then orders by tag name.
                    return _query.SelectionTags.Select (i => new TagRet { Tag = i.Value, Selected = i.Count == _query.SelectedCount ? "All" : "Some" }).OrderBy (x => x.Selected).ThenBy (x => x.Tag.Name).ToList ();
                }
                // Returns null rather than an empty list when no query exists.
                return null;
            }
        }
        public bool property_selection_contains_tracks { get { return _query != null && _query.SelectionContainsTracks; } }
        public bool property_selection_contains_folders { get { return _query != null && _query.SelectionContainsFolders; } }
        public bool property_selection_contains_aux_files { get { return _query != null && _query.SelectionContainsAuxFiles; } }
        public bool property_selection_contains_skipped_files { get { return _query != null && _query.SelectionContainsSkippedFiles; } }
        public int property_selected_track_count_recursive { get { return _query?.SelectedTrackCountRecursive ?? 0; } }
        public int property_file_count { get { return _query?.FileCount ?? 0; } }
        public int property_folder_count { get { return _query?.FolderCount ?? 0; } }
    }
}
