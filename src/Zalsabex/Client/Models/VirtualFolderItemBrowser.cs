/*
 * Backs a browsable view of one library folder's items, where the folder is either set directly or
 * named by a location id and a relative path. The query delegate resolves a named folder through
 * the broker's GetFolder, caches it in _folder, and then runs VirtualFolderItemQuery for the
 * current profile with criteria built from the current Focus. Once a folder is known, the path and
 * location getters report its content location instead of the stored values. Setters call
 * RootBase.Instance.NotifyChanged so bound views refresh. Every selection or count property falls
 * back to false, zero or null while there is no query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    public class VirtualFolderItemBrowser : VirtualBrowser<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, FolderItemFocus, Zalsabex.Broker.Api.VirtualFolderItemQuery>
    {
        Zalsabex.Broker.Api.Folder _folder;
        public Zalsabex.Broker.Api.Folder property_folder
        {
            get { return _folder; }
            set
            {
                _folder = value;
                Zalsabex.Client.RootBase.Instance.NotifyChanged(this);
            }
        }
        Guid _location_id;
        string _relative_path;
        /// <summary>
        /// Once _folder is set, its ContentLocation wins, so a value assigned here is only read
        /// back while no folder is known.
        /// </summary>
        public string property_relative_path
        {
            get
            {
                if (_folder == null)
                    return _relative_path;
                return _folder.ContentLocation.RelativePath;
            }
            set
            { 
                _relative_path = value;
                Zalsabex.Client.RootBase.Instance.NotifyChanged(this); 
            }
        }
        public string property_location_id
        {
            get { return (_folder != null ? _folder.ContentLocation.LocationId : _location_id).ToString(); }
            set
            {
                // Null maps to the default Guid, which QueryMethod treats as not set. Any other
                // string must parse as a Guid, or Guid.Parse throws.
                _location_id = value == null ? Guid.Empty : Guid.Parse(value);
                Zalsabex.Client.RootBase.Instance.NotifyChanged(this);
            }
        }
        /// <summary>
        /// When there is no query or the call fails, cb receives an empty list rather than an error
        /// or null.
        /// </summary>
        public void method_get_tracks_recursive(Action<IList<Zalsabex.Broker.Api.TrackBase>> cb)
        {
            if (_query == null)
            {
                cb(new List<Zalsabex.Broker.Api.TrackBase>());
                return;
            }
            _query.GetTracksRecursive(result =>
            {
                if (result.IsSuccess)
                {
                    cb(result.Value);
                    return;
                }
                cb(new List<Zalsabex.Broker.Api.TrackBase>());
            });
        }
        /// <summary>
        /// Same contract as method_get_tracks_recursive, but built on GetSelectedTracksRecursive.
        /// </summary>
        public void method_get_selected_tracks_recursive(Action<IList<Zalsabex.Broker.Api.TrackBase>> cb)
        {
            if (_query == null)
            {
                cb(new List<Zalsabex.Broker.Api.TrackBase>());
                return;
            }
            _query.GetSelectedTracksRecursive(result =>
            {
                if (result.IsSuccess)
                {
                    cb(result.Value);
                    return;
                }
                cb(new List<Zalsabex.Broker.Api.TrackBase>());
            });
        }
        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return (virtparams, cb) =>
                {
                    // Without a ready broker, the query is answered with Status.NotLoggedIn and no
                    // broker call is made.
                    if (_root.BrokerReady == false)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }
                    if (_folder != null)
                    {
                        _root.Broker.Library.VirtualFolderItemQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _folder, ToQueryCriteria(), virtparams, cb);
                        return;
                    }
                    // With neither a folder nor both location parts set, this throws from inside
                    // the delegate instead of reporting a status through cb.
                    if (_location_id == default(Guid) || _relative_path == null)
                        throw new Exception("VirtualFolderItemBrowser: either folder or location_id and relative_path must be set before browsing a foler ");

                    _root.Broker.Library.GetFolder(_location_id, _relative_path, result =>
                    {
                        Log.WriteInfo($"Get Folder {_location_id} {_relative_path} => {result.Status}");
                        // On success the folder is cached, so later queries go straight to
                        // VirtualFolderItemQuery. NotifyChanged follows the query call so that
                        // bound path and location values re-read from the new folder. On failure,
                        // the lookup status is passed to cb unchanged.
                        if (result.IsSuccess)
                        {
                            _folder = result.Value;
                            Log.WriteInfo("Set folder => " + _folder);
                            _root.Broker.Library.VirtualFolderItemQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _folder, ToQueryCriteria(), virtparams, cb);
                            Zalsabex.Client.RootBase.Instance.NotifyChanged(this);
                            return;
                        }
                        cb(result.Status);
                    });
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
                if (_query != null)
                    return _query.SelectionTags.Select(i =>
                    {
                        return new TagRet
                        {
                            Tag = i.Value,
                            Selected = i.Count == _query.SelectedCount ? "All" : "Some"
                        };
                    }).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList();
                return null;
            }
        }
        public bool property_selection_contains_tracks { get { return _query != null && _query.SelectionContainsTracks; } }
        public bool property_selection_contains_folders { get { return _query != null && _query.SelectionContainsFolders; } }
        public bool property_selection_contains_aux_files { get { return _query != null && _query.SelectionContainsAuxFiles; } }
        public bool property_selection_contains_skipped_files { get { return _query != null && _query.SelectionContainsSkippedFiles; } }
        public VirtualFolderItemBrowser(RootBase root) : base(root) { HookBrokerReady(); HookShowHidden(); }

        public int property_selected_track_count_recursive { get { return _query?.SelectedTrackCountRecursive ?? 0; } }

        public FolderItemQueryCriteria ToQueryCriteria()
        {
            // Built from Focus at each call, so a focus change applies to the next query.
            return Focus.ToQueryCriteria();
        }
        protected override FolderItemFocus CreateDefaultFocusRequest()
        {
            return new FolderItemFocus();
        }
        public int property_file_count => _query?.FileCount ?? 0;
        public int property_folder_count => _query?.FolderCount ?? 0;
    }
}
