/*
 * Keeps a cast display device's shown zone consistent with one shared activation tracker that
 * orders overlapping activate, deactivate, zone-stop and disconnect requests. Activate stamps its
 * start time, readies the app on the device, and then asks the tracker whether the zone should
 * still be sent. Only after the device answers does it set ActiveZoneId and reply through the
 * answer callback that the tracker issued. Deactivate, ZoneStopped and Disconnected cancel,
 * withdraw, release or abandon the tracked activation, and app stops inside callbacks are gated by
 * the tracker's TakeAppStop.
 */
using Zalsabex.Audio.Cast;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Drives which zone a cast display device renders: launches the Cast application on it and
    /// tells it which zone to show, and lets the application go again when that zone stops.
    /// </summary>
    internal sealed class CastDisplay
    {
        ICastDisplayDevice _device;
        /// <summary>
        /// Shared by every callback; each Activate gets a token from Begin, and later checks pass
        /// that token back so a stale device answer can be told apart from the current request.
        /// </summary>
        ZoneDisplay.DisplayActivation _activation = new ZoneDisplay.DisplayActivation();
        Logger _log;
        /// <summary>
        /// Defaults to Monotonic.NowMs when no clock is given; it is read only to stamp and age
        /// activations.
        /// </summary>
        System.Func<long> _nowMs;
        /// <summary>
        /// Reset at the start of each Activate; ZoneStopped subtracts it from the current time to
        /// decide whether a pending activation is still trusted.
        /// </summary>
        long _activationSinceMs;
        public System.Sooid? ActiveZoneId { get; private set; }

        public CastDisplay(ICastDisplayDevice device, Logger log, System.Func<long> nowMs = null)
        {
            _device = device;
            _log = log;
            _nowMs = nowMs ?? (() => Monotonic.NowMs);
        }

        /// <summary>
        /// A zone needs the Cast app when it starts playback or is not stopped.
        /// </summary>
        static internal bool ZoneNeedsApp(ZoneState state, bool startingPlayback)
        {
            // For example, a Stopped zone that is not starting gives false, while Playing, or
            // Stopped with startingPlayback set, gives true.
            return startingPlayback || state != ZoneState.Stopped;
        }

        /// <summary>
        /// Make the device display this zone: ready the Cast application, then ask it to
        /// show the zone.
        /// </summary>
        public void Activate(System.Sooid zone_id, Base.JDictionary settings, Base.ResultCallback cb_result)
        {
            _log.WriteInfo("[cast/display] [" + _device.Name + "] Activating display zone: " + zone_id);
            Base.ResultCallback answer;
            // Replies go through the returned answer rather than cb_result, so the tracker
            // controls whether and how this caller is answered.
            var activation = _activation.Begin(zone_id, cb_result, out answer);
            _activationSinceMs = _nowMs();
            _device.ReadyApplication(new Base.ResultCallback(result =>
            {
                if (result.IsSuccess)
                {
                    // Readiness is checked after the launch because a Deactivate, a zone stop or a
                    // newer Activate may have arrived while the app was starting.
                    var readiness = _activation.OnReady(activation);
                    if (readiness == ZoneDisplay.DisplayActivation.Ready.Proceed)
                    {
                        _device.SetActiveDisplayZone(zone_id, settings, new Base.ResultCallback(clientResult =>
                        {
                            // On failure, the app is stopped only when the tracker says a stop is
                            // owed and hands it out, so competing paths do not both stop it.
                            if (_activation.Complete(activation, clientResult.IsSuccess))
                                ActiveZoneId = zone_id;
                            else if (_activation.StopOwedAfterFailure(activation) && _activation.TakeAppStop())
                            {
                                StopApplicationUnlessZoneNeedsIt();
                            }
                            _log.WriteInfo("[cast/display] [" + _device.Name + "] Activate display zone result: " + clientResult.Status + ", ActiveZoneId=" + ActiveZoneId);
                            _device.DisplayChanged();
                            // Readiness is queried again because requests can change during the
                            // device round trip; a success that is now Cancelled is reported as
                            // CancelledWhileActivating.
                            var current = _activation.OnReady(activation);
                            if (current == ZoneDisplay.DisplayActivation.Ready.Superseded)
                            {
                                _activation.Follow(answer);
                            }
                            else
                                answer(clientResult.IsSuccess && current == ZoneDisplay.DisplayActivation.Ready.Cancelled ? ZoneDisplay.CancelledWhileActivating() : clientResult);
                        }));
                    }
                    else if (readiness == ZoneDisplay.DisplayActivation.Ready.Cancelled)
                    {
                        _log.WriteInfo("[cast/display] [" + _device.Name + "] Activate " + zone_id + " cancelled during the launch");
                        if (_activation.TakeAppStop()) StopApplicationUnlessZoneNeedsIt();
                        answer(ZoneDisplay.CancelledWhileActivating());
                    }
                    else
                    {
                        _log.WriteInfo("[cast/display] [" + _device.Name + "] Activate " + zone_id + " superseded; not sent");
                        // A superseded request is not sent to the device; its answer is handed to
                        // the tracker instead of being called here.
                        _activation.Follow(answer);
                    }
                    return;
                }
                _log.WriteWarning("[cast/display] [" + _device.Name + "] ReadyApplication failed: " + result.Status);
                // If the launch fails, StopApplication is called directly, without the
                // ZoneNeedsApp check, when a stop is owed or the activation was cancelled.
                _activation.Complete(activation, false);
                if (_activation.StopOwedAfterFailure(activation) || _activation.WasCancelled(activation))
                {
                    if (_activation.TakeAppStop())
                        _device.StopApplication();
                }
                answer(result);
            }));
        }

        /// <summary>
        /// Stop rendering the displayed zone.
        /// </summary>
        public void Deactivate(Base.ResultCallback cb_result)
        {
            _log.WriteInfo("[cast/display] [" + _device.Name + "] Deactivating display zone");
            // The device is asked to clear its zone only when the app is ready; otherwise the
            // state is cleared locally and success is returned at once.
            if (_device.AppReady)
            {
                var deactivation = _activation.Cancel();
                // ActiveZoneId is cleared before the device answers, so readers see no zone while
                // the clear is in flight.
                ActiveZoneId = null;
                _device.SetActiveDisplayZone(null, null, new Base.ResultCallback(clientResult =>
                {
                    _log.WriteInfo("[cast/display] [" + _device.Name + "] Deactivate result: " + clientResult.Status);
                    _device.DisplayChanged();
                    if (_activation.OnDeactivateAnswered(deactivation) && _activation.TakeAppStop())
                    {
                        StopApplicationUnlessZoneNeedsIt();
                    }
                    cb_result(clientResult);
                }));
            }
            else
            {
                _log.WriteDebug("[cast/display] [" + _device.Name + "] Deactivate: Zalsabex app not ready, clearing anyway");
                _activation.CancelLaunch();
                ActiveZoneId = null;
                cb_result(new Base.Result(Base.Status.Success));
                _device.DisplayChanged();
            }
        }

        /// <summary>
        /// A zone stopped: if this device shows it, release the Cast application; if its display
        /// was still activating, cancel that activation.
        /// </summary>
        public void ZoneStopped(System.Sooid? zone_id)
        {
            var startingPlayback = _device.PlaybackStarting;
            // With Activate at 10000 ms and the time now 50000 ms, an elapsed 40000 is checked
            // against 30000; if it is judged lost, the pending zone is ignored when deciding on a
            // release.
            var pending = ZoneDisplay.IsPresumedLost(_nowMs() - _activationSinceMs, 30000L) ? null : _activation.PendingZoneId;
            if (ZoneDisplay.ShouldReleaseCastApplication(
                ZoneState.Stopped, _device.AppReady, _device.HasDisplay,
                zone_id, ActiveZoneId, startingPlayback, pending))
            {
                _log.WriteInfo("[cast/display] [" + _device.Name + "] zone stopped; releasing Cast application");
                _activation.Release();
                ActiveZoneId = null;
                _device.DisplayChanged();
                _device.StopApplication();
                return;
            }
            // This check uses the unaged PendingZoneId, so a long-pending activation of the
            // stopped zone can still be withdrawn.
            if (ZoneDisplay.ShouldCancelDisplayActivation(
                ZoneState.Stopped, zone_id, _activation.PendingZoneId, startingPlayback))
            {
                _log.WriteInfo("[cast/display] [" + _device.Name + "] zone stopped while its display was activating; cancelling");
                _activation.Withdraw();
            }
        }

        /// <summary>
        /// Keeps the app running when the device reports that a zone still uses it.
        /// </summary>
        void StopApplicationUnlessZoneNeedsIt()
        {
            if (_device.ZoneNeedsApp)
            {
                _log.WriteInfo("[cast/display] [" + _device.Name + "] zone uses the Cast application; leaving it running");
            }
            else
                _device.StopApplication();
        }

        /// <summary>
        /// Clears only local state and returns whether a zone was set; it neither calls the device
        /// nor raises DisplayChanged.
        /// </summary>
        public bool ClearActiveZone()
        {
            if (ActiveZoneId != null)
            {
                ActiveZoneId = null;
                return true;
            }

            return false;
        }

        public bool Disconnected()
        {
            var wasActive = ClearActiveZone();
            // Any pending activation is ended with a NetworkError result; the return value tells
            // whether a zone had been active.
            _activation.Abandon(new Base.Result(Base.Status.NetworkError, "Cast connection lost"));
            return wasActive;
        }
    }
}
