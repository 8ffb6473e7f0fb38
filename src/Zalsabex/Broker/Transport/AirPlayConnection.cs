using System;
using System.Collections.Generic;
using System.Threading;
using Base;
using Zalsabex.Audio.AirPlay;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    // AirPlay can host many consumers within one bridge. Sessions are independent
    // on the broker side, but the client belongs to the bridge, so opening or
    // tearing one down has to respect the others. The device only ever sees one
    // client.
    //
    //   - Two sessions may ask for a device at once, and one may still be opening
    //     while another asks for it. Joining the opening client is the common case,
    //     not an error.
    internal sealed class AirPlayConnection : IDisposable
    {
        public event Action Connected;
        public event Action<AirPlayDisconnect> Disconnected;
        public event Action<bool> Refused;
        public event Action<IAirPlayClient, string> Paired;
        public event Action<string> RemoteControl;

        private readonly Lock _lock = new Lock();
        private readonly object _receiver;
        private readonly Func<bool> _wantsCompatibilityClient;
        private readonly Func<bool, bool, IAirPlayClient> _newClient;
        private readonly Action<Action> _post;

        // Volatile: these are also read outside the lock.
        private volatile IAirPlayClient _client;
        private bool _clientIsCompatibility;
        private volatile bool _isconnected;

        // Sessions waiting on the client that is still opening. Swapping this list
        // out answers exactly those callbacks and no others, so a callback can never
        // end up waiting on a client that has already gone.
        private List<ResultCallback> _joined;

        // The client being torn down by the session that ended. It still answers to
        // the server until then, but once it reports back it has to read as gone.
        private IAirPlayClient _ended;

        // Remembered for the run so the receiver is not offered as AirPlay 1 again
        // after it has turned it away once.
        private volatile bool _refusesAirPlay1;

        public AirPlayConnection(
            object receiver,
            Func<bool> wantsCompatibilityClient,
            Func<bool, bool, IAirPlayClient> newClient,
            Action<Action> post)
        {
            _receiver = receiver;
            _wantsCompatibilityClient = wantsCompatibilityClient;
            _newClient = newClient;
            _post = post;
        }

        // The live client, treating one that has been ended but not yet unwired as
        // absent.
        public IAirPlayClient Client
        {
            get
            {
                lock (_lock)
                {
                    return ReferenceEquals(_client, _ended) ? null : _client;
                }
            }
        }

        public bool IsConnected => _isconnected;

        // True once this receiver has turned away the AirPlay 1 client.
        public bool RefusesAirPlay1 => _refusesAirPlay1;

        public void Connect(ResultCallback cb_result, bool codeJustEntered = false)
        {
            Connect(cb_result, codeJustEntered, new List<ResultCallback>());
        }

        private void Connect(ResultCallback cb_result, bool codeJustEntered, List<ResultCallback> joined)
        {
            bool compatibility = _wantsCompatibilityClient() && !_refusesAirPlay1;
            var client = _newClient(compatibility, codeJustEntered);

            // Every session waiting on the old attempt is answered as canceled: the
            // attempt stops reporting back once it is replaced, so leaving them
            // parked would leave the session lost for good.
            IAirPlayClient previous;
            ResultCallback[] stranded;
            lock (_lock)
            {
                previous = _client;
                // Passing the same list back in is the AirPlay 1 retry, whose waiters carry over
                // to the new attempt; only a list from another attempt is stranded. On the first
                // call from JoinConnect the fresh list never matches, so whatever was parked on
                // the old attempt is lifted off.
                stranded = ReferenceEquals(_joined, joined)
                    ? Array.Empty<ResultCallback>()
                    : TakeJoined(_joined);
                _client = client;
                _clientIsCompatibility = compatibility;
                _isconnected = false;
                _joined = joined;
            }
            // Callbacks and Close run after the lock is released so that a callback which reenters
            // JoinConnect or Connect cannot run while the lock is held.
            foreach (var one in stranded) one(Status.Canceled);
            Close(previous);

            client.Disconnected += ev_disconnected;
            client.Paired += type => _post(() => Paired?.Invoke(client, type));
            client.RemoteControl += control => _post(() =>
            {
                // Checked when the posted action runs, not when the event fires, so commands from
                // a client that was replaced in the meantime are dropped.
                if (ReferenceEquals(_client, client)) RemoteControl?.Invoke(control);
            });

            client.Connect(result =>
            {
                // An AirPlay 1 client turned away by the receiver is retried as
                // AirPlay 2, and never offered again.
                if (compatibility
                    && result.Status == AirPlayStatus.RefusesAirPlay1
                    && ReferenceEquals(_client, client))
                {
                    Debug.WriteInfo(
                        "[airplay] {0} refused the AirPlay 1 client, so it is reached with the AirPlay 2 client",
                        _receiver);
                    _refusesAirPlay1 = true;
                    // The retry reuses the same joined list and the same cb_result, so sessions
                    // that joined the AirPlay 1 attempt are answered by the AirPlay 2 attempt
                    // instead. With _refusesAirPlay1 now set, the retry always builds a
                    // non-compatibility client, so this branch cannot repeat.
                    Connect(cb_result, codeJustEntered, joined);
                    return;
                }

                Answer(client, result, answered =>
                {
                    ResultCallback[] waiting;
                    lock (_lock)
                    {
                        // The shared list is cleared only while it still belongs to this attempt;
                        // if a newer attempt has installed its own list, that one is left alone.
                        if (ReferenceEquals(_joined, joined)) _joined = null;
                        waiting = TakeJoined(joined);
                    }

                    // The caller that opened the attempt is answered first, then each joiner gets
                    // the same status, each exactly once because TakeJoined empties the list.
                    cb_result(answered);
                    foreach (var one in waiting) one(answered.Status);
                });
            });
        }

        // Joins a connection that is being opened right now, answers at once when the
        // receiver is already connected, and otherwise opens a new one. Sessions
        // sharing a client share its device, volume and state.
        public void JoinConnect(ResultCallback cb_result)
        {
            lock (_lock)
            {
                // Joining requires an attempt in flight: not yet connected, a list to wait on, and
                // a client that EndSession has not marked as ending. Without the _ended check a
                // session could wait on a client that is about to report itself gone.
                if (!_isconnected && _joined != null && _client != null && !ReferenceEquals(_client, _ended))
                {
                    _joined.Add(cb_result);
                    return;
                }
            }

            // Read again under the lock, so a connect that finishes in between is taken as success and
            // a disconnect in between opens a new client; both outcomes are valid. A client that
            // EndSession has marked does not count as connected.
            bool connected;
            lock (_lock) connected = _isconnected && !ReferenceEquals(_client, _ended);
            if (connected)
            {
                cb_result(Status.Success);
                return;
            }

            Connect(cb_result);
        }

        // Lifts the waiters off the list so each of them is answered only once.
        private static ResultCallback[] TakeJoined(List<ResultCallback> joined)
        {
            if (joined == null) return Array.Empty<ResultCallback>();
            var waiting = joined.ToArray();
            joined.Clear();
            return waiting;
        }

        public void RefusedAirPlay1(IAirPlayClient client)
        {
            _post(() =>
            {
                if (!ReferenceEquals(_client, client)) return;
                _refusesAirPlay1 = true;
                Drop(client);
            });
        }

        private void Answer(IAirPlayClient client, Result result, ResultCallback cb_result)
        {
            switch (Record(client, result))
            {
                case Outcome.Canceled:
                    cb_result(Status.Canceled);
                    break;

                case Outcome.AlreadyConnected:
                    cb_result(Status.Success);
                    break;

                case Outcome.Connected:
                    _post(() => Connected?.Invoke());
                    Debug.WriteInfo("[airplay] AirPlay device connected: {0}", _receiver);
                    cb_result(Status.Success);
                    break;

                case Outcome.Refused:
                    cb_result(Status.Unauthorized);
                    _post(() => ReportRefused(client, result.Status == AirPlayStatus.AccessDenied));
                    break;

                default:
                    Debug.WriteInfo("[airplay] AirPlay device connection failed to: {0}", _receiver);
                    Close(client);
                    _post(() => Disconnected?.Invoke(AirPlayDisconnect.Lost));
                    cb_result(Status.NetworkError);
                    break;
            }
        }

        private Outcome Record(IAirPlayClient client, Result result)
        {
            lock (_lock)
            {
                // An attempt that is no longer the current client is reported as canceled,
                // whatever the device answered, so a stale success never marks the connection as
                // up.
                if (!ReferenceEquals(_client, client)) return Outcome.Canceled;

                if (result.IsSuccess)
                {
                    // A later session asking for a device that is already up is the
                    // common case, so it gets a status of its own.
                    if (_isconnected) return Outcome.AlreadyConnected;
                    _isconnected = true;
                    return Outcome.Connected;
                }

                // A refusal is the receiver deciding not to run it, rather than a
                // connection that failed. A PIN that was never entered is a refusal
                // of the same kind.
                if (result.Status == Status.Unauthorized
                    || result.Status == AirPlayStatus.AccessDenied)
                {
                    return Outcome.Refused;
                }

                // On failure the client is forgotten here, inside the lock, and Answer then closes
                // it, so no later JoinConnect can join a dead attempt.
                _client = null;
                _isconnected = false;
                return Outcome.Failed;
            }
        }

        private void ev_disconnected(IAirPlayClient client)
        {
            _post(() =>
            {
                AirPlayDisconnect reason;
                lock (_lock)
                {
                    // Notices from a replaced client, or from one that never finished connecting,
                    // are ignored; the connect path reports those outcomes.
                    if (!ReferenceEquals(_client, client) || !_isconnected) return;
                    _client = null;
                    _isconnected = false;
                    // The reason is decided under the lock together with clearing _ended, so a
                    // client that EndSession marked always reads as Ended, even if the
                    // receiver closed it too.
                    reason = ReferenceEquals(_ended, client)
                        ? AirPlayDisconnect.Ended
                        : client.ClosedByReceiver
                            ? AirPlayDisconnect.Closed
                            : AirPlayDisconnect.Lost;
                    _ended = null;
                }
                Debug.WriteInfo("[airplay] AirPlay device disconnected ({0}): {1}", reason, _receiver);

                Close(client);
                Disconnected?.Invoke(reason);
            });
        }

        public void UnlessReplaced(IAirPlayClient client, Action report)
        {
            _post(() =>
            {
                lock (_lock)
                {
                    // The report is suppressed only when a different client has taken over; with
                    // no client at all it still runs.
                    if (_client != null && !ReferenceEquals(_client, client)) return;
                }
                report();
            });
        }

        public void Refuse(IAirPlayClient client, bool deniedAccess = false)
        {
            _post(() =>
            {
                if (ReferenceEquals(_client, client)) ReportRefused(client, deniedAccess);
            });
        }

        private void ReportRefused(IAirPlayClient client, bool deniedAccess)
        {
            // Checked again under the lock because the client may have been replaced between
            // posting and running.
            lock (_lock) if (!ReferenceEquals(_client, client)) return;

            // Refused is raised before Drop so that listeners see the refusal ahead of the Lost
            // disconnect that Drop reports.
            Refused?.Invoke(deniedAccess);
            Drop(client);
        }

        // Marked before anything reports, not after, because the client this is about
        // to end still answers to the server and its own notice has to be recognised.
        public void EndSession()
        {
            IAirPlayClient client;
            lock (_lock)
            {
                client = _client;
                _ended = client;
            }

            // _ended is set before Teardown starts, so the disconnect it triggers reaches
            // ev_disconnected already marked as requested. The client stays in _client until then,
            // but Client already treats it as absent.
            client?.Teardown(_ => client.Disconnect());
        }

        public void LeaveSession()
        {
            // Unlike Drop, this closes without Disconnect and raises no event: the session walks
            // away from the client and leaves the device to the others.
            Close(Take(null));
        }

        public void Drop()
        {
            Drop(null);
        }

        private void Drop(IAirPlayClient only)
        {
            var client = Take(only);
            if (client == null) return;

            // Take has already cleared _client, so when Disconnect fires ev_disconnected it finds
            // no match and Disconnected is raised once, here.
            Close(client, disconnect: true);
            Disconnected?.Invoke(AirPlayDisconnect.Lost);
        }

        // When the wanted kind of client no longer matches the live one, disconnect it
        // so that the next connection uses the right client.
        public void ApplyClientKind()
        {
            IAirPlayClient client;
            bool compatibility = _wantsCompatibilityClient() && !_refusesAirPlay1;
            lock (_lock)
            {
                if (_client == null || _clientIsCompatibility == compatibility) return;
                client = _client;
            }
            // Only a disconnect is requested; the client stays current until its own notice
            // arrives, and the next Connect then builds the wanted kind.
            client.Disconnect();
        }

        public void Dispose()
        {
            Close(Take(null), disconnect: true);
        }

        private IAirPlayClient Take(IAirPlayClient only)
        {
            lock (_lock)
            {
                var client = _client;
                // With only set, the current client is taken only if it is that one, so a late
                // call about a replaced client leaves the live one untouched.
                if (client == null || (only != null && !ReferenceEquals(client, only))) return null;

                _client = null;
                _isconnected = false;
                return client;
            }
        }

        private static void Close(IAirPlayClient client, bool disconnect = false)
        {
            if (client == null) return;
            try
            {
                // Disposal follows disconnect even if Disconnect throws; the catch swallows
                // failures from both.
                if (disconnect)
                {
                    try { client.Disconnect(); }
                    catch { }
                }
                client.Dispose();
            }
            catch
            {
                // Best effort: the device may already be gone.
            }
        }

        private enum Outcome
        {
            Canceled,
            Connected,
            AlreadyConnected,
            Refused,
            Failed,
        }
    }
}
