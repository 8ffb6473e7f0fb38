/*
 * Exposes a browse API over a stack-based navigation model: requests arrive by name and are sent
 * to handlers that find or create a per-client browse session. A session is keyed by hierarchy
 * plus an optional multi_session_key and holds a stack of lists, one per level, along with a
 * context object that is saved in the registry whenever the stack changes. A browse request
 * creates the session, updates the stack and loads content through _state.Universe, which answers
 * asynchronously through callbacks. Each item is given a "listid:index" key that later browse
 * calls resolve back to an item on the stack, and load pages through a level's items without
 * changing the stack. load and set_display_offset fail with SessionNotFound until a browse has
 * created the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using System.Threading.Tasks;
using Zalsabex.Broker.Mobile;
using Zalsabex.JSONExtensions;



namespace Zalsabex.Broker.ZalsabexApi;

/// <summary>
/// Holds every browse session for the shared State in memory; a session is found again by matching
/// its hierarchy and multi_session_key.
/// </summary>
public class BrowseService_2 : ApiService
{
    /// <summary>
    /// Shared state used for profiles, transport zones, the universe loader and library queries.
    /// </summary>
    State _state;

    public BrowseService_2(State state)
    {
        _state = state;
    }

    /// <summary>
    /// A new one-element array is built on each read.
    /// </summary>
    public IList<string> ServiceIds => new [] {
        "com.roonlabs.browse:2",
    };

    /// <summary>
    /// Routes five request names to their handlers; any other name completes with InvalidRequest.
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
            case "recently_played":
                req_recently_played(rcx, request);
                break;
            case "recent_playlists":
                req_recent_playlists(rcx, request);
                break;
            default:
                rcx.Complete("InvalidRequest");
                break;
        }
    }

    /// <summary>
    /// One level of a session's stack: the list result, the item and args that produced it (both
    /// null for the root's item), its level index, and an id that prefixes the item keys built from
    /// it.
    /// </summary>
    class BrowseList
    {
        /// <summary>
        /// Shared by every list in every session, and pre-incremented so the first id is 1; a fresh
        /// id for each list means keys from a replaced or popped list no longer match any list on
        /// the stack.
        /// </summary>
        static long _idgen;
        readonly int _level;
        readonly UList _ulist;
        readonly long _id;
        readonly UItem _uitem;
        readonly UArgs _uargs;
        /// <summary>
        /// Stays null until a client sets it, and ToJson then emits a null display_offset.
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

        public long ListId => _id;

        /// <summary>
        /// Out-of-range indexes give null, which req_browse reports as InvalidItemKey.
        /// </summary>
        public UItem GetItem(int idx)
        {
            if(idx < 0) return null;
            if(idx >= _ulist.Items.Count) return null;

            return _ulist.Items[idx];
        }

        /// <summary>
        /// count is the total number of items in the list, not the size of any page; a list hint
        /// other than ActionList throws InvalidOperationException.
        /// </summary>
        public JDictionary ToJson()
        {
            var rv = new JDictionary
            {
                { "level",          _level },
                { "title",          _ulist.Title },
                { "subtitle",       _ulist.Subtitle },
                { "image_key",      ApiUtils.ToApiImageKey(_ulist.Image) },
                { "count",          _ulist.Items.Count },
                { "display_offset", _display_offset },
            };

            if(_ulist.Hint != null) {
                switch(_ulist.Hint.Value) {
                case Eldelin.Broker.UListHint.ActionList:  rv["hint"] = "action_list"; break;
                default: throw new InvalidOperationException();
                }
            }

            return rv;
        }

        public UItem LoadItem => _uitem;
        public UArgs LoadArgs => _uargs;
        public int Level => _level;

        public void SetDisplayOffset(int offset)
        {
            _display_offset = offset;
        }

        /// <summary>
        /// Keys join the list id and the item index, so item 3 of list 7 gets "7:3";
        /// BrowseSession.GetItem splits this back apart.
        /// </summary>
        public JDictionary _ItemToJson(UItem item, int idx)
        {
            var item_key = $"{_id}:{idx}";

            var rv = new JDictionary {
                { "title",      item.Title },
                { "subtitle",   item.Subtitle },
                { "image_key",  ApiUtils.ToApiImageKey(item.Image) },
                { "item_key",   item_key },
            };

            // Each of the four known item hints maps to a lowercase string, and any other value
            // throws InvalidOperationException.
            if(item.Hint != null) {
                switch(item.Hint.Value) {
                case Eldelin.Broker.UItemHint.ActionList:  rv["hint"] = "action_list"; break;
                case Eldelin.Broker.UItemHint.Action:      rv["hint"] = "action"; break;
                case Eldelin.Broker.UItemHint.List:        rv["hint"] = "list"; break;
                case Eldelin.Broker.UItemHint.Header:      rv["hint"] = "header"; break;
                default:
                    throw new InvalidOperationException();
                }
            }

            // input_prompt is only added for items that carry a prompt; its action is passed
            // through unchanged.
            if(item.InputPrompt != null) {
                var ip = new JDictionary();
                ip["prompt"] = item.InputPrompt.Prompt;
                ip["action"] = item.InputPrompt.Action;
                rv["input_prompt"] = ip;
            }

            return rv;
        }

        /// <summary>
        /// Clamps the requested window to the list and returns that page of items, reporting the
        /// clamped start through real_offset.
        /// </summary>
        public JList Load(int? offset, int? count, out int real_offset)
        {
            var rv = new JList();

            // offset goes into the range 0..Count, with null as 0: for 250 items, -5 becomes 0 and
            // 300 becomes 250.
            offset = Math.Min(_ulist.Items.Count, Math.Max(0, offset ?? 0));
            // count defaults to 100 and is cut to what remains: for 250 items at offset 240 it is
            // min(10, 100) = 10, so items 240..249 are returned; at offset 250 it is 0 and the
            // page is empty.
            count = Math.Min(_ulist.Items.Count - offset.Value, count ?? 100);

            int end = offset.Value + count.Value;
            for(int idx = offset.Value; idx < end; ++idx) {
                rv.Add(_ItemToJson(_ulist.Items[idx], idx));
            }

            real_offset = offset.Value;
            return rv;
        }
    }

    /// <summary>
    /// Only the context is written to the registry, while the list stack lives in memory in this
    /// object.
    /// </summary>
    class BrowseSession
    {
        State _state;
        UContext _cx;
        string _hierarchy;
        string _multi_session_key;

        List<BrowseList> _lists = new List<BrowseList>();

        Eldelin.EldelinRegistry _reg;

        public BrowseSession(
            State state,
            string hierarchy,
            string multi_session_key
        )
        {
            _state = state;
            _hierarchy = hierarchy;
            _multi_session_key = multi_session_key;

            // The registry name comes from "hierarchy:multi_session_key", or from the hierarchy
            // alone when no key is given.
            string key;
            if(multi_session_key != null) {
                key = $"{hierarchy}:{multi_session_key}";
            } else {
                key = hierarchy;
            }

            // Hex-encoding the UTF-8 bytes turns any characters into a plain name, e.g. "ab"
            // becomes "6162".
            var bytes = System.Text.Encoding.UTF8.GetBytes(key);
            var hex = Convert.ToHexStringLower(bytes);

            _reg = new("ZalsabexApi", "browsesession_" + hex);
            // A stored context that fails to deserialize is dropped silently, and the code below
            // then builds a fresh one.
            if(_reg.Exists) {
                try {
                    _cx = UContext.Deserialize(_reg.String);
                } catch {
                }
            }

            // A new context takes the account's first profile if there is one; otherwise ProfileId
            // is left as UContext sets it.
            if(_cx == null) {
                _cx = new UContext();

                if(_state.Accounts.Account.Profiles.Count > 0) {
                    _cx.ProfileId = _state.Accounts.Account.Profiles.First().ProfileId;
                }
            }
        }

        /// <summary>
        /// Called after every stack change except Begin's clear, which is followed by a Push that
        /// saves.
        /// </summary>
        void Save()
        {
            _reg.String = _cx.Serialize();
        }

        /// <summary>
        /// A null multi_session_key only matches a session created with a null key.
        /// </summary>
        public bool Matches(string hierarchy, string multi_session_key)
        {
            return _hierarchy == hierarchy && multi_session_key == _multi_session_key;
        }

        public bool IsEmpty => _lists.Count == 0;

        /// <summary>
        /// Keeps levels 0..level and drops the rest: with 4 lists and level 1, 2 lists are removed
        /// from index 2. When level is already the top, nothing changes and nothing is saved.
        /// </summary>
        public void PopTo(int level)
        {
            if(IsEmpty) throw new InvalidOperationException();
            if(level == _lists.Count - 1) return;

            int remove = _lists.Count - level - 1;
            _lists.RemoveRange(level + 1, remove);

            Save();
        }

        /// <summary>
        /// The root is never removed: with 3 lists, Pop(2) leaves only the root and returns true,
        /// while Pop(3) returns false and changes nothing.
        /// </summary>
        public bool Pop(int levels)
        {
            if(IsEmpty) throw new InvalidOperationException();
            if(levels > (_lists.Count - 1)) return false;

            _lists.RemoveRange(_lists.Count - levels, levels);
            Save();
            return true;
        }

        /// <summary>
        /// Throws on an empty stack; otherwise leaves only the root list.
        /// </summary>
        public void PopAll()
        {
            if(IsEmpty) throw new InvalidOperationException();
            _lists.RemoveRange(1, _lists.Count - 1);
            Save();
        }

        public BrowseList Current
        {
            get
            {
                if(IsEmpty) throw new InvalidOperationException();
                return _lists.Last();
            }
        }

        /// <summary>
        /// A null level means the top list; a level at or beyond the stack depth returns null,
        /// which callers report as InvalidLevel.
        /// </summary>
        public BrowseList GetList(int? level)
        {
            if(IsEmpty) throw new InvalidOperationException();

            level ??= _lists.Count - 1;
            if(level >= _lists.Count) return null;

            return _lists[level.Value];
        }

        public string Hierarchy => _hierarchy;
        public UContext Context => _cx;

        /// <summary>
        /// The root is pushed with a null item, which is how refresh in req_browse tells the root
        /// apart from loaded levels.
        /// </summary>
        public void Begin(UList list, UArgs args)
        {
            _lists.Clear();
            Push(null, list, args);
        }

        public void Push(
            UItem item,
            UList list,
            UArgs args
        )
        {
            // The level is the index the list will occupy, so Level always matches its position in
            // _lists; GetItem and PopTo rely on this.
            _lists.Add(new BrowseList(item, args, _lists.Count, list));
            Save();
        }

        /// <summary>
        /// Resolves an item key against the lists still on the stack and reports that list's level
        /// through the out parameter; malformed keys or ids of lists no longer on the stack give
        /// null.
        /// </summary>
        public UItem GetItem(string item_key, out int level)
        {
            level = 0;

            int c = item_key.IndexOf(':');
            if(c == -1) return null;

            // For "7:3", a is "7" (list id) and b is "3" (item index); both parts must parse or
            // null is returned.
            var a = item_key.Substring(0, c);
            var b = item_key.Substring(c+1);

            if(!Base.Utils.TryParseLong(a, out long _list_session_id)) return null;
            if(!Base.Utils.TryParseInt(b, out int _item_idx)) return null;

            foreach(var list in _lists) {
                if(list.ListId == _list_session_id) {
                    level = list.Level;
                    return list.GetItem(_item_idx);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Sessions are added by GetSessionOrFail and are not removed by this class.
    /// </summary>
    List<BrowseSession> _sessions = new();

    /// <summary>
    /// Looks up the session for the request's hierarchy and multi_session_key, creating it only
    /// when create is true. On a miss it completes with SessionNotFound and throws
    /// ApiRequestFailure to abort the caller, so the caller must not complete the request again.
    /// </summary>
    BrowseSession GetSessionOrFail(
        ApiRequestContext rcx,
        JDictionary request,
        bool create = false
    )
    {
        ApiUtils.RequireJsonObject(request);

        var hierarchy = request.GetString("hierarchy");
        var multi_session_key = request.GetOptString("multi_session_key");

        var session = _sessions.FirstOrDefault(x => x.Matches(hierarchy, multi_session_key));
        if(session != null) return session;
        if(create) {
            session = new BrowseSession(_state, hierarchy, multi_session_key);
            _sessions.Add(session);
            return session;
        }

        rcx.Complete("SessionNotFound");
        throw new ApiRequestFailure();
    }

    /// <summary>
    /// Builds load arguments from the optional input text and zone_or_output_id; no id means a null
    /// ZoneId and no error.
    /// </summary>
    UArgs GetUArgsOrFail(ApiRequestContext rcx, JDictionary request)
    {
        var input = request.GetOptString("input");
        var zone_or_output_id = request.GetOptString("zone_or_output_id");
        Sooid? zone_id = null;

        if(zone_or_output_id != null) {
            var sid = Sooid.Decode(zone_or_output_id);
            // A zone id is only accepted if a zone with that id currently exists.
            if(sid.Type == (byte)SooidType.Zone) {
                foreach(var z in _state.Transport.Zones) {
                    if(z.ZoneId == sid) {
                        zone_id = sid;
                        break;
                    }
                }
            } else if(sid.Type == (byte)SooidType.Endpoint) {
                foreach(var z in _state.Transport.Zones) {
                    if(z.Endpoints.Any(x => x.EndpointId == sid)) {
                        zone_id = z.ZoneId;
                    }
                    if(zone_id != null) break;
                }
            }

            // An unknown zone or endpoint, or an id of any other type, completes with ZoneNotFound
            // and aborts.
            if(zone_id == null) {
                rcx.Complete("ZoneNotFound");
                throw new ApiRequestFailure();
            }
        }

        return new UArgs {
            ZoneId = zone_id,
            InputText = input,
        };
    }

    /// <summary>
    /// Records a display offset on one level, the top one when level is absent, without loading
    /// anything; display_offset is required.
    /// </summary>
    void req_set_display_offset(ApiRequestContext rcx, JDictionary request)
    {
        var session = GetSessionOrFail(rcx, request);
        var level = request.GetOptInt("level");

        var list = session.GetList(level);
        if(list == null) {
            rcx.Complete("InvalidLevel");
            return;
        }

        list.SetDisplayOffset(request.GetInt("display_offset"));
        rcx.Complete("Success");
    }

    /// <summary>
    /// Moves the session's stack according to at most one of pop_all, pop_levels, refresh_list or
    /// item_key, then replies with the resulting top list, a message, or an error.
    /// </summary>
    void req_browse(ApiRequestContext rcx, JDictionary request)
    {
        var pop_all = request.GetOptBool("pop_all") ?? false;
        var refresh_list = request.GetOptBool("refresh_list") ?? false;
        var pop_levels = request.GetOptInt("pop_levels");
        var item_key = request.GetOptString("item_key");

        // Counts how many of the four exclusive options are set, so a request with two of them is
        // rejected before any session is touched.
        int count = 0;

        if(pop_all) count += 1;
        if(refresh_list) count += 1;
        if(pop_levels != null) count += 1;
        if(item_key != null) count += 1;

        if(count > 1) {
            rcx.Complete("InvalidRequest", new JDictionary {
                { "message", "Only one of item_key, pop_all, pop_levels, and refresh_list may be populated" }
            });
            return;
        }

        // Only browse creates sessions, so a first browse gets an empty session and falls through
        // to the hierarchy load in step 2.
        var session = GetSessionOrFail(rcx, request, create: true);
        // Zone resolution runs before any change to the stack, so ZoneNotFound leaves the stack as
        // it was.
        var uargs = GetUArgsOrFail(rcx, request);

        // Reloads the top level. The root is returned as it is because it has no item to load;
        // otherwise the item is loaded again and the top is swapped via Pop(1) and Push. The new
        // BrowseList gets a new id and a null display offset, so item keys from the old top stop
        // resolving.
        Action refresh = () => {
            if(session.Current.LoadItem == null) {
                rcx.Complete("Success", new JDictionary
                {
                    { "action", "list" },
                    { "list",   session.Current.ToJson() },
                });
                return;
            }

            // keep the input text of the previous load, so that it is not lost on a reload
            if((uargs.InputText == null) && (session.Current.LoadArgs.InputText != null)) {
                uargs.InputText = session.Current.LoadArgs.InputText;
            }

            // Here the top has a load item, so it is not the root and the Pop(1) below removes it.
            _state.Universe.Load(session.Context, session.Current.LoadItem, uargs, result => {
                if(result.IsSuccess) {
                    if(result.Value.Type == Eldelin.Broker.ULoadType.List) {
                        var load_item = session.Current.LoadItem;
                        session.Pop(1);
                        session.Push(load_item, result.Value.List, uargs);
                        rcx.Complete("Success", new JDictionary
                        {
                            { "action", "list" },
                            { "list",   session.Current.ToJson() },
                        });
                        return;
                    } else {
                        Debug.WriteError("[roonapi/browse] got non-list when re-loading");
                        rcx.Complete("UnexpectedError");
                        return;
                    }
                }

                Debug.WriteError("[roonapi/browse] failed to re-load: {1}", new object[]{ result });
                rcx.Complete("UnexpectedError");
            });
        };

        // Loads the session's hierarchy from scratch and makes the result the only level; a failed
        // load completes with InvalidHierarchy and a non-list result with UnexpectedError.
        Action resetSessionAndReloadFromHierarchy = () => {
            _state.Universe.LoadHierarchy(session.Context, session.Hierarchy, uargs, result => {
                if(result.IsSuccess) {
                    if(result.Value.Type == Eldelin.Broker.ULoadType.List) {
                        session.Begin(result.Value.List, uargs);
                        rcx.Complete("Success", new JDictionary
                        {
                            { "action", "list" },
                            { "list",   session.Current.ToJson() },
                        });
                        return;
                    } else {
                        Debug.WriteError("[roonapi/browse] got non-list when loading hierarchy {0}",
                            new object[]{ session.Hierarchy });
                        rcx.Complete("UnexpectedError");
                        return;
                    }
                }

                Debug.WriteError("[roonapi/browse] failed to load hierarchy {0}: {1}",
                    new object[]{ session.Hierarchy, result });
                rcx.Complete("InvalidHierarchy");
            });
        };

        // step 1: if we have a list, always possibly update the display offset
        if(!session.IsEmpty) {
            var set_display_offset = request.GetOptInt("set_display_offset");
            if(set_display_offset != null) {
                session.Current.SetDisplayOffset(set_display_offset.Value);
            }
        }

        // step 2: if we have no list, the request can't really do anything, and is equivalent to reload
        if(session.IsEmpty) {
            resetSessionAndReloadFromHierarchy();
            return;
        }

        // step 3: explicit pop_all. we already updated display offset, so nothing else to do.
        if(pop_all) {
            resetSessionAndReloadFromHierarchy();
            return;
        }

        // step 4: explicit pop_levels. If this fails, we need to throw an error.
        if(pop_levels != null) {
            // With 3 levels, pop_levels 1 leaves 2 and replies with the new top; pop_levels 3
            // would remove the root, so it fails with InvalidLevels.
            if(session.Pop(pop_levels.Value)) {
                rcx.Complete("Success", new JDictionary
                {
                    { "action", "list" },
                    { "list",   session.Current.ToJson() },
                });
                return;
            } else {
                rcx.Complete("InvalidLevels");
                return;
            }
        }

        // step 5: refresh_list=true, so we should reload the list
        if(refresh_list) {
            refresh();
            return;
        }

        // what remains: nothing, or an item_key, among a list of things we've browsed

        // step 6: no item_key at all. going from level 2->3 must always include an item key.
        if(item_key == null) {
            // unchanged args return the current list, otherwise it is reloaded with the new args
            if(session.Current.LoadArgs.Equals(uargs)) {
                rcx.Complete("Success", new JDictionary
                {
                    { "action", "list" },
                    { "list",   session.Current.ToJson() },
                });
                return;
            }
            refresh();
            return;
        }

        // The key may name an item on any level still on the stack; the level of its list is where
        // the stack is cut back to.
        UItem item = session.GetItem(item_key, out int pop_to_level);
        if(item == null) {
            rcx.Complete("InvalidItemKey");
            return;
        }

        // Choosing an item from an earlier level drops every deeper level, and this happens before
        // the load, so the stack stays truncated even if the load fails.
        session.PopTo(pop_to_level);

        // Maps each load result type to a change of the stack and a reply: List pushes a new level
        // with this item, Pop and PopReload go back one level (PopReload then reloads it), Reload
        // reloads the current top, and Error and Message reply with text and leave the stack as it
        // is.
        _state.Universe.Load(session.Context, item, uargs, result => {
            if(result.Status == Status.Success) {
                var action = result.Value;
                switch(action.Type) {
                case Eldelin.Broker.ULoadType.None:            // nothing to load
                    rcx.Complete("Success", new JDictionary
                    {
                        { "action", "none" },
                        { "list",   session.Current.ToJson() },
                    });
                    break;
                case Eldelin.Broker.ULoadType.Pop:             // pop the browse stack
                    session.Pop(1);
                    rcx.Complete("Success", new JDictionary
                    {
                        { "action", "list" },
                        { "list",   session.Current.ToJson() },
                    });
                    break;
                case Eldelin.Broker.ULoadType.List:            // got a new list
                    session.Push(item, action.List, uargs);
                    rcx.Complete("Success", new JDictionary
                    {
                        { "action", "list" },
                        { "list",   session.Current.ToJson() },
                    });
                    break;
                case Eldelin.Broker.ULoadType.PopReload:       // reload previous list
                    session.Pop(1);
                    refresh();                  // refresh the new this
                    break;
                case Eldelin.Broker.ULoadType.Reload:          // reload in place
                    refresh();
                    break;
                case Eldelin.Broker.ULoadType.Error:           // error message
                    rcx.Complete("Success", new JDictionary
                    {
                        { "action",     "message" },
                        { "is_error",   true },
                        { "message",    action.Text }
                    });
                    break;
                case Eldelin.Broker.ULoadType.Message:         // informative message
                    rcx.Complete("Success", new JDictionary
                    {
                        { "action",     "message" },
                        { "is_error",   false },
                        { "message",    action.Text }
                    });
                    break;
                }
            } else {
                rcx.Complete("UnexpectedError");
            }
        });
    }

    /// <summary>
    /// Returns a page of one level's items (the top one when level is absent), the clamped offset
    /// actually used, and the list header; the stack is not changed.
    /// </summary>
    void req_load(ApiRequestContext rcx, JDictionary request)
    {
        var session = GetSessionOrFail(rcx, request);
        var level = request.GetOptInt("level");
        var offset = request.GetOptInt("offset");
        var count = request.GetOptInt("count");

        var list = session.GetList(level);
        if(list == null) {
            rcx.Complete("InvalidLevel");
            return;
        }

        // A display offset sent with a load is stored before the header is serialized, so the
        // reply already shows it.
        var set_display_offset = request.GetOptInt("set_display_offset");
        if(set_display_offset != null) {
            list.SetDisplayOffset(set_display_offset.Value);
        }

        int real_offset;
        var items = list.Load(offset, count, out real_offset);

        rcx.Complete("Success", new JDictionary
        {
            { "items", items },
            { "offset", real_offset },
            { "list",  list.ToJson() },
        });
    }

    /// <summary>
    /// Fetches the Listen Later items for the profile named in the request; any exception is logged
    /// and answered with UnexpectedError.
    /// </summary>
    async Task req_listen_later(ApiRequestContext rcx, JDictionary request)
    {
        try
        {
            ApiUtils.RequireJsonObject(request);
            if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

            var profile = _state.Accounts.Account.Profiles.FirstOrDefault(x => x.ProfileId == profile_id);
            var rv = await BrokerApiExtensions.GetListenLater(_state.ApiRoot.Library, profile);

            if (rv.IsSuccess)
            {
                var sources = rv.Value.Select(x => ApiUtils.ToZalsabexApi(x)).ToList();
                rcx.Complete("Success", new JDictionary
                {
                    {"items", sources.AsJList()},
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        }
        catch (Exception ex)
        {
            Log.WriteError($"Error in req_listen_later: {ex.Message} {ex.StackTrace}");
            rcx.Complete("UnexpectedError");
        }
    }

    /// <summary>
    /// Queries played recents for the requested profile through a callback and leaves out items
    /// whose data type is channel or tag.
    /// </summary>
    void req_recently_played(ApiRequestContext rcx, JDictionary request)
    {
        ApiUtils.RequireJsonObject(request);
        if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

        var profile = _state.Accounts.Account.Profiles.FirstOrDefault(x => x.ProfileId == profile_id);

        _state.ApiRoot.Library.GetRecents(profile, "played", res =>
        {
            if (res.IsSuccess)
            {
                var sources = res.Value.Where(x => x.DataType != "channel" && x.DataType != "tag").Select(x => ApiUtils.ToZalsabexApi(x)).ToList();
                rcx.Complete("Success", new JDictionary
                {
                    {"items", sources.AsJList()},
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        });
    }

    /// <summary>
    /// Asks for up to 100 radio channels in popular order for the decoded profile id and converts
    /// each one for the reply.
    /// </summary>
    async Task req_popular_channels(ApiRequestContext rcx, JDictionary request)
    {
        try
        {
            ApiUtils.RequireJsonObject(request);
            if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

            var profile = _state.Accounts.Account.Profiles.FirstOrDefault(x => x.ProfileId == profile_id);
            var rv = await _state.ApiRoot.Radio.BrowseChannels(profile_id, new RadioBrowseCriteria
            {
                Ordering = RadioBrowseOrdering.Popular,
            }, 100);

            if (rv.IsSuccess)
            {
                var sources = rv.Value.Select(x => ApiUtils.ToZalsabexApi(x)).ToList();
                rcx.Complete("Success", new JDictionary
                {
                    {"items", sources.AsJList()},
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        }
        catch (Exception ex)
        {
            Log.WriteError($"Error in req_popular_channels: {ex.Message} {ex.StackTrace}");
            rcx.Complete("UnexpectedError");
        }
    }

    /// <summary>
    /// Requests mixes for the profile as of the current UTC time.
    /// </summary>
    async Task req_daily_mixes(ApiRequestContext rcx, JDictionary request)
    {
        try
        {
            ApiUtils.RequireJsonObject(request);
            if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

            var rv = await _state.ApiRoot.Library.GetMixes(profile_id, DateTime.UtcNow);

            if (rv.IsSuccess)
            {
                var mixes = rv.Value.Select(x => ApiUtils.ToZalsabexApi(x)).ToList();
                rcx.Complete("Success", new JDictionary
                {
                    { "mixes", mixes.AsJList() },
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        }
        catch (Exception ex)
        {
            Log.WriteError($"Error in req_daily_mixes: {ex.Message} {ex.StackTrace}");
            rcx.Complete("UnexpectedError");
        }
    }

    /// <summary>
    /// Each new release is reported through its Album.
    /// </summary>
    async Task req_new_releases(ApiRequestContext rcx, JDictionary request)
    {
        try
        {
            ApiUtils.RequireJsonObject(request);
            if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

            var rv = await _state.ApiRoot.Library.GetNewReleasesForYou(profile_id);
            if (rv.IsSuccess)
            {
                var albums = rv.Value.Select(x => ApiUtils.ToZalsabexApi(x.Album)).ToList();
                rcx.Complete("Success", new JDictionary
                {
                    { "albums", albums.AsJList() },
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        }
        catch (Exception ex)
        {
            Log.WriteError($"Error in req_new_releases: {ex.Message} {ex.StackTrace}");
            rcx.Complete("UnexpectedError");
        }
    }

    /// <summary>
    /// Looks up every suggested genre by name at the same time, with hidden genres included;
    /// lookups that fail are dropped, and Task.WhenAll keeps the results in the order of the
    /// suggestions.
    /// </summary>
    async Task req_genres_for_you(ApiRequestContext rcx, JDictionary request)
    {
        try
        {
            ApiUtils.RequireJsonObject(request);
            if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

            var rv = await _state.ApiRoot.Library.GetOneBoxGenresForYou(profile_id);
            if (rv.IsSuccess)
            {
                var genresForYou = await Task.WhenAll(rv.Value.Select(async x => await _state.ApiRoot.Library.GetGenre(new GetGenreParameters { IncludeHidden = true }, x.Genre.Name)));

                var genres = genresForYou.Where(x => x.IsSuccess).Select(x => ApiUtils.ToZalsabexApi(x.Value)).ToList();
                rcx.Complete("Success", new JDictionary
                {
                    { "genres", genres.AsJList() },
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        }
        catch (Exception ex)
        {
            Log.WriteError($"Error in req_genres_for_you: {ex.Message} {ex.StackTrace}");
            rcx.Complete("UnexpectedError");
        }
    }

    /// <summary>
    /// Pages through all playlists, newest modification first, with count 25 and offset 0 as
    /// defaults; playlists with no modification time sort last because they are treated as
    /// DateTime.MinValue.
    /// </summary>
    void req_recent_playlists(ApiRequestContext rcx, JDictionary request)
    {
        ApiUtils.RequireJsonObject(request);

        var count = request.GetOptInt("count") ?? 25;
        var offset = request.GetOptInt("offset") ?? 0;

        var rv = _state.Music.Library.PlaylistManager.AllPlaylists
            .OrderByDescending(x => x.ModificationTime ?? DateTime.MinValue)
            .Skip(offset)
            .Take(count)
            .Select(x => ApiUtils.ToZalsabexApi(x))
            .ToList();

        // total_count is the number of all playlists, while offset and count repeat the request:
        // with 30 playlists and offset 25, 5 playlists come back but count is still 25.
        rcx.Complete("Success", new JDictionary
        {
            { "playlists", rv.AsJList() },
            { "total_count", _state.Music.Library.PlaylistManager.AllPlaylists.Count },
            { "offset", offset },
            { "count", count },
        });
    }

    /// <summary>
    /// Runs one autocomplete search with an empty query by default, up to 10 results and hidden
    /// items excluded unless requested; a successful but null result gives an empty item list.
    /// </summary>
    async Task req_instant_search(ApiRequestContext rcx, JDictionary request)
    {
        try
        {
            ApiUtils.RequireJsonObject(request);
            if (!ApiUtils.TryDecodeProfileIdOrError(rcx, request, out var profile_id)) return;

            var terms = request.GetOptString("query") ?? "";
            var count = request.GetOptInt("count") ?? 10;
            var includeHidden = request.GetOptBool("include_hidden") ?? false;

            var rv = await _state.ApiRoot.Library.UnifiedAutocomplete(new AutocompleteParameters
            {
                ProfileId = profile_id,
                Terms = terms,
                MaxCount = count,
                IncludeHidden = includeHidden
            });

            if (rv.IsSuccess)
            {
                var results = rv.Value?.AutocompleteResults ?? EmptyDataList<AutocompleteResult>.Instance;
                var converted = results.Select(x => ApiUtils.ToZalsabexApi(x)).ToList();

                rcx.Complete("Success", new JDictionary
                {
                    { "items", converted.AsJList() },
                });
                return;
            }

            rcx.Complete("UnexpectedError");
        }
        catch (Exception ex)
        {
            Log.WriteError($"Error in req_instant_search: {ex.Message} {ex.StackTrace}");
            rcx.Complete("UnexpectedError");
        }
    }

}
