/*
 * Keeps the broker's message inbox. Init restores the dismissed ids from a registry cache, fetches
 * from the messaging proxy, falls back to the cached messages when that fetch fails, and schedules
 * a periodic refetch. _get_messages merges a server reply into _messages: it keeps existing
 * Message objects, drops ones the server no longer lists or that were dismissed, and adds new
 * ones. On any change it sorts the list, rewrites the cache and fires Changed. Message wraps one
 * inbox entry, converts to and from cache JSON and proxy objects, and moves its status forward on
 * seen or engaged notifications, reporting each to the server.
 */
using System;
using Zalsabex.ServiceProxies.MessagingService;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;

using static Zalsabex.CallingThread;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using System;
using Eldelin;

namespace Zalsabex.Broker.Messaging
{
    public partial class Module : SharedRequestProcessor<Module, MiscThread>, Api.Messaging
    {
        public Module(State state)
        {
            _state = state;

            _proxy = new Proxy();
        }

        internal State State
        {
            get { return _state; }
        }

        internal Zalsabex.ServiceProxies.MessagingService.Proxy Proxy
        {
            get { return _proxy; }
        }

        // Messaging

        public DataList<Api.Message> Messages
        {
            get { return _messages; }
        }

        public override void Init()
        {
            // Everything below, including the cache load and the refresh timer, runs only when the
            // enable bit is true or unset. With it false the inbox is not loaded at startup and no
            // timer is scheduled.
            if (Bits.Get("zalsabex.broker.core.messaging.enable").GetBool(true))
            {
                Log.WriteInfo("initializing");

                try
                {
                    // The cache is one JSON string in the registry holding a "messages" list and a
                    // "deleted" id list, the shape _save_cache_data writes.
                    _registry_cache = new EldelinRegistry("Core", "messaging_cache");

                    var cache = _registry_cache.String;
                    Log.WriteDebug("cached messages: {0}", cache);

                    var cache_jdic = (JDictionary)JSON.JsonDecode(cache);

                    // Deleted ids are loaded first so the cache fallback can filter cached
                    // messages against them and _get_messages can drop them from the server reply.
                    foreach (var id in cache_jdic.GetStringList("deleted"))
                    {
                        _deleted_ids.Add(id);
                    }

                    // Not awaited, since the method is async void, so Init goes on before the
                    // fetch completes.
                    _maybe_update_from_cache(cache_jdic);
                }
                catch (Exception exc)
                {
                    // A failure while reading or decoding the cache also skips this initial fetch;
                    // the bit handler and timer below are still set up.
                    Log.WriteWarning("error loading messaging cache: {0}", exc);
                }

                _bit_refresh_interval.Changed += ev_bit_changed;
                update_bits();

                // update_bits has just run, so the period comes from the bit or falls back to 480
                // minutes (eight hours).
                CallingThread.Current.AddPeriodicTimer(TimeSpan.FromMinutes(_refresh_interval),
                                                       ev_refresh_timer);
            }
        }

        private async void _maybe_update_from_cache(JDictionary? cache_jdic)
        {
            // A null cache becomes an empty dictionary, so a failed fetch with no cache leaves the
            // list empty.
            cache_jdic = cache_jdic ?? new JDictionary();

            var inbox_get_result = await _get_messages();

            // The cache is used only when the server fetch fails, for example when not logged in;
            // on success _get_messages has already filled the list. Non-dictionary entries are
            // skipped, dismissed ids are filtered out, and the rest are sorted newest first, a
            // missing CreatedAt counting as DateTime.MinValue so it sorts last. No Changed event
            // is fired and the cache is not rewritten here.
            if (inbox_get_result.IsFailure)
            {
                _messages.Replace(
                    cache_jdic
                    .GetList("messages", x => x as JDictionary)
                    .Where(jd => jd != null)
                    .Select(jd => Message.Parse(jd, this))
                    .Where(m => !_deleted_ids.Contains(m.MessageId))
                    .OrderByDescending(m => m.CreatedAt ?? DateTime.MinValue)
                );
            }
        }

        private async Task<Result> _get_messages()
        {
            // Without a login it returns Status.NotLoggedIn without contacting the server or
            // touching the list.
            if (!_state.Accounts.IsLoggedIn)
            {
                Log.WriteDebug("skipping message fetch because not logged in");
                return Status.NotLoggedIn;
            }

            var result = await _proxy.GetMessages(Debug.UserId);

            if (result.IsSuccess)
            {
                Log.WriteDebug("got messages from server, count: {0}", result.Value.Count);

                foreach (var message in result.Value)
                {
                    Log.WriteDebug("from server: {0}", message.ToJson());
                }

                // Keyed by MessageId. Entries are removed from this map as they are matched, so
                // what remains afterwards are messages new to this client. Duplicate ids in the
                // reply make ToDictionary throw.
                var server_messages = result.Value.ToDictionary(x => x.MessageId, y => y);

                var new_messages = new List<Message>();
                var deleted = new HashSet<string>();

                // Dismissed ids are removed from the server set so they are neither kept nor
                // re-added.
                foreach (var x in _deleted_ids)
                {
                    if (server_messages.Remove(x))
                    {
                        deleted.Add(x);
                    }
                }

                bool changed = false;

                // Example: list {a, d}, server {a, b, c}, deleted {b}. After the loop above the
                // map holds {a, c}. Here a is kept and removed from the map, and d is missing from
                // the server, so changed is set. Then c is added as new, and the list becomes {a,
                // c}, sorted newest first.
                foreach (Message m in _messages)
                {
                    Zalsabex.ServiceProxies.MessagingService.Message sm;

                    if (server_messages.TryGetValue(m.MessageId, out sm))
                    {
                        // The existing local object is kept rather than the server copy, so local
                        // state such as its status is not overwritten.
                        new_messages.Add(m);

                        server_messages.Remove(m.MessageId);
                    }
                    else
                    {
                        Log.WriteDebug("changed because message disappeared from server side: {0}", m.ToJson());
                        WriteBarrier(false);
                        changed = true;
                    }
                }

                foreach (var x in server_messages.Values)
                {
                    Log.WriteDebug("changed because of new message, new message: {0}", x.ToJson());
                    WriteBarrier(false);
                    changed = true;

                    var m = new Message(this, x);

                    new_messages.Add(m);
                }

                // When nothing was added or removed, the list, the cache and listeners are left
                // alone.
                if (changed)
                {
                    _messages.Replace(new_messages.OrderByDescending(m => m.CreatedAt ?? DateTime.MinValue));

                    _save_cache_data();

                    OnChanged();
                }
            }

            // The proxy result is returned whether or not the merge changed anything.
            return result;
        }

        private void _save_cache_data()
        {
            // Matches what Init reads back: message JSON from Message.ToJson and the whole
            // dismissed-id set, which grows as messages are dismissed.
            var cache = new JDictionary
            {
                { "messages", _messages.Select(x => ((Message)x).ToJson()).ToList() },
                { "deleted", _deleted_ids.ToList() }
            };

            Log.WriteDebug("saving inbox cache: {0}", cache);

            // Overwrites the whole previous cache value.
            _registry_cache.String = cache.ToOneLine();
        }

        /// <summary>
        /// Refetches the inbox on every tick; returns false so the timer keeps running.
        /// </summary>
        private bool ev_refresh_timer()
        {
            _ = _get_messages();
            return false;
        }

        /// <summary>
        /// Drops the message from the list and keeps its id as deleted, so neither a later fetch
        /// nor the cache brings it back.
        /// </summary>
        internal void _DismissMessage(string userid, string messageid)
        {
            WriteBarrier(false);
            _deleted_ids.Add(messageid);
            _messages.RemoveAll(m => ((Message)m).MessageId == messageid);
            _save_cache_data();
            OnChanged();
        }

        private void ev_bit_changed(Bit _)
        {
            update_bits();
        }

        private void update_bits()
        {
            // DEFAULT_REFRESH_INTERVAL_MINUTES is passed as the fallback when the bit gives no
            // value.
            _refresh_interval = _bit_refresh_interval.GetInt(DEFAULT_REFRESH_INTERVAL_MINUTES);
        }

        public void RegisterDevice(string id, string token, string userid, string platform, string version, string product, string language, ResultCallback cb_result)
        {
            // The request runs through Post, and the result is handed to cb_result by posting back
            // through clientcx rather than calling it directly.
            Post(async clientcx =>
            {
                var result = await _proxy.RegisterDevice(id, token, userid, platform, version, product, language);

                clientcx.Post(() => cb_result(result));
            });
        }

        public void GetMessages(ResultCallback cb_result)
        {
            Post(async clientcx =>
            {
                // Runs the same merge as the timer, so a manual fetch can also rewrite the cache
                // and fire Changed.
                var result = await _get_messages();

                clientcx.Post(() => cb_result(result));
            });
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.Messaging> Changed
        {
            add     { AddHandler(ChangedEvent, value); }
            remove  { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// One inbox entry; its templates, user data and tags are shared collections filled whole
        /// at construction or parse.
        /// </summary>
        private class Message : SharedObject<Message, MiscThread>, Api.Message
        {
            /// <summary>
            /// With m null only the module and proxy are set; Parse uses this form and fills the
            /// fields itself.
            /// </summary>
            public Message(Module module, ServiceProxies.MessagingService.Message? m = null)
            {
                _module = module;
                _proxy = _module._proxy;

                if (m != null)
                {
                    MessageId = m.MessageId;
                    UserId = m.UserId;
                    ExpiresAt = m.ExpiresAt;
                    CreatedAt = m.CreatedAt;
                    _templates.Replace(m.Templates.Select(x => MessageTemplate.FromProxy(x)).ToList());
                    // A missing UserData map becomes an empty one.
                    _user_data.Replace(m.UserData ?? new Dictionary<string, string>());
                    _tags.Replace(m.Tags);
                    // A null proxy rule stays null; the proxy status is mapped through
                    // StatusFromProxy.
                    _rule = Module.Rule.FromProxy(m.Rule);
                    _status = StatusFromProxy(m.Status);
                }
            }

            public string MessageId { get; private set; }

            public string UserId { get; private set; }

            public DataList<Api.MessageTemplate> Templates { get { return _templates; } }

            public DataDictionary<string, string> UserData { get { return _user_data; } }

            public DataList<string> Tags { get { return _tags; } }

            public Api.Rule? Rule { get { return _rule; } }

            public DateTime? ExpiresAt { get; private set; }

            public DateTime? CreatedAt { get; private set; }

            /// <summary>
            /// Reads the JSON written by ToJson. Dates, rule, userData and status are optional, and
            /// an absent status parses as Delivered.
            /// </summary>
            public static Message Parse(JDictionary jd, Module module)
            {
                var m = new Message(module)
                {
                    MessageId = jd.GetString("id"),
                    UserId = jd.GetString("userId")
                };

                m._templates.Replace(jd.GetList("templates", o => MessageTemplate.Parse(o.ToJDictionary())));
                // userData values are cast to string; an absent object gives an empty dictionary.
                m._user_data.Replace(((JDictionary?)jd.GetOptObject("userData"))?
                                     .ToDictionary(kvp => (string)kvp.Key, kvp => (string)kvp.Value)
                                     ?? new Dictionary<string, string>());
                m.ExpiresAt = jd.GetOptDateTime("expiresAt");
                m.CreatedAt = jd.GetOptDateTime("createdAt");
                m._tags.Replace(jd.GetList("tags", o => (string)o));

                m._rule = Module.Rule.Parse((JDictionary?)jd.GetOptObject("rule"));

                m._status = ParseStatus(jd.GetOptString("status"));

                return m;
            }

            public JDictionary ToJson()
            {
                var user_data = new JDictionary();
                foreach (var kvp in UserData)
                {
                    user_data[kvp.Key] = kvp.Value;
                }

                var jd = new JDictionary
                {
                    { "id", MessageId },
                    { "userId", UserId },
                    { "templates", new JList(Templates.Select(x => MessageTemplate.ToJson(x))) },
                    { "userData", user_data },
                };

                if (ExpiresAt != null)
                    jd["expiresAt"] = ExpiresAt.Value.ToString("o"); // "o": ISO 8601

                if (CreatedAt != null)
                    jd["createdAt"] = CreatedAt.Value.ToString("o"); // "o": ISO 8601

                jd["tags"] = new JList(Tags);

                if (Rule != null)
                    jd["rule"] = Module.Rule.ToJson(Rule);

                // The enum name is lowercased, e.g. Seen becomes "seen", which ParseStatus maps
                // back.
                jd["status"] = Status.ToString().ToLowerInvariant();

                return jd;
            }

            public Api.MessageStatus Status
            {
                get
                {
                    return Read(self => self._status);
                }
            }

            /// <summary>
            /// null and "delivered" give Delivered, "seen" gives Seen, and "engaged" or any other
            /// text, such as an unknown word, gives Engaged.
            /// </summary>
            private static Api.MessageStatus ParseStatus(string? str)
            {
                switch (str)
                {
                    case null:
                    case "delivered":
                        return Api.MessageStatus.Delivered;
                    case "seen":
                        return Api.MessageStatus.Seen;
                    case "engaged":
                    default:
                        return Api.MessageStatus.Engaged;
                }
            }

            /// <summary>
            /// Any proxy value other than Delivered or Seen maps to Engaged.
            /// </summary>
            private static Api.MessageStatus StatusFromProxy(ServiceProxies.MessagingService.MessageStatus proxy_status)
            {
                switch (proxy_status)
                {
                    case ServiceProxies.MessagingService.MessageStatus.Delivered:
                        return Api.MessageStatus.Delivered;
                    case ServiceProxies.MessagingService.MessageStatus.Seen:
                        return Api.MessageStatus.Seen;
                    case ServiceProxies.MessagingService.MessageStatus.Engaged:
                    default:
                        return Api.MessageStatus.Engaged;
                }
            }

            public void NotifySeen()
            {
                Post(clientcx =>
                {
                    Log.WriteDebug("seen notification: {0}", MessageId);

                    var old_status = Status;

                    // Only Delivered moves to Seen, so an Engaged message is not moved back; the
                    // event is reported to the server either way.
                    if (old_status == Api.MessageStatus.Delivered)
                    {
                        WriteBarrier(false);
                        _status = Api.MessageStatus.Seen;

                        OnChanged();
                    }

                    _proxy.ReportEvent(UserId, MessageId, EventType.Seen);
                });
            }

            public void NotifyEngaged()
            {
                Post(clientcx =>
                {
                    Log.WriteDebug("engaged notification: {0}", MessageId);

                    var old_status = Status;

                    // Relies on the enum order: statuses at or below Seen move to Engaged, while
                    // an already Engaged message only reports the event again.
                    if (old_status <= Api.MessageStatus.Seen)
                    {
                        WriteBarrier(false);
                        _status = Api.MessageStatus.Engaged;

                        OnChanged();
                    }

                    _proxy.ReportEvent(UserId, MessageId, EventType.Engaged);
                });
            }

            public void Dismiss()
            {
                Post(clientcx =>
                {
                    Log.WriteDebug("dismissed notification: {0}", MessageId);

                    // Removal goes through the module so the list, the deleted ids and the cache
                    // are updated together.
                    _module._DismissMessage(UserId, MessageId);
                });
            }

            internal void OnChanged()
            {
                FireEvent(ChangedEvent, h => h(this));
            }

            public event Action<Api.Message> Changed
            {
                add     { AddHandler(ChangedEvent, value); }
                remove  { RemoveHandler(ChangedEvent, value); }
            }

            private readonly Proxy _proxy;
            private readonly Module _module;

            private Api.MessageStatus _status;

            private SharedList<Api.MessageTemplate, MiscThread> _templates = new SharedList<Api.MessageTemplate, MiscThread>();
            private SharedDictionary<string, string, MiscThread> _user_data = new SharedDictionary<string, string, MiscThread>();
            private SharedList<string, MiscThread> _tags = new SharedList<string, MiscThread>();

            private Api.Rule? _rule;

            private static Event<Action<Api.Message>> ChangedEvent = new Event<Action<Api.Message>>();
        }

        public class MessageTemplate
        {
            /// <summary>
            /// Inverse of ToJson below, using the keys "key" and "templateJson".
            /// </summary>
            public static Api.MessageTemplate Parse(JDictionary jd)
            {
                var mt = new Api.MessageTemplate()
                {
                    Key = jd.GetString("key"),
                    TemplateJson = jd.GetString("templateJson"),
                };

                return mt;
            }

            public static object /*JDictionary*/ ToJson(Api.MessageTemplate mt)
            {
                var jd = new JDictionary()
                {
                    { "key", mt.Key },
                    { "templateJson", mt.TemplateJson },
                };

                return jd;
            }

            public static Api.MessageTemplate FromProxy(ServiceProxies.MessagingService.MessageTemplate mt)
            {
                var r = new Api.MessageTemplate
                {
                    Key = mt.Key,
                    TemplateJson = mt.TemplateJson
                };

                return r;
            }
        }

        public class Rule
        {
            /// <summary>
            /// A null dictionary gives null; nested "rules" entries are parsed recursively.
            /// </summary>
            public static Api.Rule? Parse(JDictionary? jd)
            {
                if (jd == null)
                    return null;

                var r = new Api.Rule()
                {
                    Op = jd.GetOptString("op"),
                    Field = jd.GetOptString("field"),
                    Value = jd.GetOptString("value"),
                    Rules = jd.GetList("rules", x => Parse(x.ToJDictionary()))
                };

                return r;
            }

            /// <summary>
            /// Null fields and an empty Rules list are left out of the output.
            /// </summary>
            public static object ToJson(Api.Rule r)
            {
                var jd = new JDictionary();

                if (r.Op != null)
                    jd["op"] = r.Op;

                if (r.Field != null)
                    jd["field"] = r.Field;

                if (r.Value != null)
                    jd["value"] = r.Value;

                if (r.Rules.Count > 0)
                    jd["rules"] = new JList(r.Rules.Select(x => Rule.ToJson(x)));

                return jd;
            }

            /// <summary>
            /// Nested rules are converted recursively; the null-forgiving operator is used since
            /// FromProxy returns null only for a null input.
            /// </summary>
            public static Api.Rule? FromProxy(ServiceProxies.MessagingService.Rule? r)
            {
                if (r == null)
                    return null;

                return new Api.Rule
                {
                    Op = r.Op,
                    Field = r.Field,
                    Value = r.Value,
                    Rules = r.Rules.Select(x => FromProxy(x)!).ToList()
                };
            }
        }

        /// <summary>
        /// 480 minutes is eight hours, used when the refresh-interval bit gives no value.
        /// </summary>
        private const int DEFAULT_REFRESH_INTERVAL_MINUTES = 480;

        internal readonly State _state;
        internal Proxy _proxy;

        private static readonly Logger Log = new Logger("broker/messaging", "messagingdebug", Bits.Gate("zalsabex.debug.messaging"));

        private static Event<Action<Api.Messaging>> ChangedEvent = new Event<Action<Api.Messaging>>();

        private SharedList<Api.Message, MiscThread> _messages = new SharedList<Api.Message, MiscThread>();
        /// <summary>
        /// Ids of dismissed messages. Filled from the cache and by _DismissMessage, checked on
        /// every fetch and cache fallback, and saved with the cache.
        /// </summary>
        private HashSet<string> _deleted_ids = new HashSet<string>();

        /// <summary>
        /// Set in Init; _save_cache_data writes through it.
        /// </summary>
        private EldelinRegistry? _registry_cache;

        private int _refresh_interval = DEFAULT_REFRESH_INTERVAL_MINUTES;

        private Bit _bit_refresh_interval = Bits.Get("zalsabex.broker.core.messaging.refresh_interval_minutes");
    }
}
