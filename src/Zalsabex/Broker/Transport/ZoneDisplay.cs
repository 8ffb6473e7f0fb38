/*
 * Mirrors one backend display onto the broker and keeps a per-display config dictionary, loaded
 * and saved through the manager, that holds its name, enabled and lyrics flags, user-off choice,
 * automatic zone ids, removed ids and linked endpoints. OnThreadExit reconciles this object
 * against the backend and the manager's zones and endpoints: it pairs an endpoint, links
 * single-endpoint local zones, rebuilds the automatic-zone list and re-attaches a playing zone
 * when the AutoAttach state asks for it. The public setters and Activate/Deactivate run their work
 * through Post, change fields after WriteBarrier, save the config and raise Changed. Activate lets
 * callers that ask for a zone already being activated wait on the one in-flight request, keyed by
 * a generation counter. Most decisions are made by internal static functions of plain values, so
 * they can be checked without a backend.
 */
using Base;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using CalriRio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Shared transport object behind the public ZoneDisplay API; the mutable fields below are read
    /// by callers through Read and written after WriteBarrier.
    /// </summary>
    public class ZoneDisplay : SharedObject<ZoneDisplay, TransportThread>, Zalsabex.Broker.Api.ZoneDisplay, IDisposable
    {
        /// <summary>
        /// One static event slot; handlers go through the base's AddHandler/RemoveHandler, and
        /// OnChanged fires it with this instance as the argument.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.ZoneDisplay>> ChangedEvent = new();

        /// <summary>
        /// Whether OnThreadExit should attach an automatic zone by itself; only the two Want states
        /// make it try.
        /// </summary>
        internal enum AutoAttach
        {
            Attached,
            /// <summary>
            /// Set at startup when the backend wants a startup attach; the first observed active
            /// zone turns it into Attached.
            /// </summary>
            WantAttachRestore,
            WantAttach,
            /// <summary>
            /// Set by a user stop or disable, and kept through TransportDisposed, so auto-heal
            /// stays quiet until the display is re-enabled or a zone is activated.
            /// </summary>
            Off
        }

        /// <summary>
        /// Inputs to NextAutoAttach; each entry point that changes the attach disposition maps its
        /// situation to one of these.
        /// </summary>
        internal enum AutoAttachEvent
        {
            ZoneActivated,
            ObservedAttached,
            UserStopOrDisable,
            ReEnabled,
            TransportDisposed
        }

        /// <summary>
        /// Outcome of ComputeRefresh: leave everything, take the new backend auto name as the
        /// display name, or only record the new auto name as the snapshot.
        /// </summary>
        internal enum RefreshKind
        {
            Noop,
            Adopt,
            PersistSnapshotOnly
        }

        /// <summary>
        /// Result of ComputeRefresh; NewSnapshot is written to auto_name_snapshot for any Kind but
        /// Noop, and NewName is used only for Adopt.
        /// </summary>
        internal readonly struct RefreshDecision
        {
            public readonly RefreshKind Kind;

            public readonly string NewName;

            public readonly string NewSnapshot;

            public RefreshDecision(RefreshKind kind, string newName, string newSnapshot)
            {
                Kind = kind;
                NewName = newName;
                NewSnapshot = newSnapshot;
            }
        }

        /// <summary>
        /// Plain snapshot of one automatic zone, so SelectAutoHealZoneId can be driven without live
        /// zone objects.
        /// </summary>
        internal readonly struct AutoHealCandidate
        {
            public readonly Sooid ZoneId;

            public readonly ZoneState State;

            /// <summary>
            /// Only consulted for a Loading zone, which counts as worth re-attaching only when it
            /// already has something playing.
            /// </summary>
            public readonly bool HasNowPlaying;

            public AutoHealCandidate(Sooid zoneId, ZoneState state, bool hasNowPlaying)
            {
                ZoneId = zoneId;
                State = state;
                HasNowPlaying = hasNowPlaying;
            }
        }

        /// <summary>
        /// Holds the one endpoint this display is paired with and keeps exactly one subscription on
        /// it, calling unsubscribe on the old endpoint before subscribe on the new one.
        /// </summary>
        internal sealed class AssociatedLink<TEndpoint> where TEndpoint : class
        {
            private readonly Action<TEndpoint> _subscribe;

            private readonly Action<TEndpoint> _unsubscribe;

            /// <summary>
            /// Set once the paired endpoint's zone has been handed out by TakeZoneToAdd; cleared on
            /// every new association.
            /// </summary>
            private bool _zone_added;

            internal TEndpoint Current { get; private set; }

            internal AssociatedLink(Action<TEndpoint> subscribe, Action<TEndpoint> unsubscribe)
            {
                _subscribe = subscribe;
                _unsubscribe = unsubscribe;
            }

            /// <summary>
            /// Returns true only when the pairing really changed; passing null detaches and
            /// unsubscribes, which is how Dispose releases the endpoint.
            /// </summary>
            internal bool Associate(TEndpoint next)
            {
                // Reference comparison (TEndpoint is a class), so re-associating the same object
                // causes no resubscription and no Changed churn.
                if (next == Current)
                {
                    return false;
                }

                if (Current != null)
                {
                    _unsubscribe(Current);
                }

                Current = next;
                // A new pairing earns a fresh chance to add its zone to the automatic list.
                _zone_added = false;
                if (Current != null)
                {
                    _subscribe(Current);
                }

                return true;
            }

            /// <summary>
            /// Yields true at most once per association, and only after the endpoint has a zone; a
            /// pass with no zone leaves the chance open for a later pass.
            /// </summary>
            internal bool TakeZoneToAdd(bool hasZone)
            {
                if (_zone_added || !hasZone)
                {
                    return false;
                }

                _zone_added = true;
                return true;
            }
        }

        /// <summary>
        /// ZoneEndpointCount lets LinkLocalZones link only zones made of exactly one endpoint.
        /// </summary>
        internal readonly record struct LocalEndpoint(Sooid EndpointId, Sooid? ZoneId, int ZoneEndpointCount);

        /// <summary>
        /// Generation tracker for a display launch that can be superseded by a newer launch or
        /// cancelled: Begin and Cancel each bump _generation, and late answers tagged with an older
        /// generation are sorted by comparing them with the recorded generations below.
        /// </summary>
        internal sealed class DisplayActivation
        {
            /// <summary>
            /// What a launch answer should do: act on it, drop it because a later Begin replaced
            /// it, or drop it because a Cancel came after it.
            /// </summary>
            public enum Ready
            {
                Proceed,
                Superseded,
                Cancelled
            }

            /// <summary>
            /// Shared counter for both Begin and Cancel, so every launch and every cancel gets a
            /// distinct, increasing number.
            /// </summary>
            private int _generation;

            /// <summary>
            /// Generation of the latest Begin; OnReady compares it with _lastCancel to tell
            /// superseded from cancelled.
            /// </summary>
            private int _lastBegin;

            private int _lastCancel;

            /// <summary>
            /// Cancel generation whose app stop has already been done or claimed; TakeAppStop and
            /// Release set it so a stop runs once per cancel.
            /// </summary>
            private int _cancelStopped;

            /// <summary>
            /// Generation of the last launch that completed successfully; a deactivation older than
            /// it is ignored.
            /// </summary>
            private int _bound;

            /// <summary>
            /// Generation of the last launch that completed with failure.
            /// </summary>
            private int _failed;

            /// <summary>
            /// Cancel generation that still owes a stop to a later launch, or 0 when none; a
            /// successful Complete clears it.
            /// </summary>
            private int _handedOver;

            /// <summary>
            /// Answer callback of the launch still pending; captured by Withdraw, Abandon and
            /// Release before Cancel clears it.
            /// </summary>
            private ResultCallback _pendingAnswer;

            /// <summary>
            /// Caller list of the newest launch made with a callback; Follow appends late followers
            /// here.
            /// </summary>
            private List<ResultCallback> _newestCallers;

            /// <summary>
            /// Result of the newest launch once answered, replayed by Follow to followers that
            /// arrive afterwards.
            /// </summary>
            private Result _newestOutcome;

            public Sooid? PendingZoneId { get; private set; }

            /// <summary>
            /// Starts a launch with no caller list, clearing any earlier pending answer and
            /// callers, and returns its generation.
            /// </summary>
            public int Begin(Sooid zoneId)
            {
                PendingZoneId = zoneId;
                _pendingAnswer = null;
                _newestCallers = null;
                int generation;
                _generation = (generation = _generation + 1);
                _lastBegin = generation;
                return generation;
            }

            /// <summary>
            /// Starts a launch whose single answer fans out to the first caller plus any callers
            /// added later through Follow; the wrapper is handed back through answer and also kept
            /// as the pending answer.
            /// </summary>
            public int Begin(Sooid zoneId, ResultCallback caller, out ResultCallback answer)
            {
                bool answered = false;
                List<ResultCallback> callers = new List<ResultCallback> { caller };
                ResultCallback callback = delegate(Result result)
                {
                    // Guards against a second answer: only the first result reaches the callers.
                    if (!answered)
                    {
                        answered = true;
                        // Stores the outcome only while this launch is still the newest, so Follow
                        // never replays a superseded launch's result.
                        if (callers == _newestCallers)
                        {
                            _newestOutcome = result;
                        }

                        // Iterates over a copy so a callback that calls Follow cannot change the
                        // list during the loop.
                        ResultCallback[] array = callers.ToArray();
                        foreach (ResultCallback resultCallback in array)
                        {
                            resultCallback(result);
                        }
                    }
                };
                // Begin(zoneId) resets _newestCallers to null, so this launch's list and outcome
                // must be set after it.
                int result2 = Begin(zoneId);
                _newestCallers = callers;
                _newestOutcome = null;
                _pendingAnswer = (answer = callback);
                return result2;
            }

            /// <summary>
            /// Lets a caller ride along with the newest launch: success at once when no launch with
            /// callers exists, the recorded result when it has already answered, otherwise a place
            /// in its caller list.
            /// </summary>
            public void Follow(ResultCallback superseded)
            {
                if (_newestCallers == null)
                {
                    superseded(new Result(Status.Success));
                }
                else if (_newestOutcome != null)
                {
                    superseded(_newestOutcome);
                }
                else
                {
                    _newestCallers.Add(superseded);
                }
            }

            /// <summary>
            /// Closes a launch only if generation is still current; stale completions return false
            /// and change nothing. Success records _bound and clears any owed stop; failure records
            /// _failed.
            /// </summary>
            public bool Complete(int generation, bool succeeded)
            {
                if (generation != _generation)
                {
                    return false;
                }

                PendingZoneId = null;
                _pendingAnswer = null;
                if (succeeded)
                {
                    _bound = generation;
                    _handedOver = 0;
                }
                else
                {
                    _failed = generation;
                }

                return succeeded;
            }

            /// <summary>
            /// Invalidates any in-flight launch by bumping the generation, remembers it as the last
            /// cancel and drops the pending zone and answer; returns the cancel generation.
            /// </summary>
            public int Cancel()
            {
                int lastCancel;
                _generation = (lastCancel = _generation + 1);
                _lastCancel = lastCancel;
                PendingZoneId = null;
                _pendingAnswer = null;
                return _lastCancel;
            }

            /// <summary>
            /// Captures the pending answer first because CancelLaunch clears it, then answers it
            /// with the Canceled result.
            /// </summary>
            public void Withdraw()
            {
                ResultCallback answer = _pendingAnswer;
                CancelLaunch();
                AnswerCancelled(answer);
            }

            /// <summary>
            /// Cancels and, when something is still owed, marks the new cancel as handed over so a
            /// later launch knows a stop is outstanding.
            /// </summary>
            public int CancelLaunch()
            {
                // An answer is owed when a zone is still pending, or when the previous cancel was
                // handed over and its stop has not run yet.
                bool owesAnAnswer = PendingZoneId.HasValue || (_handedOver != 0 && _handedOver == _lastCancel && _cancelStopped != _lastCancel);
                int result = Cancel();
                if (owesAnAnswer)
                {
                    _handedOver = result;
                }

                return result;
            }

            /// <summary>
            /// Like Withdraw but answers the pending caller with the given failure, and does not
            /// touch the hand-over record.
            /// </summary>
            public void Abandon(Result failure)
            {
                ResultCallback answer = _pendingAnswer;
                Cancel();
                if (answer != null)
                {
                    answer(failure);
                }
            }

            private static void AnswerCancelled(ResultCallback answer)
            {
                if (answer != null)
                {
                    answer(CancelledWhileActivating());
                }
            }

            /// <summary>
            /// Cancels and records the cancel as already stopped, so TakeAppStop returns false for
            /// it.
            /// </summary>
            public void Release()
            {
                ResultCallback answer = _pendingAnswer;
                _cancelStopped = Cancel();
                AnswerCancelled(answer);
            }

            /// <summary>
            /// Decides whether a deactivation answer tagged with generation deactivation still
            /// matters: true when it is current, or when it is the last cancel and the launch after
            /// it has failed; otherwise false, and when a launch after that cancel is still open it
            /// records the stop as handed over to that launch.
            /// </summary>
            public bool OnDeactivateAnswered(int deactivation)
            {
                if (deactivation == _generation)
                {
                    return true;
                }

                if (deactivation != _lastCancel)
                {
                    return false;
                }

                // A successful launch after this deactivation has taken over, so the old
                // deactivation must not act.
                if (_bound > deactivation)
                {
                    return false;
                }

                if (_failed == _generation)
                {
                    return true;
                }

                // Example: Cancel gives 4, Begin gives 5 and is still running; the answer for 4
                // records _handedOver = 4, and StopOwedAfterFailure(5) later reports that launch 5
                // owes the stop.
                _handedOver = deactivation;
                return false;
            }

            /// <summary>
            /// True when the current launch inherits an unfinished stop from the last cancel, so a
            /// failure of that launch still has to perform the stop.
            /// </summary>
            public bool StopOwedAfterFailure(int generation)
            {
                return generation == _generation && _handedOver != 0 && _handedOver == _lastCancel;
            }

            public bool WasCancelled(int generation)
            {
                return OnReady(generation) == Ready.Cancelled;
            }

            /// <summary>
            /// Example: Begin gives 1, then Begin gives 2: lastCancel 0 is at most lastBegin 2, so
            /// generation 1 is Superseded. Begin gives 1, then Cancel gives 2: lastCancel 2 exceeds
            /// lastBegin 1, so generation 1 is Cancelled.
            /// </summary>
            public Ready OnReady(int generation)
            {
                if (generation == _generation)
                {
                    return Ready.Proceed;
                }

                if (_lastCancel <= _lastBegin)
                {
                    return Ready.Superseded;
                }

                return Ready.Cancelled;
            }

            /// <summary>
            /// Claims the app stop for the latest cancel; returns true once per cancel and false
            /// after that or after Release.
            /// </summary>
            public bool TakeAppStop()
            {
                if (_cancelStopped == _lastCancel)
                {
                    return false;
                }

                _cancelStopped = _lastCancel;
                return true;
            }
        }

        /// <summary>
        /// Backend display this object mirrors; its UniqueId keys the logger and the saved config.
        /// </summary>
        private readonly IZoneDisplay _backend;

        private readonly ZoneDisplayManager _manager;

        private readonly JDictionary _config;

        /// <summary>
        /// Zones from automatic_zone_ids that the manager can currently find, rebuilt on every
        /// OnThreadExit pass; ids whose zones are missing are left out here but kept in config.
        /// </summary>
        private readonly SharedList<Zalsabex.Broker.Api.Zone, TransportThread> _automatic_zones = new SharedList<Zalsabex.Broker.Api.Zone, TransportThread>();

        private Zalsabex.Broker.Api.Product _product;

        private string _name;

        /// <summary>
        /// Copied from the backend by Update; it can be ahead of _active_zone, which is resolved
        /// later in OnThreadExit.
        /// </summary>
        private Sooid? _active_zone_id;

        /// <summary>
        /// Cached zone object for _active_zone_id, looked up again whenever the id changes.
        /// </summary>
        private Zone _active_zone;

        /// <summary>
        /// Active zone id for which the display-only attachment was already released, so the
        /// release runs once per zone; cleared when no zone is active.
        /// </summary>
        private Sooid? _released_active_zone_id;

        private readonly AssociatedLink<Endpoint> _associated;

        private Endpoint _associated_endpoint
        {
            get
            {
                return _associated.Current;
            }
        }

        /// <summary>
        /// True only when the config holds is_enabled true; a missing key counts as disabled.
        /// </summary>
        private bool _is_enabled;

        private bool _enable_lyrics;

        /// <summary>
        /// Drives auto-heal in OnThreadExit; changed only through NextAutoAttach.
        /// </summary>
        private AutoAttach _auto_attach;

        private Action<IZoneDisplay> _cb_transporterCreated;

        /// <summary>
        /// Callbacks of Activate calls that joined an in-flight activation of the same zone;
        /// answered together by AnswerJoined.
        /// </summary>
        private readonly List<Action<Result>> _joined = new List<Action<Result>>();

        internal IZoneDisplay LinkedServiceDisplay;

        private Logger Log;

        private const string KCastType = "cast";

        private const string KLinkedEndpointsKey = "linked_endpoints";

        private const string KRemovedWithGroupKey = "removed_with_group";

        internal const string UserOffKey = "user_off";

        /// <summary>
        /// Thirty seconds: an activation older than this is treated as lost, so a repeat request is
        /// sent again and waiting joiners are failed.
        /// </summary>
        internal const long KInFlightActivateMaxAgeMs = 30000L;

        /// <summary>
        /// Zone of the activation sent to the backend and not yet answered; null when none is in
        /// flight.
        /// </summary>
        private Sooid? _activating_zone_id;

        private long _activating_since_ms;

        /// <summary>
        /// Increases with each forwarded activation; a backend answer acts on the in-flight state
        /// only if its generation is still the latest.
        /// </summary>
        private int _activate_generation;

        /// <summary>
        /// Builds or loads the config, derives the starting flags from it, subscribes to the
        /// backend and pushes the current settings to it.
        /// </summary>
        internal ZoneDisplay(ZoneDisplayManager manager, IZoneDisplay backend, Action<IZoneDisplay> cb_transporter = null)
        {
            Log = new Logger(null, null, null, new string[2] { "transport/zonedisplay", backend.UniqueId });
            _manager = manager;
            _backend = backend;
            _associated = new AssociatedLink<Endpoint>(delegate(Endpoint ep)
            {
                ep.Changed += ev_endpoint_changed;
            }, delegate(Endpoint ep)
            {
                ep.Changed -= ev_endpoint_changed;
            });
            // A fresh config starts with both the name and the snapshot set to the backend's
            // AutoName, so RefreshDefaultName treats the name as uncustomised.
            if (!_manager.TryLoadConfig(_backend.UniqueId, out _config))
            {
                _config = new JDictionary
                {
                    { "version", 1 },
                    { "automatic_zone_ids", new JList() },
                    { "removed_automatic_zone_ids", new JList() },
                    { "name", _backend.AutoName },
                    { "auto_name_snapshot", _backend.AutoName }
                };
            }
            else if (!_config.ContainsKey("removed_automatic_zone_ids"))
            {
                // Older configs lack the removed list; adding it here lets
                // GetList("removed_automatic_zone_ids") be used without null checks later.
                _config["removed_automatic_zone_ids"] = new JList();
            }

            _name = _config.GetOptString("name");
            // Lyrics default to on when the key is missing.
            _enable_lyrics = _config.GetOptBool("enable_lyrics") ?? true;
            _is_enabled = _config.GetOptBool("is_enabled") == true;
            // Starting disposition comes from the backend's wish and the stored user-off choice,
            // and is pushed straight back to the backend as its user-off flag.
            _auto_attach = InitialAutoAttach(_backend.WantsStartupAttach, UserOffFromConfig(_config));
            _backend.SetUserOff(UserOffValue(_auto_attach));
            _backend.Changed += new Action<IZoneDisplay>(ev_changed);
            _cb_transporterCreated = cb_transporter;
            // Reads the backend's active zone and product once before any backend change events
            // arrive.
            Update();
            _backend.UpdateSettings(SettingsDict, delegate
            {
            });
        }

        /// <summary>
        /// Reconciliation pass: ages out joined activations, auto-enables, resolves the active
        /// zone, releases or deactivates stale attachments, follows the backend's endpoint pairing,
        /// links local zones, rebuilds the automatic list, re-attaches when wanted and refreshes
        /// the default name, in that order.
        /// </summary>
        internal void OnThreadExit()
        {
            // Waiters on an activation older than 30 s are failed so their callers are not left
            // hanging.
            if (_joined.Count > 0 && IsPresumedLost(Monotonic.NowMs - _activating_since_ms))
            {
                AnswerJoined(new Result(Status.NetworkError, "Display did not answer"));
            }

            // Auto-enable happens only while the config has never held is_enabled; the backend is
            // asked only in that case because the lambda is evaluated after the key check.
            if (ShouldAutoEnable(() => _backend.WantsAutoEnable, _config.ContainsKey("is_enabled")))
            {
                WriteBarrier();
                _config["is_enabled"] = _is_enabled = true;
                Log.WriteInfo("auto-enabled on HDMI cable connect");
                SaveConfig();
                OnChanged();
            }

            // Without an active id any cached zone object is stale.
            if (!_active_zone_id.HasValue)
            {
                _active_zone = null;
            }

            // Looks the zone up again when the id changed, e.g. after the backend switched zones.
            if (_active_zone_id.HasValue && (_active_zone == null || _active_zone.ZoneId != _active_zone_id.Value))
            {
                _active_zone = _manager.FindZone(_active_zone_id.Value);
            }

            // The shown zone is gone: the backend is deactivated unless a different zone is being
            // activated, which will replace it anyway.
            if (_active_zone != null && _active_zone.IsDisposed && !AnotherZoneActivating())
            {
                DeactivateBackend(delegate
                {
                });
                _active_zone = null;
                // Lets auto-heal pick another zone later, unless the user had turned the display
                // off.
                _auto_attach = NextAutoAttach(_auto_attach, AutoAttachEvent.TransportDisposed);
            }

            // Cast displays showing a stopped zone that does not contain their paired endpoint
            // give up the receiver, once per active zone id, unless playback is starting or
            // another activation is pending.
            if (_active_zone != null && !_active_zone.IsDisposed && _active_zone_id != _released_active_zone_id && ShouldReleaseDetachedDisplay(_backend.Type, hasActiveZone: true, _active_zone.State, ZoneContainsAssociatedEndpoint(_active_zone.Endpoints.Select((Endpoint ep) => ep.EndpointId), AssociatedEndpointId), _active_zone.IsStartingPlayback, AnotherZoneActivating()))
            {
                Log.WriteInfo("releasing display-only attachment: the zone it was showing has stopped");
                _released_active_zone_id = _active_zone_id;
                DeactivateBackend(delegate
                {
                });
            }

            if (!_active_zone_id.HasValue)
            {
                _released_active_zone_id = null;
            }

            // The backend decides which endpoint this display is paired with; the local link
            // follows its id.
            Sooid? associatedEndpointId = _associated_endpoint?.EndpointId;
            Sooid? associatedEndpointId2 = _backend.AssociatedEndpointId;
            if (associatedEndpointId != associatedEndpointId2)
            {
                // An id the manager cannot resolve becomes null, which leaves the link detached.
                Endpoint endpoint = (associatedEndpointId2.HasValue ? _manager.FindEndpoint(associatedEndpointId2.Value) : null);
                if (_associated.Associate(endpoint))
                {
                    if (_associated_endpoint != null)
                    {
                        WriteBarrier();
                        Log.WriteTrace("auto-associated with endpoint " + _associated_endpoint?.ToString());
                        // The paired endpoint's name replaces the display name in memory only; the
                        // config name is kept for when the pairing ends.
                        _name = _associated_endpoint.Name;
                        // First pairing enables the display only if the user never set is_enabled.
                        if (!_config.ContainsKey("is_enabled"))
                        {
                            _config["is_enabled"] = _is_enabled = true;
                        }

                        SaveConfig();
                        OnChanged();
                    }
                    else
                    {
                        WriteBarrier();
                        Log.WriteTrace("un-associated endpoint");
                        // Unpairing falls back to the display's own saved name.
                        _name = _config.GetOptString("name");
                        OnChanged();
                    }
                }
            }

            Zone associatedZone = _associated_endpoint?.Zone;
            // Once per pairing, the paired endpoint's zone is offered to the automatic list;
            // TryAddAutomaticZoneId refuses it if the user removed it before.
            if (_associated.TakeZoneToAdd(associatedZone != null))
            {
                if (TryAddAutomaticZoneId(_config, associatedZone.ZoneId))
                {
                    Log.WriteTrace("auto-enabled for zone " + associatedZone?.ToString());
                }

                SaveConfig();
                OnChanged();
            }

            // The endpoint lookup is deferred into a delegate so it runs only when LinkLocalZones
            // decides linking applies.
            IReadOnlyList<Sooid> linkedZoneIds = LinkLocalZones(_config, delegate
            {
                IReadOnlyList<Sooid> localEndpointIds2 = _backend.LocalEndpointIds;
                return localEndpointIds2?.Select((Sooid id) => _manager.FindLocalEndpoint(id)).Where((LocalEndpoint? ep) => ep.HasValue).Select((LocalEndpoint? ep) => ep.Value);
            }, out var changed);
            if (changed)
            {
                WriteBarrier();
                // LinkLocalZones may have written is_enabled into config, so the field is re-read
                // from it.
                _is_enabled = _config.GetOptBool("is_enabled") == true;
                foreach (Sooid linkedZoneId in linkedZoneIds)
                {
                    Log.WriteTrace("linked local zone " + linkedZoneId);
                }

                SaveConfig();
                OnChanged();
            }

            // Config ids are encoded strings; they are decoded and resolved to live zones, and
            // unknown ones are dropped from the list.
            _automatic_zones.Replace(_config.GetList("automatic_zone_ids").Select((object x) => _manager.FindZone(Sooid.Decode((string)x))).Where((Zone x) => x != null)
                .ToArray());
            if (_active_zone_id.HasValue)
            {
                // Seeing an active zone completes a pending startup restore; other states are left
                // as they are.
                _auto_attach = NextAutoAttach(_auto_attach, AutoAttachEvent.ObservedAttached);
            }
            else if (WantsAutoAttach(_auto_attach) && (!_backend.SupportsEnableDisable || _is_enabled))
            {
                // Cast displays with a paired endpoint may only heal back to the zone holding that
                // endpoint; others take the first playing, paused or loading-with-content
                // automatic zone.
                Sooid? identifier = SelectAutoHealZoneId(from z in _automatic_zones
                    select new AutoHealCandidate(z.ZoneId, z.State, z.NowPlaying != null), _associated_endpoint?.Zone?.ZoneId, RequiresAssociatedEndpointInZone(_backend.Type), _associated_endpoint != null);
                if (identifier.HasValue)
                {
                    Zalsabex.Broker.Api.Zone zone = _automatic_zones.FirstOrDefault((Zalsabex.Broker.Api.Zone z) => z.ZoneId == identifier.Value);
                    if (zone != null)
                    {
                        Log.WriteInfo((_auto_attach == AutoAttach.WantAttachRestore) ? ("display: restoring automatic zone " + identifier.Value.ToString() + " (no active zone; first attach for this display instance)") : ("display: re-attaching automatic zone " + identifier.Value.ToString() + " (unpaired deactivate or re-enable)"));
                        // Activate sets the disposition to Attached straight away, so the next
                        // pass does not start a second attach while this one runs.
                        Activate(zone, delegate(Result r)
                        {
                            if (r.IsFailure)
                            {
                                Log.WriteWarning("display: failed to attach automatic zone " + identifier.Value.ToString());
                            }
                        });
                    }
                }
            }

            // A paired display takes its name from the endpoint, so the backend auto name is
            // tracked only when unpaired.
            if (_associated_endpoint == null)
            {
                RefreshDefaultName();
            }
        }

        /// <summary>
        /// Follows changes of the backend's AutoName without overwriting a name the user chose,
        /// using auto_name_snapshot as the last auto name seen.
        /// </summary>
        private void RefreshDefaultName()
        {
            string autoName = _backend.AutoName;
            string optString = _config.GetOptString("auto_name_snapshot");
            string optString2 = _config.GetOptString("name");
            // The legacy name is only relevant for configs that predate the snapshot key.
            string legacy = ((optString == null) ? _backend.LegacyAutoName : null);
            RefreshDecision refreshDecision = ComputeRefresh(autoName, legacy, optString, optString2);
            if (refreshDecision.Kind == RefreshKind.Noop)
            {
                return;
            }

            // The snapshot is written for both Adopt and PersistSnapshotOnly, so the same AutoName
            // produces Noop on the next pass.
            _config["auto_name_snapshot"] = refreshDecision.NewSnapshot;
            if (refreshDecision.Kind == RefreshKind.Adopt)
            {
                WriteBarrier();
                _name = refreshDecision.NewName;
                _config["name"] = refreshDecision.NewName;
                SaveConfig();
                Log.WriteInfo($"RefreshDefaultName: adopted backend AutoName '{refreshDecision.NewName}' (snapshot was '{optString ?? "<none>"}', current was '{optString2 ?? "<none>"}')");
                OnChanged();
            }
            else
            {
                // Only the config changes here; _name stays, so no Changed event is raised.
                SaveConfig();
                Log.WriteTrace($"RefreshDefaultName: kept user-customised name '{optString2}' against new backend AutoName '{autoName}' (snapshot bumped from '{optString ?? "<none>"}' to '{refreshDecision.NewSnapshot}')");
            }
        }

        /// <summary>
        /// The lambda goes unevaluated once the key exists, so an explicit user choice, true or
        /// false, is never overridden.
        /// </summary>
        internal static bool ShouldAutoEnable(Func<bool> wantsAutoEnable, bool hasIsEnabledKey)
        {
            return !hasIsEnabledKey && wantsAutoEnable();
        }

        /// <summary>
        /// Picks the zone to re-attach: the preferred zone when it qualifies, else the first
        /// qualifying candidate, unless an associated endpoint is required, in which case only the
        /// preferred zone counts.
        /// </summary>
        internal static Sooid? SelectAutoHealZoneId(IEnumerable<AutoHealCandidate> candidates, Sooid? preferredZoneId, bool requireAssociated, bool hasAssociatedEndpoint)
        {
            // Strict mode applies only when the type requires it and an endpoint is actually
            // paired; then a missing preferred zone means no choice.
            bool flag = requireAssociated && hasAssociatedEndpoint;
            if (flag && !preferredZoneId.HasValue)
            {
                return null;
            }

            Sooid? result = null;
            foreach (AutoHealCandidate candidate in candidates)
            {
                // Qualifying states are Playing, Paused, or Loading with something now playing;
                // Stopped and bare Loading are skipped.
                if (candidate.State != ZoneState.Playing && candidate.State != ZoneState.Paused && (candidate.State != ZoneState.Loading || !candidate.HasNowPlaying))
                {
                    continue;
                }

                if (preferredZoneId.HasValue && candidate.ZoneId == preferredZoneId.Value)
                {
                    return candidate.ZoneId;
                }

                if (!result.HasValue)
                {
                    result = candidate.ZoneId;
                }
            }

            // Example: candidates A Stopped, B Paused, C Playing, preferred null, not strict: A is
            // skipped, B is kept first and returned.
            if (!flag)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Transition table for AutoAttach; any event outside the enum throws rather than leaving
        /// the state unchanged.
        /// </summary>
        internal static AutoAttach NextAutoAttach(AutoAttach cur, AutoAttachEvent ev)
        {
            return ev switch
            {
                AutoAttachEvent.ZoneActivated => AutoAttach.Attached, 
                AutoAttachEvent.ObservedAttached => (cur == AutoAttach.WantAttachRestore) ? AutoAttach.Attached : cur, 
                AutoAttachEvent.UserStopOrDisable => AutoAttach.Off, 
                AutoAttachEvent.ReEnabled => AutoAttach.WantAttach, 
                AutoAttachEvent.TransportDisposed => (cur == AutoAttach.Off) ? AutoAttach.Off : AutoAttach.WantAttach, 
                _ => throw new InvalidOperationException("unhandled AutoAttachEvent " + ev), 
            };
        }

        /// <summary>
        /// True for both Want states; OnThreadExit tries auto-heal only then.
        /// </summary>
        internal static bool WantsAutoAttach(AutoAttach s)
        {
            return s == AutoAttach.WantAttach || s == AutoAttach.WantAttachRestore;
        }

        /// <summary>
        /// User-off is exactly the Off disposition, stored in config and pushed to the backend.
        /// </summary>
        internal static bool UserOffValue(AutoAttach disposition)
        {
            return disposition == AutoAttach.Off;
        }

        /// <summary>
        /// A user-off choice wins; otherwise the backend's startup wish picks WantAttachRestore or
        /// Off.
        /// </summary>
        internal static AutoAttach InitialAutoAttach(bool wantsStartupAttach, bool userOff)
        {
            if (!userOff)
            {
                if (!wantsStartupAttach)
                {
                    return AutoAttach.Off;
                }

                return AutoAttach.WantAttachRestore;
            }

            return AutoAttach.Off;
        }

        /// <summary>
        /// Only the "cast" type ties auto attach to the paired endpoint being in the zone.
        /// </summary>
        internal static bool RequiresAssociatedEndpointInZone(string type)
        {
            return type == "cast";
        }

        /// <summary>
        /// Suspend the paired endpoint's zone when it exists and is a different object from the
        /// zone about to be shown.
        /// </summary>
        internal static bool ShouldSuspendAssociatedZone<TZone>(TZone associatedZone, TZone shownZone) where TZone : class
        {
            return associatedZone != null && associatedZone != shownZone;
        }

        /// <summary>
        /// Linking is allowed only for an untouched config: no automatic or removed zones, not
        /// explicitly disabled, and the name still equal to the auto-name snapshot.
        /// </summary>
        internal static bool ShouldLinkLocalZones(int automaticZones, int removedZones, bool? isEnabled, string name, string autoNameSnapshot)
        {
            if (automaticZones == 0 && removedZones == 0 && isEnabled != false && autoNameSnapshot != null)
            {
                return name == autoNameSnapshot;
            }

            return false;
        }

        /// <summary>
        /// Adds the zone unless it is already listed or was removed before, so automatic additions
        /// never undo a user removal; returns whether it was added.
        /// </summary>
        internal static bool TryAddAutomaticZoneId(JDictionary config, Sooid zoneId)
        {
            string zone_id = Sooid.Encode(zoneId);
            JList list = config.GetList("automatic_zone_ids");
            if (config.GetList("removed_automatic_zone_ids").Any((object x) => (string)x == zone_id) || list.Any((object x) => (string)x == zone_id))
            {
                return false;
            }

            list.Add(zone_id);
            return true;
        }

        /// <summary>
        /// Removes a zone and, if it was automatic, the zones linked to its endpoints too, moving
        /// them all to the removed list and recording the linked ones under the group zone so
        /// AddAutomaticZoneId can restore them together.
        /// </summary>
        internal static void RemoveAutomaticZoneId(JDictionary config, Sooid zoneId, IEnumerable<Sooid> zoneEndpointIds)
        {
            JList automaticIds = config.GetList("automatic_zone_ids");
            JList removedIds = config.GetList("removed_automatic_zone_ids");
            string zone_id = Sooid.Encode(zoneId);
            List<string> idsToRemove;
            // A zone that is not automatic is removed alone, which still records it as removed so
            // later auto additions skip it.
            if (!automaticIds.Any((object x) => (string)x == zone_id))
            {
                idsToRemove = new List<string> { zone_id };
            }
            else
            {
                idsToRemove = WithLinkedOwnZones(config, zoneId, zoneEndpointIds);
            }

            foreach (string id in idsToRemove)
            {
                automaticIds.RemoveAll((object x) => (string)x == id);
                // Already removed: the id is pulled out of any earlier group record and, when it
                // is a linked member, filed under this group instead.
                if (removedIds.Any((object x) => (string)x == id))
                {
                    if (DropFromGroupRecords(config, id) && id != zone_id)
                    {
                        RecordUnderGroup(config, zone_id, id);
                    }
                }
                else
                {
                    // Example: zone Z with endpoints e1, e2 linked to Z1, Z2: removing Z puts Z,
                    // Z1, Z2 in the removed list and sets removed_with_group[Z] = [Z1, Z2].
                    removedIds.Add(id);
                    if (id != zone_id)
                    {
                        RecordUnderGroup(config, zone_id, id);
                    }
                }
            }
        }

        /// <summary>
        /// Removes id from every group list in removed_with_group; returns true if it was found in
        /// at least one.
        /// </summary>
        private static bool DropFromGroupRecords(JDictionary config, string id)
        {
            JDictionary jDictionary = config.GetOptObject("removed_with_group") as JDictionary;
            if (jDictionary == null)
            {
                return false;
            }

            bool result = false;
            foreach (JList item in jDictionary.Values.OfType<JList>())
            {
                result |= item.RemoveAll((object x) => (string)x == id) > 0;
            }

            return result;
        }

        /// <summary>
        /// Appends id to the group's list, creating removed_with_group and the group's list on
        /// first use.
        /// </summary>
        private static void RecordUnderGroup(JDictionary config, string groupZoneId, string id)
        {
            JDictionary jDictionary = config.EnsureJDictionary("removed_with_group");
            JList list = jDictionary.GetOptList(groupZoneId);
            if (list == null)
            {
                jDictionary[groupZoneId] = list = new JList();
            }

            list.Add(id);
        }

        /// <summary>
        /// Restores a zone and every id recorded under it as a group, clearing them from the
        /// removed list and from all group records; unlike TryAddAutomaticZoneId this overrides an
        /// earlier removal.
        /// </summary>
        internal static void AddAutomaticZoneId(JDictionary config, Sooid zoneId)
        {
            JList automaticIds = config.GetList("automatic_zone_ids");
            JList removedIds = config.GetList("removed_automatic_zone_ids");
            string id = Sooid.Encode(zoneId);
            JDictionary removedWithGroup = config.GetOptObject("removed_with_group") as JDictionary;
            List<string> idsToRestore = new List<string> { id };
            // Restoring Z in the earlier example brings back Z1 and Z2 as well.
            JList recordedIds = removedWithGroup?.GetOptObject(id) as JList;
            if (recordedIds != null)
            {
                idsToRestore.AddRange(recordedIds.OfType<string>());
            }

            foreach (string restoreId in idsToRestore)
            {
                // Avoids duplicate entries when an id is already automatic.
                if (!automaticIds.Any((object x) => (string)x == restoreId))
                {
                    automaticIds.Add(restoreId);
                }

                removedIds.RemoveAll((object x) => (string)x == restoreId);
                if (removedWithGroup != null)
                {
                    // Drops the id's own group entry and any membership elsewhere, so later
                    // removals start from a clean record.
                    removedWithGroup.Remove(restoreId);
                    JList[] groupRecords = removedWithGroup.Values.OfType<JList>().ToArray();
                    foreach (JList groupRecord in groupRecords)
                    {
                        groupRecord.RemoveAll((object x) => (string)x == restoreId);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the zone id followed by the zone ids that linked_endpoints maps from the zone's
        /// endpoints, without duplicates; entries whose value is not a string are skipped.
        /// </summary>
        private static List<string> WithLinkedOwnZones(JDictionary config, Sooid zoneId, IEnumerable<Sooid> zoneEndpointIds)
        {
            List<string> list = new List<string> { Sooid.Encode(zoneId) };
            JDictionary jDictionary = config.GetOptObject("linked_endpoints") as JDictionary;
            if (jDictionary != null)
            {
                foreach (Sooid zoneEndpointId in zoneEndpointIds)
                {
                    if (jDictionary.TryGetValue(Sooid.Encode(zoneEndpointId), out var value) && value is string text && !list.Contains(text))
                    {
                        list.Add(text);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Maps each local endpoint that sits alone in a zone to that zone, adds the zone to the
        /// automatic list, and returns only the zone ids newly added; changed reports any new
        /// mapping even when no zone was added.
        /// </summary>
        internal static IReadOnlyList<Sooid> LinkLocalZones(JDictionary config, Func<IEnumerable<LocalEndpoint>> local, out bool changed)
        {
            List<Sooid> list = new List<Sooid>();
            changed = false;
            JDictionary jDictionary = config.GetOptObject("linked_endpoints") as JDictionary;
            // Without an existing link map, linking starts only for an untouched config; once the
            // map exists, new endpoints keep being linked.
            if (jDictionary == null && !ShouldLinkLocalZones(config.GetList("automatic_zone_ids").Count, config.GetList("removed_automatic_zone_ids").Count, config.GetOptBool("is_enabled"), config.GetOptString("name"), config.GetOptString("auto_name_snapshot")))
            {
                return list;
            }

            foreach (LocalEndpoint item in local() ?? Enumerable.Empty<LocalEndpoint>())
            {
                string text = Sooid.Encode(item.EndpointId);
                // Skips endpoints already linked, without a zone, or in a zone of any size other
                // than one endpoint.
                if ((jDictionary != null && jDictionary.ContainsKey(text)) || !item.ZoneId.HasValue || item.ZoneEndpointCount != 1)
                {
                    continue;
                }

                if (jDictionary == null)
                {
                    jDictionary = config.EnsureJDictionary("linked_endpoints");
                }

                jDictionary[text] = Sooid.Encode(item.ZoneId.Value);
                changed = true;
                // A zone the user removed stays removed; the link is still recorded.
                if (TryAddAutomaticZoneId(config, item.ZoneId.Value))
                {
                    list.Add(item.ZoneId.Value);
                }
            }

            // New links enable the display only if is_enabled was never set.
            if (changed && !config.ContainsKey("is_enabled"))
            {
                config["is_enabled"] = true;
            }

            return list;
        }

        /// <summary>
        /// Only "cast" displays hold a receiver app that can be given up.
        /// </summary>
        internal static bool OwnsAReleasableReceiverApp(string type)
        {
            return type == "cast";
        }

        /// <summary>
        /// Release only for a cast display with an active, stopped zone that does not contain its
        /// paired endpoint, is not starting playback, and no other activation is pending.
        /// </summary>
        internal static bool ShouldReleaseDetachedDisplay(string type, bool hasActiveZone, ZoneState activeZoneState, bool zoneHoldsAssociatedEndpoint, bool activeZoneIsStartingPlayback, bool anotherZoneActivating)
        {
            if (!OwnsAReleasableReceiverApp(type))
            {
                return false;
            }

            if (!hasActiveZone)
            {
                return false;
            }

            if (zoneHoldsAssociatedEndpoint)
            {
                return false;
            }

            if (activeZoneIsStartingPlayback)
            {
                return false;
            }

            if (anotherZoneActivating)
            {
                return false;
            }

            return activeZoneState == ZoneState.Stopped;
        }

        /// <summary>
        /// False when no endpoint is paired or no endpoint list is given.
        /// </summary>
        internal static bool ZoneContainsAssociatedEndpoint(IEnumerable<Sooid> zoneEndpointIds, Sooid? associatedEndpointId)
        {
            if (!associatedEndpointId.HasValue || zoneEndpointIds == null)
            {
                return false;
            }

            foreach (Sooid zoneEndpointId in zoneEndpointIds)
            {
                if (zoneEndpointId == associatedEndpointId.Value)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A zone auto-activates only if it is automatic and the display enabled; a cast display
        /// with a paired endpoint also needs that endpoint in the zone.
        /// </summary>
        internal static bool ShouldAutoActivateDisplay(string type, bool isAutomatic, bool isEnabled, bool hasAssociatedEndpoint, bool zoneContainsAssociatedEndpoint)
        {
            if (!isAutomatic || !isEnabled)
            {
                return false;
            }

            if (RequiresAssociatedEndpointInZone(type) && hasAssociatedEndpoint && !zoneContainsAssociatedEndpoint)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cancel only when the zone that stopped, not while playback is starting, is the very zone
        /// being activated; both ids must be known.
        /// </summary>
        internal static bool ShouldCancelDisplayActivation(ZoneState state, Sooid? stoppingZoneId, Sooid? activatingZoneId, bool playbackStarting)
        {
            if (state != ZoneState.Stopped)
            {
                return false;
            }

            if (playbackStarting)
            {
                return false;
            }

            if (activatingZoneId.HasValue && stoppingZoneId.HasValue)
            {
                return activatingZoneId.Value == stoppingZoneId.Value;
            }

            return false;
        }

        /// <summary>
        /// Releases the cast application when a zone stops, unless the display's target zone, the
        /// activating one or else the active one, is a different zone.
        /// </summary>
        internal static bool ShouldReleaseCastApplication(ZoneState state, bool calriRioReady, bool hasDisplay, Sooid? stoppingZoneId, Sooid? displayActiveZoneId, bool playbackStarting, Sooid? activatingZoneId = null)
        {
            if (state != ZoneState.Stopped)
            {
                return false;
            }

            if (!calriRioReady)
            {
                return false;
            }

            if (!hasDisplay)
            {
                return false;
            }

            if (playbackStarting)
            {
                return false;
            }

            // Example: activating null, active Z1, stopping Z2: target Z1 differs from Z2, so no
            // release; with no target at all the release goes ahead.
            if ((activatingZoneId ?? displayActiveZoneId).HasValue && (!stoppingZoneId.HasValue || (activatingZoneId ?? displayActiveZoneId) != stoppingZoneId.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides how a new backend AutoName affects the display name; an empty or null auto name
        /// changes nothing.
        /// </summary>
        internal static RefreshDecision ComputeRefresh(string auto, string legacy, string snapshot, string current)
        {
            if (string.IsNullOrEmpty(auto))
            {
                return new RefreshDecision(RefreshKind.Noop, current, snapshot);
            }

            // No snapshot yet: a name still equal to the legacy auto name counts as uncustomised
            // and is replaced; otherwise only the snapshot is recorded.
            if (snapshot == null)
            {
                if (current == legacy && current != auto)
                {
                    return new RefreshDecision(RefreshKind.Adopt, auto, auto);
                }

                return new RefreshDecision(RefreshKind.PersistSnapshotOnly, current, auto);
            }

            // AutoName unchanged since the last snapshot.
            if (auto == snapshot)
            {
                return new RefreshDecision(RefreshKind.Noop, current, snapshot);
            }

            // Example: snapshot and name "Living Room TV", auto now "Den TV": the name was never
            // customised, so it becomes "Den TV".
            if (current == snapshot)
            {
                return new RefreshDecision(RefreshKind.Adopt, auto, auto);
            }

            // Example: name "Kitchen", snapshot "Living Room TV", auto "Den TV": the name stays
            // and the snapshot becomes "Den TV".
            return new RefreshDecision(RefreshKind.PersistSnapshotOnly, current, auto);
        }

        /// <summary>
        /// Subscribed only on the paired endpoint, so the display name follows it; the config is
        /// not touched.
        /// </summary>
        private void ev_endpoint_changed(Zalsabex.Broker.Api.Endpoint ep)
        {
            WriteBarrier();
            _name = _associated_endpoint.Name;
            OnChanged();
        }

        /// <summary>
        /// Copies the backend's active zone id and product and raises Changed; OnThreadExit
        /// resolves the zone object later.
        /// </summary>
        private void Update()
        {
            WriteBarrier();
            _active_zone_id = _backend.ActiveZoneId;
            _product = _backend.Product;
            OnChanged();
        }

        private void ev_changed(IZoneDisplay backend)
        {
            Update();
        }

        /// <summary>
        /// Cached zone object, which can lag _active_zone_id until the next OnThreadExit pass.
        /// </summary>
        public Zalsabex.Broker.Api.Zone ActiveZone => Read((ZoneDisplay self) => self._active_zone);

        public Zalsabex.Broker.Api.Product Product => Read((ZoneDisplay self) => self._product);

        public string Name => Read((ZoneDisplay self) => self._name);

        internal IZoneDisplay Backend => _backend;

        internal Action<IZoneDisplay> TransporterChanged => Read((ZoneDisplay self) => self._cb_transporterCreated);

        public string Type => _backend.Type;

        internal Sooid? AssociatedEndpointId => _associated_endpoint?.EndpointId;

        /// <summary>
        /// Built fresh on each use, so Activate and UpdateSettings get the current lyrics flag.
        /// </summary>
        private JDictionary SettingsDict => new JDictionary
        {
            { "enable_lyrics", _enable_lyrics }
        };

        /// <summary>
        /// A paired display renames the endpoint itself; otherwise the name is stored locally,
        /// trimmed, and a blank name resets to the backend's AutoName.
        /// </summary>
        public void SetName(string name, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_associated_endpoint != null)
                {
                    _associated_endpoint.SetName(name);
                    clientcx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
                else
                {
                    WriteBarrier();
                    // A reset name equals the snapshot when the snapshot matches the current
                    // AutoName, so later auto renames are adopted again.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        _config["name"] = _name = _backend.AutoName;
                    }
                    else
                    {
                        _config["name"] = _name = name.Trim();
                    }

                    SaveConfig();
                    OnChanged();
                    clientcx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
            });
        }

        public bool SupportsIsEnabled => _backend.SupportsEnableDisable;

        /// <summary>
        /// Displays without enable/disable support always report enabled.
        /// </summary>
        public bool IsEnabled => !_backend.SupportsEnableDisable || Read((ZoneDisplay self) => self._is_enabled);

        public void SetIsEnabled(bool val, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                // Returns NotSupported rather than storing a flag the backend cannot use.
                if (!_backend.SupportsEnableDisable)
                {
                    clientcx.Post(delegate
                    {
                        cb_result(Status.NotSupported);
                    });
                }
                else
                {
                    // Only a real change moves the attach state: enabling re-arms auto-heal,
                    // disabling turns it off and records user-off.
                    if (_is_enabled != val)
                    {
                        WriteBarrier();
                        _is_enabled = val;
                        _config["is_enabled"] = val;
                        _auto_attach = NextAutoAttach(_auto_attach, val ? AutoAttachEvent.ReEnabled : AutoAttachEvent.UserStopOrDisable);
                        RecordUserOff();
                        SaveConfig();
                        OnChanged();
                    }

                    // Runs even when the flag did not change, so disabling an already disabled
                    // display still detaches it.
                    if (!_is_enabled)
                    {
                        DeactivateBackend(delegate
                        {
                        });
                    }

                    clientcx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
            });
        }

        public bool SupportsEnableLyrics => true;

        public bool EnableLyrics => Read((ZoneDisplay self) => self._enable_lyrics);

        /// <summary>
        /// The new lyrics flag is saved and sent to the backend; in that case the caller's answer
        /// comes from the backend's UpdateSettings.
        /// </summary>
        public void SetEnableLyrics(bool val, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (_enable_lyrics != val)
                {
                    WriteBarrier();
                    _enable_lyrics = val;
                    _config["enable_lyrics"] = val;
                    SaveConfig();
                    OnChanged();
                    _backend.UpdateSettings(SettingsDict, cb_result);
                }
                else
                {
                    clientcx.Post(delegate
                    {
                        cb_result(Status.Success);
                    });
                }
            });
        }

        /// <summary>
        /// An explicit user_off wins; configs without it count as off only when is_enabled is
        /// explicitly false.
        /// </summary>
        internal static bool UserOffFromConfig(JDictionary config)
        {
            if (config.GetOptBool("user_off") is bool value)
            {
                return value;
            }

            return config.GetOptBool("is_enabled") == false;
        }

        /// <summary>
        /// Pushes the current user-off flag to the backend every time, but writes config only when
        /// the stored value differs; returns true when the caller must save.
        /// </summary>
        private bool RecordUserOff()
        {
            bool flag = UserOffValue(_auto_attach);
            _backend.SetUserOff(flag);
            if (UserOffFromConfig(_config) == flag)
            {
                return false;
            }

            WriteBarrier();
            _config["user_off"] = flag;
            return true;
        }

        private void SaveConfig()
        {
            _manager.SaveConfig(_backend.UniqueId, _config);
        }

        /// <summary>
        /// Zones as resolved on the last OnThreadExit pass; additions and removals appear after the
        /// next pass.
        /// </summary>
        public DataList<Zalsabex.Broker.Api.Zone> AutomaticZones => _automatic_zones;

        /// <summary>
        /// Restores the zone and any group members removed with it, even if the user removed them
        /// before.
        /// </summary>
        public void AddAutomaticZone(Zalsabex.Broker.Api.Zone zone, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                WriteBarrier();
                AddAutomaticZoneId(_config, zone.ZoneId);
                Log.WriteTrace("Adding automatic zone: " + zone.ZoneId);
                SaveConfig();
                OnChanged();
                clientcx.Post(delegate
                {
                    cb_result(Status.Success);
                });
            });
        }

        /// <summary>
        /// Passes the zone's endpoints so zones linked to them are removed and recorded with it.
        /// </summary>
        public void RemoveAutomaticZone(Zalsabex.Broker.Api.Zone zone, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                WriteBarrier();
                RemoveAutomaticZoneId(_config, zone.ZoneId, zone.Endpoints.Select((Zalsabex.Broker.Api.Endpoint ep) => ep.EndpointId));
                SaveConfig();
                Log.WriteTrace("Removing automatic zone: " + zone.ZoneId);
                OnChanged();
                clientcx.Post(delegate
                {
                    cb_result(Status.Success);
                });
            });
        }

        /// <summary>
        /// Checks the config list, so a listed zone counts even when it is missing from
        /// AutomaticZones.
        /// </summary>
        internal bool IsAutomaticZone(Zalsabex.Broker.Api.Zone zone)
        {
            string id = Sooid.Encode(zone.ZoneId);
            return _config.GetList("automatic_zone_ids").Any((object x) => (string)x == id);
        }

        /// <summary>
        /// Skip when the zone is already active; send when nothing or another zone is in flight;
        /// for the same zone in flight, send again only once it is presumed lost.
        /// </summary>
        internal static bool ShouldForwardActivate(Sooid? activeZoneId, Sooid? inFlightZoneId, long inFlightAgeMs, long inFlightMaxAgeMs, Sooid requestedZoneId)
        {
            if (activeZoneId == requestedZoneId)
            {
                return false;
            }

            if (inFlightZoneId != requestedZoneId)
            {
                return true;
            }

            return IsPresumedLost(inFlightAgeMs, inFlightMaxAgeMs);
        }

        /// <summary>
        /// Example: started at 10,000 ms, now 40,000 ms: age 30,000 reaches the default limit, so
        /// the activation is presumed lost.
        /// </summary>
        internal static bool IsPresumedLost(long inFlightAgeMs, long inFlightMaxAgeMs = KInFlightActivateMaxAgeMs)
        {
            return inFlightAgeMs >= inFlightMaxAgeMs;
        }

        internal static Result CancelledWhileActivating()
        {
            return new Result(Status.Canceled, "Cancelled while activating");
        }

        /// <summary>
        /// True only while a fresh activation for a zone other than the active one is in flight; a
        /// lost activation does not count.
        /// </summary>
        private bool AnotherZoneActivating()
        {
            if (_activating_zone_id.HasValue && _activating_zone_id != _active_zone_id)
            {
                return !IsPresumedLost(Monotonic.NowMs - _activating_since_ms);
            }

            return false;
        }

        /// <summary>
        /// Marks the display as attached, suspends the paired endpoint's zone if a different zone
        /// is requested, then either answers at once, joins the in-flight request, or forwards a
        /// new activation to the backend.
        /// </summary>
        public void Activate(Zalsabex.Broker.Api.Zone zone, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                _auto_attach = NextAutoAttach(_auto_attach, AutoAttachEvent.ZoneActivated);
                if (RecordUserOff())
                {
                    SaveConfig();
                }

                // Runs before the forward check, so the paired endpoint's zone is suspended even
                // when the request only joins or is already satisfied.
                if (ShouldSuspendAssociatedZone<Zalsabex.Broker.Api.Zone>(_associated_endpoint?.Zone, zone))
                {
                    _associated_endpoint.Zone._Suspend();
                }

                if (!ShouldForwardActivate(_backend.ActiveZoneId, _activating_zone_id, Monotonic.NowMs - _activating_since_ms, KInFlightActivateMaxAgeMs, zone.ZoneId))
                {
                    // Checks the backend's own active zone, not the cached one, so success is
                    // reported only when the backend already shows this zone.
                    if (_backend.ActiveZoneId == zone.ZoneId)
                    {
                        clientcx.Post(delegate
                        {
                            cb_result(new Result(Status.Success));
                        });
                    }
                    else
                    {
                        // Same zone already in flight and not yet lost: this caller waits for that
                        // request's answer.
                        _joined.Add(delegate(Result r)
                        {
                            clientcx.Post(delegate
                            {
                                cb_result(r);
                            });
                        });
                    }
                }
                else
                {
                    // The captured generation tells this request's answer apart from answers of
                    // older, lost requests.
                    int generation;
                    _activate_generation = (generation = _activate_generation + 1);
                    _activating_zone_id = zone.ZoneId;
                    _activating_since_ms = Monotonic.NowMs;
                    try
                    {
                        _backend.Activate(zone.ZoneId, SettingsDict, delegate(Result result)
                        {
                            // Only the latest request clears the in-flight state and answers
                            // joiners; an older answer still reaches its own caller.
                            bool flag = generation == _activate_generation;
                            if (flag)
                            {
                                _activating_zone_id = null;
                            }

                            clientcx.Post(delegate
                            {
                                cb_result(result);
                            });
                            if (flag)
                            {
                                AnswerJoined(result);
                            }
                        });
                    }
                    catch
                    {
                        // A throw from the backend call fails the joiners and clears the in-flight
                        // state before being rethrown to Post.
                        if (generation == _activate_generation)
                        {
                            _activating_zone_id = null;
                            AnswerJoined(new Result(Status.NetworkError, "Display unreachable"));
                        }

                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Copies and clears the list before calling out, so a callback that adds a new joiner is
        /// not answered with this result.
        /// </summary>
        private void AnswerJoined(Result result)
        {
            List<Action<Result>> list = _joined.ToList();
            _joined.Clear();
            foreach (Action<Result> item in list)
            {
                item(result);
            }
        }

        /// <summary>
        /// An explicit deactivate counts as a user stop: auto-heal turns off and user-off is saved
        /// before the backend is told.
        /// </summary>
        public void Deactivate(ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                _auto_attach = NextAutoAttach(_auto_attach, AutoAttachEvent.UserStopOrDisable);
                if (RecordUserOff())
                {
                    SaveConfig();
                }

                DeactivateBackend(delegate(Result result)
                {
                    clientcx.Post(delegate
                    {
                        cb_result(result);
                    });
                });
            });
        }

        /// <summary>
        /// Drops the in-flight marker and fails joiners with Canceled before deactivating; a late
        /// answer of the dropped activation then finds no joiners left.
        /// </summary>
        private void DeactivateBackend(ResultCallback cb_result)
        {
            _activating_zone_id = null;
            AnswerJoined(CancelledWhileActivating());
            _backend.Deactivate(cb_result);
        }

        /// <summary>
        /// Raised after every state change above so API listeners can re-read the display.
        /// </summary>
        internal void OnChanged()
        {
            FireEvent(ChangedEvent, delegate(Action<Zalsabex.Broker.Api.ZoneDisplay> h)
            {
                h(this);
            });
        }

        public event Action<Zalsabex.Broker.Api.ZoneDisplay> Changed
        {
            add
            {
                AddHandler(ChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ChangedEvent, value);
            }
        }

        /// <summary>
        /// Stops following backend and endpoint changes; detaching through Associate(null) removes
        /// the endpoint subscription.
        /// </summary>
        public void Dispose()
        {
            _backend.Changed -= new Action<IZoneDisplay>(ev_changed);
            _associated.Associate(null);
        }
    }
}
