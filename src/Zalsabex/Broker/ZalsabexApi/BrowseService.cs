/*
 * Answers browse API requests named browse, load and set_display_offset. It keeps navigation
 * sessions keyed by hierarchy and an optional multi_session_key. Each session holds a stack of
 * lists whose index equals its level. Level 0 is loaded from the hierarchy, and each deeper level
 * comes from loading a selected item through the Universe with arguments built from the request.
 * Item keys sent to the client join a list id and an item index, so a later browse can find the
 * item, cut the stack back to that item's level and push the result. Only the session's UContext
 * is written to the registry; the list stack lives in memory.
 */
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Broker.Remoting;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Zalsabex.Broker.ZalsabexApi
{
    /// <summary>
    /// Sessions are held in an in-memory list and found by a linear search in GetSessionOrFail.
    /// Each request handler finishes by calling Complete on the request context, either directly or
    /// inside a Universe load callback.
    /// </summary>
    public class BrowseService : ApiService
    {
        /// <summary>
        /// These are compared with Sooid.Type to decide whether zone_or_output_id names a zone or
        /// an output endpoint.
        /// </summary>
        private const int ZoneIdType = 22;
        private const int OutputIdType = 23;

        // Sessions are each stored in the registry and keyed by hierarchy and multi_session_key
        class BrowseSession
        {
            /// <summary>
            /// The registry entry name comes from the hierarchy, plus ":" and the multi_session_key
            /// when one is given. For example, hierarchy "ab" with no key gives
            /// "browsesession_6162". A null key and an empty key give different entries, because
            /// the empty key still adds the ":".
            /// </summary>
            public BrowseSession(State state, string hierarchy, string multi_session_key)
            {
                _state = state;
                _hierarchy = hierarchy;
                _multi_session_key = multi_session_key;
                // Hex encoding turns arbitrary client text into a registry name made only of 0-9
                // and a-f characters.
                string hex = Convert.ToHexStringLower(Encoding.UTF8.GetBytes(
                    multi_session_key == null ? hierarchy : string.Format("{0}:{1}", hierarchy, multi_session_key)
                ));
                _reg = new EldelinRegistry("ZalsabexApi", "browsesession_" + hex);
                if (_reg.Exists) {
                    try {
                        // If the stored value cannot be deserialized, the exception is swallowed
                        // and _cx stays null, so the block below builds a fresh context.
                        _cx = UContext.Deserialize(_reg.String);
                    } catch {
                        // ignore
                    }
                }

                if (_cx == null) {
                    _cx = new UContext();
                    // Use the first profile. If not set, the client must set it before calling browse.
                    if(_state.Accounts.Account?.Profiles.Count > 0) {
                        // If there is no account, the ?. yields null and the comparison is false,
                        // so ProfileId stays unset.
                        _cx.ProfileId = _state.Accounts.Account.Profiles.First().ProfileId;
                    }
                }

            }

            /// <summary>
            /// Persists only the context, not the list stack. It is called after every change to
            /// the stack, so any change that a Universe load made to the context is stored too.
            /// </summary>
            void Save() {
                _reg.String = _cx.Serialize();
            }

            // Check if the hierarchy and multi_session_key match the session
            public bool Matches(string hierarchy, string multi_session_key)
            {
                // A null multi_session_key matches only a session created with a null key.
                return _hierarchy == hierarchy && multi_session_key == _multi_session_key;
            }

            public bool IsEmpty {
                get { return _lists.Count == 0; }
            }

            /// <summary>
            /// Keeps levels 0 through level and drops everything above. For example, with 4 lists
            /// and level 1, RemoveRange(2, 2) leaves 2 lists. The level must be below the list
            /// count; req_browse passes a level from GetItem, which is always the level of a list
            /// in the stack.
            /// </summary>
            public void PopTo(int level)
            {
                if (IsEmpty)
                    throw new InvalidOperationException();
                if(level == _lists.Count - 1) 
                    return;
                _lists.RemoveRange(level + 1, _lists.Count - level - 1);
                Save();
            }

            /// <summary>
            /// Never removes the root. With 3 lists, Pop(2) leaves only level 0, while Pop(3)
            /// returns false and leaves the stack unchanged.
            /// </summary>
            public bool Pop(int levels)
            {
                if (IsEmpty)
                    throw new InvalidOperationException();
                if (levels > _lists.Count - 1)
                    return false;
                _lists.RemoveRange(_lists.Count - levels, levels);
                Save();
                return true;
            }

            /// <summary>
            /// Cuts the stack back to the root list without reloading it.
            /// </summary>
            public void PopAll()
            {
                if (IsEmpty)
                    throw new InvalidOperationException();
                _lists.RemoveRange(1, _lists.Count - 1);
                Save();
            }

            public BrowseList Current
            {
                get
                {
                    if (IsEmpty)
                        throw new InvalidOperationException();
                    return _lists.Last();
                }
            }

            /// <summary>
            /// A null level means the top list. A level at or past the list count gives null, which
            /// the callers report as InvalidLevel.
            /// </summary>
            public BrowseList GetList(int? level)
            {
                if (IsEmpty)
                    throw new InvalidOperationException();
                level ??= _lists.Count - 1;
                if(level.Value >= _lists.Count)
                    return null;
                return _lists[level.Value];
            }

            public string Hierarchy
            {
                get { return _hierarchy;  }
            }

            public UContext Context
            {
                get
                {
                    return _cx;
                }
            }

            /// <summary>
            /// Starts a new stack whose root has no load item. The refresh logic relies on that
            /// null item to tell the root apart from deeper lists.
            /// </summary>
            public void Begin(UList list, UArgs args)
            {
                _lists.Clear();
                Push(null, list, args);
            }

            public void Push(UItem item, UList list, UArgs args)
            {
                // The list count taken before Add becomes the new list's level, so level always
                // equals the list's index in _lists.
                _lists.Add(new BrowseList(item, args, _lists.Count, list));
                Save();
            }

            // Return the item with the given item key
            // Also returns the level the item is at
            public UItem GetItem(string item_key, out int level)
            {
                level = 0;
                // The item_key is of the form "list_id:item_idx"
                int pos = item_key.IndexOf(':');
                if (pos == -1)
                    return null;
                string list_id_str = item_key.Substring(0, pos);
                string item_idx_str = item_key.Substring(pos+1);
                if (!Base.Utils.TryParseLong(list_id_str, out long list_id))
                    return null;
                if (!Base.Utils.TryParseInt(item_idx_str, out int item_idx))
                    return null;

                foreach(var list in _lists)
                {
                    if(list.ListId == list_id)
                    {
                        level = list.Level;
                        return list.GetItem(item_idx);
                    }
                }

                return null;
            }

            State _state;
            UContext _cx;
            string _hierarchy;
            string _multi_session_key;
            EldelinRegistry _reg;
            private readonly List<BrowseList> _lists = new List<BrowseList>();
        }
        // Represents one list in the session (but not the item associated with the list, e.g. the artist for an album list)
        class BrowseList
        {
            /// <summary>
            /// This counter is static, so ids are unique across all sessions and lists in the
            /// process. Because of that, an item key from a list that has been popped or replaced
            /// matches no list in the stack.
            /// </summary>
            static long _idgen = 0;
            private readonly int _level;
            private readonly UList _ulist;
            private readonly long _id;
            private readonly UItem _uitem;
            private readonly UArgs _uargs;
            /// <summary>
            /// Stays null until a client sets it, and is sent as null in ToJson.
            /// </summary>
            private int? _display_offset;

            public BrowseList(UItem item, UArgs args, int level, UList ulist)
            {
                _id = ++_idgen;
                _uitem = item;
                _uargs = args;
                _level = level;
                _ulist = ulist;
            }

            public long ListId
            {
                get
                {
                    return _id;
                }
            }

            /* Return the item at the given idx, or null if the idx is out of range */
            public UItem GetItem(int idx)
            {
                if (idx < 0)
                    return null;
                if (idx >= _ulist.Items.Count)
                    return null;
                return _ulist.Items[idx];
            }

            /// <summary>
            /// The count is the full item count, not the number of items returned by Load. Any list
            /// hint other than ActionList throws.
            /// </summary>
            public JDictionary ToJson() {
                var result = new JDictionary {
                    {"level", _level},
                    {"title", _ulist.Title},
                    {"subtitle", _ulist.Subtitle},
                    {"image_key", _ulist.Image.ToApiImageKey()},
                    {"count", _ulist.Items.Count},
                    {"display_offset", _display_offset}
                };
                // hint -- remote knows what remote should do
                if (_ulist.Hint != null) {
                    switch (_ulist.Hint.Value) {
                        case Eldelin.Broker.UListHint.ActionList:
                            result["hint"] = "action_list";
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }
                return result;
            }

            public UItem LoadItem { get => _uitem; }
            public UArgs LoadArgs { get => _uargs;  }

            public int Level { get => _level; }

            public void SetDisplayOffset(int offset)
            {
                _display_offset = offset;
            }

            /// <summary>
            /// The item key built here, for example "7:3" for list id 7 and index 3, is the format
            /// that BrowseSession.GetItem parses back.
            /// </summary>
            public JDictionary _ItemToJson(UItem item, int idx)
            {
                var result = new JDictionary {
                    { "title", item.Title },
                    { "subtitle", item.Subtitle },
                    { "image_key", item.Image.ToApiImageKey() },
                    { "item_key", String.Format("{0}:{1}", _id, idx) }
                };
                // hint -- remote knows what remote should use for this item
                if (item.Hint != null) {
                    switch (item.Hint.Value) {
                        case Eldelin.Broker.UItemHint.ActionList:
                            result["hint"] = "action_list";
                            break;
                        case Eldelin.Broker.UItemHint.Action:
                            result["hint"] = "action"; break;
                        case Eldelin.Broker.UItemHint.List:
                            result["hint"] = "list"; break;
                        case Eldelin.Broker.UItemHint.Header:
                            result["hint"] = "header"; break;
                        default:
                            // Any item hint that is not mapped above throws rather than being left
                            // out of the JSON.
                            throw new InvalidOperationException();
                    }
                }
                // input_prompt
                if (item.InputPrompt != null) {
                    var rip = new JDictionary {
                        { "prompt", item.InputPrompt.Prompt },
                        { "action", item.InputPrompt.Action}
                    };
                    result["input_prompt"] = rip;
                }
                return result;
            }

            /*
             * Load a range of list items. 
             * 
             * offset: Offset of first element to fetch (default 0). return the real offset used through 'real_offset'. 
             * For instance if you request from 0 and the list has only 10 items, then 'real_offset' will be 0
             * count: count of how many elements to fetch
             */
            public JList Load(int? offset, int? count, out int real_offset)
            {
                JList result = new JList();
                offset = Math.Min(_ulist.Items.Count, Math.Max(0, offset ?? 0));
                count = Math.Min(_ulist.Items.Count - offset.Value, count ?? 100);
                for (int i = offset.Value; i < (offset.Value + count.Value); i++) {
                    result.Add(_ItemToJson(_ulist.Items[i], i));
                }
                real_offset = offset.Value;
                return result;
            }

        }
        private State _state;
        /// <summary>
        /// Filled only by GetSessionOrFail when it is called with create set.
        /// </summary>
        private List<BrowseSession> _sessions = new List<BrowseSession>(); 
        public BrowseService(State state)
        {
            _state = state;
        }
        /// <summary>
        /// This one service id is what routes requests to OnRequestReceived.
        /// </summary>
        public IList<string> ServiceIds
        {
            get
            {
                return new string[] { "com.roonlabs.browse:1" };
            }
        }

        /// <summary>
        /// An unknown request name is answered with InvalidRequest rather than an exception.
        /// </summary>
        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            switch (reqname)
            {
                case "browse":
                    req_browse(rcx, request);
                    break;
                case "load":
                    req_load(rcx, request);
                    break;
                case "set_display_offset":
                    req_set_display_offset(rcx, request);
                    break;
                default:
                    rcx.Complete("InvalidRequest");
                    break;
            }
        }

        // Get the session referred to in the request object
        // The session is created only when 'create' is set; otherwise it must already exist
        // Raises an exception (which sends a response to the remote) if the session can't be found
        private BrowseSession GetSessionOrFail(ApiRequestContext rcx, JDictionary request, bool create = false)
        {
            // A session is found by an exact match on both hierarchy and multi_session_key. Only
            // req_browse passes create, so load and set_display_offset fail with SessionNotFound
            // until a browse has been made.
            ApiUtils.RequireJsonObject(request);
            string hierarchy = request.GetString("hierarchy");
            string multi_session_key = request.GetOptString("multi_session_key");
            foreach(BrowseSession session in _sessions) {
                if (session.Matches(hierarchy, multi_session_key))
                    return session;
            }
            if (create) {
                var session = new BrowseSession(_state, hierarchy, multi_session_key);
                _sessions.Add(session);
                return session;
            }
            else {
                rcx.Complete("SessionNotFound");
                throw new ApiRequestFailure();
            }
        }

        // Get the uri_args object, referring to the variables that should be passed to Universe.Load()
        // Raises an exception (which sends a response to the remote) if the data is not found
        private UArgs GetUArgsOrFail(ApiRequestContext rcx, JDictionary request)
        {
            // If zone_or_output_id is absent, ZoneId stays null and no error is raised. A zone id
            // is accepted only if that zone exists. An output id is turned into the id of the zone
            // whose endpoints contain it. Any other id type, or an id with no match, ends the
            // request with ZoneNotFound.
            var input = request.GetOptString("input");
            Sooid? zone_id = null;
            var output_id = request.GetOptString("zone_or_output_id");
            if (output_id != null) {
                var id = Sooid.Decode(output_id);
                if (id.Type == ZoneIdType) {
                    foreach (var zone in _state.Transport.Zones) {
                        if (zone.ZoneId == id) {
                            zone_id = id;
                            break;
                        }
                    }
                }
                else if (id.Type == OutputIdType) {
                    foreach (var zone in _state.Transport.Zones) {
                        if (zone.Endpoints.Any(x => x.EndpointId == id))
                            zone_id = zone.ZoneId;
                        // Stops at the first zone that holds the endpoint.
                        if (zone_id != null)
                            break;
                    }
                }

                if (zone_id == null) {
                    rcx.Complete("ZoneNotFound");
                    throw new ApiRequestFailure();
                }
            }
            // This UArgs is later compared with a list's LoadArgs using Equals, to decide whether
            // a browse with no item_key needs a reload.
            return new UArgs() {
                ZoneId = zone_id,
                InputText = input
            };
        }

        /// <summary>
        /// A null level targets the top list. display_offset is read with GetInt, while level is
        /// read as optional.
        /// </summary>
        private void req_set_display_offset(ApiRequestContext rcx, JDictionary request)
        {
            var session = GetSessionOrFail(rcx, request);
            int? level = request.GetOptInt("level");
            var list = session.GetList(level);
            if (list == null) {
                rcx.Complete("InvalidLevel");
                return;
            }
            list.SetDisplayOffset(request.GetInt("display_offset"));
            rcx.Complete("Success");
        }
        /// <summary>
        /// Order of checks: reject mixed options, get or create the session, build the arguments,
        /// apply set_display_offset, then take the first matching path: empty session, pop_all,
        /// pop_levels, refresh_list, no item_key, or item selection.
        /// </summary>
        private void req_browse(ApiRequestContext rcx, JDictionary request)
        {
            var pop_all = request.GetOptBool("pop_all") ?? false;
            var refresh_list = request.GetOptBool("refresh_list") ?? false;
            var pop_levels = request.GetOptInt("pop_levels");
            var item_key = request.GetOptString("item_key");
            // For example, pop_all together with an item_key counts 2 and is rejected. Sending
            // none of the four options is allowed.
            var request_types = 0;
            if (pop_all)
                request_types++;
            if (refresh_list)
                request_types++;
            if (pop_levels != null)
                request_types++;
            if (item_key != null)
                request_types++;

            if (request_types > 1) {
                rcx.Complete("InvalidRequest", new JDictionary { { "message", "Only one of item_key, pop_all, pop_levels, and refresh_list may be populated" } });
                return;
            }

            var session = GetSessionOrFail(rcx, request, true);
            var uargs = GetUArgsOrFail(rcx, request);

            // reload current list
            Action refresh = () => {
                if (session.Current.LoadItem != null) {
                    if (uargs.InputText == null && session.Current.LoadArgs.InputText != null)
                        uargs.InputText = session.Current.LoadArgs.InputText;
                    _state.Universe.Load(session.Context, session.Current.LoadItem, uargs, result => {
                        if (result.IsSuccess) {
                            if (result.Value.Type == Eldelin.Broker.ULoadType.List) {
                                var load_item = session.Current.LoadItem;
                                session.Pop(1);
                                session.Push(load_item, result.Value.List, uargs);
                                rcx.Complete("Success", new JDictionary  {
                                    {"action", "list"},
                                    {"list", session.Current.ToJson()}
                                });
                            }
                            else {
                                Debug.WriteError("[roonapi/browse] got non-list when re-loading");
                                rcx.Complete("UnexpectedError");
                            }
                        }
                        else {
                            Debug.WriteError("[roonapi/browse] failed to re-load: {0}", result);
                            rcx.Complete("UnexpectedError");
                        }
                    });
                }
                else {
                    // The root list has no item to reload, so it is returned unchanged.
                    rcx.Complete("Success", new JDictionary {
                        {"action", "list"},
                        {"list", session.Current.ToJson()}
                    });
                }
            };

            // load top-level menu
            Action load_root = () => {
                // Begin discards the whole stack. A failed load is reported as InvalidHierarchy,
                // while a result that is not a list is reported as UnexpectedError.
                _state.Universe.LoadHierarchy(session.Context, session.Hierarchy, uargs, result => {
                    if (result.IsSuccess) {
                        if (result.Value.Type == Eldelin.Broker.ULoadType.List) {
                            session.Begin(result.Value.List, uargs);
                            rcx.Complete("Success", new JDictionary  {
                                {"action", "list" },
                                {"list", session.Current.ToJson()}
                            });
                        } else {
                            Debug.WriteError("[roonapi/browse] got non-list when loading hierarchy {0}", session.Hierarchy);
                            rcx.Complete("UnexpectedError");
                        }
                    } else {
                        Debug.WriteError("[roonapi/browse] failed to load hierarchy {0}: {1}", session.Hierarchy, result);
                        rcx.Complete("InvalidHierarchy");
                    }
                });
            };

            // if we got a set_display_offset, apply it on the current list
            if(!session.IsEmpty) { 
                var set_display_offset = request.GetOptInt("set_display_offset");
                if (set_display_offset != null)
                    session.Current.SetDisplayOffset(set_display_offset.Value);
            }

            // If we're empty, we have to load the top-level, and then bail
            if(session.IsEmpty) {
                load_root();
                return;
            }

            // we've been asked to Pop everything, and we aren't empty, so reload the root
            if (pop_all) {
                load_root();
                return;
            }

            // we've been asked to pop some levels, do it and then do nothing (done)
            if (pop_levels != null) {
                // A pop_levels value equal to or above the stack depth fails with InvalidLevels
                // and leaves the stack unchanged.
                if(session.Pop(pop_levels.Value)) {
                    rcx.Complete("Success", new JDictionary {
                        {"action", "list" },
                        {"list", session.Current.ToJson()}
                    });
                }
                else {
                    rcx.Complete("InvalidLevels");
                }
                return;
            }

            // this is a request to refresh the current list
            if(refresh_list) {
                refresh();
                return;
            }

            // if there is no item_key, then we need to see if the UArgs are the same
            // If so, we do nothing. If not, we refresh.
            if(item_key == null) {
                // Matching arguments return the current list as it is; different ones, such as a
                // new zone or new input text, reload it.
                if (session.Current.LoadArgs.Equals(uargs)) {
                    rcx.Complete("Success", new JDictionary {
                        {"action", "list"},
                        {"list", session.Current.ToJson()}
                    });
                    return;
                }
                refresh();
                return;
            }

            // get a pointable reference to the item selected
            var item = session.GetItem(item_key!, out int level);

            if (item == null) {
                rcx.Complete("InvalidItemKey");
                return;
            }

            // Drops the lists above the chosen item's level, so a List result is pushed just above
            // it. For example, picking from level 1 of a 4-list stack cuts it to 2 lists and
            // pushes at level 2.
            session.PopTo(level);

            // load the given item
            _state.Universe.Load(session.Context, item, uargs, result => {
                // None keeps the stack as it is. Pop removes one level; on the root, Pop returns
                // false and the root is sent back. PopReload and Reload rebuild the top list
                // through refresh. Error and Message complete with Success and action message, and
                // is_error tells them apart.
                if(result.Status == Status.Success) {
                    var uresult = result.Value;
                    switch (uresult.Type) {
                        case Eldelin.Broker.ULoadType.None:
                            rcx.Complete("Success", new JDictionary { 
                                {"action", "none"},
                                {"list", session.Current.ToJson()}
                            });
                            break;
                        case Eldelin.Broker.ULoadType.Pop:
                            session.Pop(1);
                            rcx.Complete("Success", new JDictionary {
                                {"action", "list"},
                                {"list", session.Current.ToJson()}
                            });
                            break;
                        case Eldelin.Broker.ULoadType.List:
                            session.Push(item, uresult.List, uargs);
                            rcx.Complete("Success", new JDictionary {
                                {"action", "list"},
                                {"list", session.Current.ToJson() }
                            });
                            break;
                        case Eldelin.Broker.ULoadType.PopReload:
                            session.Pop(1);
                            refresh();
                            break;
                        case Eldelin.Broker.ULoadType.Reload:
                            refresh();
                            break;
                        case Eldelin.Broker.ULoadType.Error:
                            rcx.Complete("Success", new JDictionary {
                                {"action", "message"},
                                {"is_error", true },
                                {"message", uresult.Text }
                            });
                            break;
                        case Eldelin.Broker.ULoadType.Message:
                            rcx.Complete("Success", new JDictionary {
                                {"action", "message"},
                                {"is_error", false },
                                {"message", uresult.Text }
                            });
                            break;
                        default:
                            break;
                    }
                }
                else {
                    rcx.Complete("UnexpectedError");
                }
            });            
        }


        /// <summary>
        /// A null level means the top list, and Load clamps offset and count to the list. The
        /// response holds the item slice, the offset actually used and the list header, whose count
        /// is the full list length.
        /// </summary>
        private void req_load(ApiRequestContext rcx, JDictionary request)
        {
            var session = GetSessionOrFail(rcx, request);
            int? level = request.GetOptInt("level");
            int? offset = request.GetOptInt("offset");
            int? count = request.GetOptInt("count");
            var list = session.GetList(level);
            if (list == null) {
                rcx.Complete("InvalidLevel");
                return;
            }
            // Set display offset if requested
            int? display_offset = request.GetOptInt("set_display_offset");
            if(display_offset != null)
                list.SetDisplayOffset(display_offset.Value);

            var items = list.Load(offset, count, out int real_offset); 

            rcx.Complete("Success", new JDictionary {
                { "items", items },
                { "offset", real_offset },
                { "list", list.ToJson() }
            });
        }

    }
}
