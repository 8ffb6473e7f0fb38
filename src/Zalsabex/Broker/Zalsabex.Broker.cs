/*
 * Routes playback work to registered playback managers, picked by the type of a track or channel
 * id. It also provides a static messaging front end and an in-process message client.
 * RootPlaybackManager keeps a locked list of managers and cached arrays that join their track and
 * channel id types. Each deserialize, create, notify and info call finds the first manager that
 * claims the id's type and forwards the call to it; if none claims it, the call goes to a new
 * NullPlaybackManager. Message sends through a default client set with DefaultMessageClient, or
 * through a remote broker's own client, and shares one subscription per message type name among
 * many callbacks. InternalMessageClient logs each request if asked, then hands it to a dispatch
 * callback with a request context that sends responses back on the sender's synchronization
 * context or on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Transport;
using CalriRio;
using Messaging;
using System.Threading;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Distributed;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Adds no overrides of its own; _GetManager returns one when no registered manager claims an
    /// id's type, so such calls get PlaybackManager's base behavior.
    /// </summary>
    public class NullPlaybackManager : PlaybackManager
    {
    }

    public class RootPlaybackManager : PlaybackManager
    {
        /// <summary>
        /// Registration order sets priority: _GetManager scans managers in the order they were
        /// added, so for a type claimed twice the earlier manager wins.
        /// </summary>
        public void Register(PlaybackManager manager)
        {
            lock (_managers)
            {
                _managers.Add(manager);
                // Both arrays are rebuilt from every manager on each call and keep duplicates;
                // managers with track types {1,2} and then {2,3} give {1,2,2,3}.
                _tracksooidtypes = _managers.SelectMany(m => m.TrackSooidTypes).ToArray();
                _channelsooidtypes = _managers.SelectMany(m => m.ChannelSooidTypes).ToArray();
            }
        }

        /// <summary>
        /// Read without the lock; Register swaps in whole new arrays, so a reader gets either the
        /// old or the new array.
        /// </summary>
        public override byte[] TrackSooidTypes { get { return _tracksooidtypes;}}
        public override byte[] ChannelSooidTypes { get { return _channelsooidtypes;}}

        /// <summary>
        /// Uses the type that TinySooid.GetType reports for the id and checks each manager's track
        /// and channel types together, so one manager can serve both kinds.
        /// </summary>
        private PlaybackManager _GetManager(long id)
        {
            var sooidtype = TinySooid.GetType(id);
            lock (_managers)
            {
                foreach (var m in _managers)
                {
                    if (m.TrackSooidTypes.Contains(sooidtype))
                        return m;
                    if (m.ChannelSooidTypes.Contains(sooidtype))
                        return m;
                }
            }
            // A new instance on every miss; nothing is cached for unclaimed types.
            return new NullPlaybackManager();
        }

        /// <summary>
        /// The manager is chosen from the record's TrackId; channel records route by ChannelId
        /// below.
        /// </summary>
        public override TrackMedia DeserializeTrack(TrackMediaData rec)
        {
            return _GetManager(rec.TrackId).DeserializeTrack(rec);
        }

        public override ChannelMedia DeserializeChannel(ChannelMediaData rec)
        {
            return _GetManager(rec.ChannelId).DeserializeChannel(rec);
        }

        /// <summary>
        /// Each Create method routes by mediaid and passes every argument through unchanged; the
        /// chosen manager alone decides when and how cb_result is called.
        /// </summary>
        public override void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreateAlbum(profileid, mediaid, favoritesonly, includehidden, cb_result);
        }

        public override void CreateComposer(Sooid profileid, long mediaid, bool includehidden, bool includeallperformances, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreateComposer(profileid, mediaid, includehidden, includeallperformances, cb_result);
        }

        public override void CreateWork(Sooid profileid, long mediaid, bool includehidden, bool includeallperformances, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreateWork(profileid, mediaid, includehidden, includeallperformances, cb_result);
        }

        public override void CreatePerformance(Sooid profileid, MediaSource? source_hint, long mediaid, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreatePerformance(profileid, source_hint, mediaid, includehidden, cb_result);
        }

        public override void CreatePerformer(Sooid profileid, long mediaid, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreatePerformer(profileid, mediaid, includehidden, cb_result);
        }

        public override void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreateTrack(profileid, mediaid, playlistitemid, cb_result);
        }

        public override void CreatePlaylist(Sooid profileid, long mediaid, ResultCallback<IList<TrackMedia>> cb_result)
        {
            _GetManager(mediaid).CreatePlaylist(profileid, mediaid, cb_result);
        }

        public override void CreateChannel(Sooid profileid, long mediaid, ResultCallback<ChannelMedia> cb_result)
        {
            _GetManager(mediaid).CreateChannel(profileid, mediaid, cb_result);
        }

        /// <summary>
        /// Notify methods route by info.PlaybackMediaId, not by anything on the media object.
        /// </summary>
        public override void NotifyMediaTooSlow(Transport.Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyMediaTooSlow(zone, media, info);
        }

        public override void NotifyPlaybackStarted(Transport.Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyPlaybackStarted(zone, media, profileid, info);
        }

        public override void NotifyPlaybackEnded(Transport.Zone zone, IPlayable media, Sooid? profileid, int accountingseconds, int accountingmaxpos, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyPlaybackEnded(zone, media, profileid, accountingseconds, accountingmaxpos, info);
        }

        public override void NotifyPlaybackSeek(Transport.Zone zone, IPlayable media, Sooid? profileid, int fromPosition, int toPosition, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyPlaybackSeek(zone, media, profileid, fromPosition, toPosition, info);
        }

        public override void NotifyPlaybackInterrupted(Transport.Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyPlaybackInterrupted(zone, media, profileid, info);
        }

        public override void NotifyPlaybackResumed(Transport.Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyPlaybackResumed(zone, media, profileid, info);
        }

        /// <summary>
        /// Returns whatever the chosen manager returns, including the fallback manager's result for
        /// unclaimed ids.
        /// </summary>
        public override bool NotifyCorruptMedia(Transport.Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            return _GetManager(info.PlaybackMediaId).NotifyCorruptMedia(zone, media, info);
        }

        public override void NotifyLoggedOut(Transport.Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            _GetManager(info.PlaybackMediaId).NotifyLoggedOut(zone, media, info);
        }

        /// <summary>
        /// Routes by realmediaid; zoneid and media are only passed through.
        /// </summary>
        public override void GetPlaybackInfo(Sooid zoneid, IPlayable media, long realmediaid, ResultCallback<AudioPlaybackInfo> cb_info)
        {
            _GetManager(realmediaid).GetPlaybackInfo(zoneid, media, realmediaid, cb_info);
        }

        /// <summary>
        /// Also serves as the lock object for Register and _GetManager.
        /// </summary>
        List<PlaybackManager> _managers = new List<PlaybackManager>();
        /// <summary>
        /// Start empty so the type properties return an empty array, not null, before any Register.
        /// </summary>
        byte[] _tracksooidtypes = new byte[0];
        byte[] _channelsooidtypes = new byte[0];
    }

    public static class Message
    {
        /// <summary>
        /// Used by every send that names no remote broker, and by Subscribe and Unsubscribe.
        /// </summary>
        static IMessageClient __default;
        public static void SendRequest(IMessage m)
        {
            __default.SendRequest(m);
        }

        public static void SendRequest(IMessage m, MessageResponseCallback cb)
        {
            __default.SendRequest(m, cb);
        }

        public static IMessageClient DefaultMessageClient
        {
            set { __default = value; }
        }

        /// <summary>
        /// A RemoteBroker that is not an IRemoteBroker, or a null one, falls through to the default
        /// client. If the remote broker has no client, the message is dropped without notice.
        /// </summary>
        public static void SendRequest(RemoteBroker apiremotebroker, IMessage m)
        {
            var remotebroker = apiremotebroker as IRemoteBroker;
            if (remotebroker is not null)
            {
                var messageclient = remotebroker.Message;
                if(messageclient is null)
                    return;
                messageclient.SendRequest(m);
                return;
            }
            SendRequest(m);
        }

        /// <summary>
        /// Unlike the overload without a callback, a missing remote client is reported to cb as a
        /// final NotConnectedErrorResponse, so the caller still sees the request end.
        /// </summary>
        public static void SendRequest(RemoteBroker apiremotebroker, IMessage m, MessageResponseCallback cb)
        {
            var remotebroker = apiremotebroker as IRemoteBroker;
            if (remotebroker is not null)
            {
                var messageclient = remotebroker.Message;
                if (messageclient is null)
                {
                    cb(new Eldelin.Msg.Common.NotConnectedErrorResponse(), true);
                    return;
                }
                messageclient.SendRequest(m, cb);
                return;
            }
            SendRequest(m, cb);
        }

        /// <summary>
        /// Id stays Guid.Empty until the SubscribeResponse arrives.
        /// </summary>
        class Subscription
        {
            public List<MessageResponseCallback> Callbacks = new List<MessageResponseCallback>();
            public Guid Id = Guid.Empty;
        };
        /// <summary>
        /// Keyed by MessageTypeName, so categories with the same type name share one entry.
        /// </summary>
        static Dictionary<string, Subscription> __subscriptions = new Dictionary<string, Subscription>();

        /// <summary>
        /// Only the call that creates the entry sends a SubscribeRequest; its responses fan out to
        /// all callbacks in the shared entry.
        /// </summary>
        public static void Subscribe(IMessage category, MessageResponseCallback callback)
        {
            Subscription sub;
            bool isnew = !__subscriptions.TryGetValue(category.MessageTypeName, out sub);
            if (isnew)
                __subscriptions[category.MessageTypeName] = sub = new Subscription();

            // Added before the request is sent, so the first subscriber gets the responses too.
            sub.Callbacks.Add(callback);

            if (!isnew)
                return;
            SendRequest(new Eldelin.Msg.Common.SubscribeRequest { Category = category },
                        delegate(IMessage r, bool isfinal)
                            {
                                // Final responses are dropped. The SubscribeResponse only records
                                // the id; every other non-final response goes to the callbacks in
                                // the list at that moment.
                                if(isfinal) return;
                                if (r is Eldelin.Msg.Common.SubscribeResponse)
                                    sub.Id = ((Eldelin.Msg.Common.SubscribeResponse)r).Id;
                                else
                                    foreach (var cb in sub.Callbacks)
                                        cb(r, isfinal);
                            });
        }

        public static void Unsubscribe(IMessage category, MessageResponseCallback callback)
        {
            // The indexer throws KeyNotFoundException if nothing was subscribed under this type
            // name.
            var sub = __subscriptions[category.MessageTypeName];
            // Removing the last callback before the id arrives would send an UnsubscribeRequest
            // with no id, so it throws. While other callbacks remain, removal is allowed and the
            // entry stays.
            if (sub.Id == Guid.Empty && sub.Callbacks.Count == 1)
                throw new Exception("Cant unsubscribe to " + category.MessageTypeName + " because subscription hasn't completed yet");
            sub.Callbacks.Remove(callback);
            // Once the last callback is gone, the entry is removed and an UnsubscribeRequest goes
            // out with no callback; a later Subscribe starts again with a new SubscribeRequest.
            if (sub.Callbacks.Count == 0)
            {
                __subscriptions.Remove(category.MessageTypeName);

                SendRequest(new Eldelin.Msg.Common.UnsubscribeRequest
                                {
                                    Id = sub.Id
                                });
            }
        }
    }

    public class InternalMessageClient : IMessageClient
    {
        /// <summary>
        /// Captures SynchronizationContext.Current when it is built, which is the sender's context
        /// during SendRequest.
        /// </summary>
        class InternalMessageClientRequestContext : IRequestContext
        {
            MessageResponseCallback _cb;
            SynchronizationContext _cx;
            bool _log;
            bool _sentfinal;
            /// <summary>
            /// Adding or removing handlers does nothing, so Died is never raised.
            /// </summary>
            public event RequestContextDiedDelegate Died { add { } remove { } }
            /// <summary>
            /// With no callback, responses are still logged and checked for a second final, then
            /// dropped.
            /// </summary>
            public InternalMessageClientRequestContext(bool log)
                : this(null, SynchronizationContext.Current, log)
            {
            }
            /// <summary>
            /// The body sets _cb again to the value the chained constructor already stored.
            /// </summary>
            public InternalMessageClientRequestContext(MessageResponseCallback cb, bool log)
                : this(cb, SynchronizationContext.Current, log)
            {
                _cb = cb;
            }
            public InternalMessageClientRequestContext(MessageResponseCallback cb, SynchronizationContext cx, bool log)
            {
                _cb = cb;
                _cx = cx;
                _log = log;
            }

            /// <summary>
            /// Logs first, then enforces one final response, then delivers. A second final throws
            /// InvalidOperationException even when there is no callback.
            /// </summary>
            public void SendResponse(IMessage m, bool isFinal)
            {
                if(_log && !MessageHelper.IsMuted(m))
                    Eldelin.Debug.WriteTrace("GOT  " + StringMessageWriter.MessageToStringForLog(m));

                if (isFinal)
                {
                    if (_sentfinal)
                        throw new System.InvalidOperationException("can't send multiple final requests on same rcx");
                    _sentfinal = true;
                }

                if (_cb is null)
                    return;

                // With no captured context, delivery goes to the thread pool. On the same context
                // it is a direct call. On any other context it is posted, so it runs later on that
                // context.
                if (_cx is null)
                    Zalsabex.CallingThread.Current.DoThreadPoolWork(_ => _cb(m, isFinal));
                else if (_cx == SynchronizationContext.Current)
                    _cb(m, isFinal);
                else
                    _cx.Post(a => _cb(m, isFinal), null);
            }

            /// <summary>
            /// A response sent without a flag is treated as final.
            /// </summary>
            public void SendResponse(IMessage m)
            {
                SendResponse(m, true);
            }
        }

        public InternalMessageClient(MessageDispatchCallback cb)
            : this(cb, false)
        {
        }

        public InternalMessageClient(MessageDispatchCallback cb, bool log)
        {
            _log = log;
            _cb = cb;
        }

        /// <summary>
        /// Validates, then logs, then dispatches with a context that has no callback, so every
        /// response is discarded.
        /// </summary>
        public void SendRequest(IMessage m)
        {
            m.Validate("");
            if (_log && !MessageHelper.IsMuted(m))
                Eldelin.Debug.WriteTrace("SENT " + StringMessageWriter.MessageToStringForLog(m));
            _cb(new InternalMessageClientRequestContext(_log), m);
        }

        public void SendRequest(IMessage m, MessageResponseCallback cb)
        {
            m.Validate("");
            if (_log && !MessageHelper.IsMuted(m))
                Eldelin.Debug.WriteTrace("SENT " + StringMessageWriter.MessageToStringForLog(m));
            _cb(new InternalMessageClientRequestContext(cb, _log), m);
        }

        /// <summary>
        /// Every response, final or not, is cast to T with as; a response of another type reaches
        /// cb as null.
        /// </summary>
        public void SendRequest<T>(IMessage m, Action<T> cb)
            where T : class, IMessage
        {
            SendRequest(m, (mp, isfinal) => cb(mp as T));
        }

        bool _log;
        /// <summary>
        /// Called with a new request context and the message for each SendRequest.
        /// </summary>
        MessageDispatchCallback _cb;
    }
}
