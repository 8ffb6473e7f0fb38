/*
 * Runs playback commands, per-zone settings and the sleep timer for a zone, and exposes the zone's
 * state to the API. Playback starts (`_PlayNow`, and the play-now, play-once and do-next branches
 * of `_PlayTracks`) first run `_SelectSource`, which asks every endpoint to select its source and
 * calls back only when all of them succeed. Setting changes are written to pending fields and
 * applied together by a debounced `_UpdateSettings`, which suspends the zone and resumes it if it
 * was playing. The sleep timer and the fade-outs it starts share a sequence counter, so a newer
 * timer or a cancel makes older callbacks do nothing. The API getters read fields through `Read`,
 * and mutators call `Dirty` before changing state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
using Eldelin.Audio;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;
using Transport = Zalsabex.Broker.Api.Transport;
using Eldelin.Concurrency;
using Eldelin.Endpoints;
using Eldelin.ExtensionMethods;
using Soo;
using Eldelin.Xml;
using Base;
using Eldelin.Broker.Metadata;
using Zalsabex.OrderedCache;
using CalriRio;
using Zalsabex.Analytics;
using Bouncycastle = System.Security.Cryptography;

namespace Eldelin.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Broker.Api.Zone, IDisposable
    {
        // Called From Location Thread.
        internal void _SelectSource(ResultCallback cb_result)
        {
            // If we are only connected to synthetic endpoints( Group & Snapcast ), we don't want to "Select Source on the Zone Player" or show buffering.
            if (_zonestate == Broker.Api.ZoneState.Synthetic)
            {
                // In the synthetic state the callback succeeds at once: no displays are activated,
                // no startup timers are armed and no endpoint is asked to select.
                cb_result(Status.Success);
                return;
            }

            Log.WriteTrace("Selecting Source state=" + _zonestate.ToString());

            // Counts the endpoints that still have to report success; finish calls cb_result only
            // when the count reaches zero. With 3 endpoints, 3 successful callbacks are needed. A
            // failure does not decrement it, so success is reported only when every endpoint
            // succeeds. If there are no endpoints, no select callback runs and cb_result is not
            // called from this path.
            var left = _endpoints.Count;
            Action finish = () =>
            {
                if (--left == 0)
                {
                    cb_result(Status.Success);
                }
            };

            // Each enabled display that treats this zone as automatic is activated before
            // selection starts; the activation result is ignored.
            foreach (var zonedisplay in _module.ZoneDisplays)
            {
                if (zonedisplay.IsAutomaticZone(this) && zonedisplay.IsEnabled)
                    zonedisplay.Activate(this, _ => { });
            }

            // Delay before the "waiting for startup" alert, read from a bit setting and defaulting
            // to 1.0 second when unset.
            double startupTimeoutSeconds = Bits.Get("zalsabex.broker.transport.waiting_for_device_startup_alert_timeout").GetDouble(1.0);
            TimeSpan timeoutForWaitingForStartupAlert = TimeSpan.FromSeconds(startupTimeoutSeconds);

            foreach (var endpoint in _endpoints)
            {

                // Per-endpoint flag captured by both the timer and the select callback. If
                // selection has not reported within the timeout, an info alert is raised; the
                // timer is never cancelled, it just finds the flag set.
                bool endpointFinishedSelecting = false;
                CallingThread.Current.AddOneShotTimer(
                    timeoutForWaitingForStartupAlert,
                    () =>
                {
                    if (!endpointFinishedSelecting)
                    {
                        // Telnorex endpoints can take a couple minutes to come online, so we give a slightly different message.
                        if ((endpoint.EndpointIntegration as TelnorexEndpointIntegration) != null)
                        {
                            _state.Alert(new Eldelin.Broker.Api.Alert(Broker.Api.AlertType.Info, "",
                            "waiting_for_device_startup_telnorex"));
                        }
                        else
                        {
                            _state.Alert(new Eldelin.Broker.Api.Alert(Broker.Api.AlertType.Info, "",
                            "waiting_for_device_startup"));
                        }
                    }
                });

                endpoint.SelectSource(result =>
               {
                   // Set before the result is inspected so a timer firing later raises no startup
                   // alert, whether selection succeeded or failed.
                   endpointFinishedSelecting = true;
                   if (result.IsSuccess)
                   {
                       finish();
                       return;
                   }
                   
                   // A status whose name is "SuccessReconnected" is treated as success: the zone
                   // player is refreshed and the endpoint counts toward finish like a plain
                   // success.
                   if (result.Status.ToString() == "SuccessReconnected") 
                   {
                       // We reconnected to an endpoint (i.e. the mDNS address changed) but everything is successful.
                       this.LL_UpdateZonePlayer();
                       result = Status.Success;
                       finish();
                       return;
                   }
                   // For this integration type, each non-canceled failure maps its status name to
                   // a specific alert name, with a generic fallback for unmatched statuses; a
                   // canceled selection raises no alert.
                   if (endpoint.EndpointIntegration as HQPlayerEndpointIntegration != null)
                   {
                       if (result.Status != Status.Canceled)
                       {
                           string alert_name = result.Status.ToString() == "HQPlayerAuthError" ? "auth_error_hqplayer" :
                           result.Status.ToString() == "HQPlayerSigError" ? "sig_error_hqplayer" :
                           result.Status.ToString() == "HQPlayerVersionError" ? "version_error_hqplayer" : "source_select_failed_hqplayer";
                           _state.Alert(new Eldelin.Broker.Api.Alert(Broker.Api.AlertType.Warning, "Transport", alert_name, zoneid: _zoneid));
                       }
                   }
                   else
                   {
                       // Every other integration type gets the generic warning, including when the
                       // status is Canceled.
                       _state.Alert(new Eldelin.Broker.Api.Alert(Broker.Api.AlertType.Warning, "Transport", "source_select_failed", zoneid: _zoneid));
                   }

                   // A failure goes straight to the caller without touching the remaining count,
                   // so it is reported even while other endpoints are still selecting.
                   cb_result(result);
               });

            }
        }
        // Called From Zone Thread.
        internal void _PlayNow(TransportItem item, int trackindex = 0)
        {
            Log.WriteTrace("Playing TransportItem");

            // Playback is stopped without suspending, the channel is dropped and the mode is
            // forced to Transport before the cursor moves. These steps happen even if the cursor
            // move below fails.
            Dirty();
            _Stop(suspend: false);
            _channel = null;
            _zonemode = Api.ZoneMode.Transport;
            if (_queue.CurrentItem != null)
            {
                // The outgoing item and track index go to history before the cursor moves, so they
                // can be returned to later.
                _history.Push(_queue.CurrentItem.ItemId, _queue.CurrentItem.TrackIndex);
            }
            // If the cursor cannot be placed on the item, nothing plays, but the zone stays
            // stopped in Transport mode.
            if (_queue.TrySetCursor(item, trackindex))
            {
                // Source selection runs before playback starts; if it fails, the zone stays
                // stopped with the new cursor in place.
                _SelectSource(result =>
                {
                    if (!result.IsSuccess)
                    {
                        return;
                    }
                    _PlayCurrent();
                });
            }
        }
        // Called From Zone Thread.
        internal void _PlayTracks(Sooid profileid, PlayParameters parameters, IEnumerable<TrackMedia> eitems, TransportAutoSwimMode? autoswimmode, Dictionary<string, string> analyticsprops)
        {
            // An empty result returns without any change to queue, mode or playback.
            var items = _MakeTransportItems(profileid, eitems, autoswimmode, analyticsprops, parameters);

            Log.WriteTrace($"Playing {items.Count} Items");

            if (items.Count == 0)
            {
                return;
            }
            // Only the incoming items are shuffled; the existing queue order is untouched.
            if (parameters.Shuffle)
            {
                items.Shuffle();
            }
            // The first three priorities select a source and change the queue only inside the
            // success callback. The two add priorities change the queue at once and leave playback
            // alone.
            switch (parameters.Priority)
            {
                case PlayPriority.PlayNow:
                    {
                        this._SelectSource(result =>
                        {
                            if (!result.IsSuccess)
                            {
                                return;
                            }
                            // Play-now snapshots the queue for undo, while play-once and do-next
                            // clear any undo state instead.
                            _SnapshotForUndo();
                            _SetMode(Api.ZoneMode.Transport);
                            _Stop(suspend: false);
                            // Zone shuffle is turned off so the new items play in the order just
                            // built, which may itself have been shuffled above.
                            _SetShuffle(false);
                            _swim.ClearSession();
                            // The queue appends the items for play-now, taking IsFromHere into
                            // account, and returns the item that becomes current.
                            _PlayNow(_queue.InsertEndForPlayNow(items, parameters.IsFromHere));
                        });
                        return;
                    }
                case PlayPriority.PlayOnce:
                    {
                        this._SelectSource(result =>
                        {
                            if (!result.IsSuccess)
                            {
                                return;
                            }
                            _ClearUndoState();
                            _SetMode(Api.ZoneMode.Transport);
                            _Stop(suspend: false);
                            _SetShuffle(false);
                            // items[0] is the first item after any shuffle, so play-once starts
                            // from the shuffled head.
                            _queue.InsertBefore(items, false);
                            _PlayNow(items[0]);
                        });
                        return;
                    }
                case PlayPriority.DoNext:
                    {
                        this._SelectSource(result =>
                        {
                            if (!result.IsSuccess)
                            {
                                return;
                            }
                            _ClearUndoState();
                            _SetMode(Api.ZoneMode.Transport);
                            _Stop(suspend: false);
                            _SetShuffle(false);
                            _queue.InsertFront(items, false);
                            _PlayNow(items[0]);
                        });
                        return;
                    }
                case PlayPriority.AddNext:
                    {
                        _ClearUndoState();
                        _queue.InsertFront(items, false);
                        return;
                    }
                case PlayPriority.AddAtEnd:
                    {
                        _ClearUndoState();
                        _queue.InsertEnd(items, false);
                        return;
                    }
                default:
                    // Any priority not handled above throws.
                    throw new InvalidOperationException();
            }
        }
        private void _Clear(string mode)
        {
            // Counts as playing only in Transport mode while playing or loading. In Radio mode,
            // for example, the queue is cleared as if stopped.
            bool isPlaying = (IsPlaying || IsLoading) && _zonemode == Api.ZoneMode.Transport;
            switch (mode)
            {
                case "future":
                    _queue.ClearFuture(isPlaying);
                    break;
                case "all":
                    _RemoveAll();
                    break;
                // "auto" recurses once: if the queue has future items only those are cleared,
                // otherwise everything is removed.
                case "auto":
                    if (_queue.HasFuture(isPlaying))
                        _Clear("future");
                    else
                        _Clear("all");
                    break;
                // Unknown mode strings are ignored without error.
                default:
                    break;
            }
        }
        // Called From Zone Thread.
        public void Dirty()
        {
            // The write barrier runs only on the clean-to-dirty change; later calls are no-ops
            // while the flag stays set.
            if (!_dirty)
            {
                WriteBarrier();
                _dirty = true;
            }
        }
        public int? SeekPosition { get { return _seekposition; } }
        // Called From Zone Thread.
        internal void _SetLoop(Api.LoopMode loop)
        {
            // An unchanged value returns early, so the undo state is kept and nothing is marked
            // dirty.
            if (_loop == loop)
            {
                return;
            }
            Log.WriteTrace("SetLoop" + loop.ToString());
            Dirty();
            _ClearUndoState();
            // The value is stored both in the persisted record and in the field.
            _db.Loop = _loop = loop;
            if (_loop == Api.LoopMode.TransportAutoReplay)
            {
                // Only auto-replay notifies the queue; other loop modes just store the value.
                _queue.NotifyLoopSet();
            }
        }
        // Called From Zone Thread.
        internal void _SetShuffle(bool shuffle)
        {
            if (_shuffle == shuffle)
            {
                return;
            }
            Log.WriteTrace("SetShuffle" + shuffle.ToString());
            Dirty();
            // The query manager is invalidated before the flag changes, and the queue is told the
            // new value after it is stored.
            _querymanager.Invalidate();
            _ClearUndoState();
            _db.Shuffle = _shuffle = shuffle;
            _queue.NotifyShuffleChanged(shuffle);
        }
        // Called From Zone Thread.
        internal void _SetAutoSwim(bool autoswim)
        {
            if (_autoswim == autoswim)
            {
                return;
            }
            Log.WriteTrace("SetAutoSwim" + autoswim.ToString());
            Dirty();
            _ClearUndoState();
            _db.AutoSwim = _autoswim = autoswim;
        }
        // Called From Zone Thread.
        private void _SetName(string name)
        {
            Log.WriteTrace("SetName " + name);
            Dirty();

            // With exactly one endpoint the name goes to that endpoint and the zone's custom name
            // is left unchanged.
            if (_endpoints.Count == 1)
            {
                // Set the underlying endpoint's name instead of saving it in the Zone once we have a single endpoint in the zone.
                _endpoints[0].SetName(name);
            }
            else
            {
                // Calling Dirty a second time is harmless because it is idempotent.
                Dirty();
                _module.Config.SaveZoneName(_zoneid, name);
                // The saved name is reloaded into _custom_name, which the Name getter checks
                // first.
                _module.Config.TryLoadZoneName(_zoneid, out _custom_name);
            }
        }

        // Called From Zone Thread.
        private void _UpdateSettings()
        {
            // Debounce: each call bumps the sequence, and only the timer holding the latest value
            // applies the changes. Three setters in quick succession give sequences 1, 2 and 3;
            // the first two timers return early and the third applies all pending values with a
            // single suspend and resume.
            int seq = ++_settings_seq;
            CallingThread.Current.AddOneShotTimer(200, () =>
            {
                if (seq != _settings_seq)
                {
                    return;
                }
                Dirty();
                // Captured before _Suspend, because suspending changes the playing state that
                // decides whether to resume.
                bool wasPlaying = (IsPlaying || IsLoading);
                Log.WriteTrace("suspending zone for settings change");
                _Suspend();
                if (_crossfade_pending.HasValue)
                {
                    _crossfade = _crossfade_pending.Value;
                    // The zone stores crossfade as a whole number; the low-level call gets it
                    // multiplied by 1000, so 5 becomes 5000.
                    LL_SetCrossFade(_crossfade * 1000);
                    _module.Config.SaveCrossFade(_zoneid, _crossfade);
                    _crossfade_pending = null;
                }
                if (_volumeleveling_pending.HasValue)
                {
                    _volumeleveling = _volumeleveling_pending.Value;

                    _module.Config.SaveVolumeLeveling(_zoneid, _volumeleveling_pending.Value);
                    // The low-level layer only gets on or off: any mode other than None enables
                    // leveling.
                    LL_SetVolumeLeveling(_volumeleveling_pending != VolumeLeveling.None);
                    // Analysis data is refreshed after each leveling-related change, so leveling
                    // mode, default adjustment and target level each trigger a refresh when
                    // pending.
                    LL_UpdateAnalysisData();
                    _volumeleveling_pending = null;
                }
                if (_volumeleveling_default_adjustment_pending.HasValue)
                {
                    _volumeleveling_default_adjustment = _volumeleveling_default_adjustment_pending.Value;
                    _module.Config.SaveVolumeLevelingDefaultAdjustment(_zoneid, _volumeleveling_default_adjustment_pending.Value);
                    LL_UpdateAnalysisData();
                    _volumeleveling_default_adjustment_pending = null;
                }
                if (_volumeleveling_target_level_pending.HasValue)
                {
                    _volumeleveling_target_level = _volumeleveling_target_level_pending.Value;
                    _module.Config.SaveVolumeLevelingTargetLevel(_zoneid, _volumeleveling_target_level_pending.Value);
                    LL_UpdateAnalysisData();
                    _volumeleveling_target_level_pending = null;
                }
                // Resumes only if the zone was playing or loading before the suspend.
                if (wasPlaying)
                {
                    Log.WriteTrace("resuming zone after settings change");
                    _Play();
                }

            });
        }

        /// <summary>
        /// Performs the same suspend-and-resume cycle as a settings change without applying any
        /// pending values.
        /// </summary>
        public void Hiccup()
        {
            bool wasPlaying = (IsPlaying || IsLoading);
            Log.WriteTrace("suspending zone for settings change");
            _Suspend();
            if (wasPlaying)
            {
                Log.WriteTrace("resuming zone after settings change");
                _Play();
            }
        }

        private void _SetIconKey(string iconkey)
        {
            Dirty();

            _iconkey = iconkey;
            // The key is saved even when null; the single-endpoint copy below follows the same
            // value.
            _module.Config.SaveZoneIconKey(_zoneid, _iconkey);

            // Also set the underlying endpoint's icon key
            // when we have a single endpoint in the zone.
            if (_endpoints.Count == 1)
            {
                _endpoints[0].IconKey = _iconkey;
            }

            Dictionary<string, PropertyValue> analytics_props = GetAnalyticsZoneProperties();
            if (iconkey != null)
            {
                // The icon key is added to the event only when non-null; zone and endpoint
                // properties are always included.
                analytics_props["zone_icon_key"] = iconkey;
            }
            EventManager.Instance.Report(new[] { new Event() { Type = "core.transport.zone.set_icon", Properties = analytics_props } });
        }

        private void _SetCrossFade(int crossfade)
        {
            Log.WriteTrace("Set Crossfade {0}", crossfade);

            Dictionary<string, PropertyValue> analytics_props = GetAnalyticsZoneProperties();
            analytics_props["crossfade"] = crossfade;
            EventManager.Instance.Report(new[] { new Event() { Type = "core.transport.zone.set_crossfade", Properties = analytics_props } });

            // Only stored as pending; the value takes effect when the debounced apply runs.
            _crossfade_pending = crossfade;
            _UpdateSettings();
        }

        public Dictionary<string, PropertyValue> GetAnalyticsZoneProperties(Endpoint ep = null)
        {
            var analytics_props = new Dictionary<string, PropertyValue>();
            // Any exception is swallowed, and the properties gathered up to that point are
            // returned. With no endpoints, ep is null and only zone_id is returned.
            try
            {
                analytics_props["zone_id"] = this.ZoneId.ToString();

                var available_endpoints = _endpoints.Where(x => x.IsAvailable).ToList();

                // Use provided Endpoint, or try to instead fetch the first (available if possible) Endpoint entry.
                ep = ep ?? _endpoints.Where(x => x.IsAvailable).FirstOrDefault() ?? _endpoints.FirstOrDefault();
                analytics_props["endpoint_id"] = ep.EndpointId.ToString();
                analytics_props["endpoint_type"] = ep.ToAnalyticsString();
                // The index is within the available endpoints only. A passed-in or fallback
                // endpoint that is not available gives -1, and the result keeps just zone_id,
                // endpoint_id and endpoint_type.
                int endpoint_index = available_endpoints.IndexOf(ep);
                if (endpoint_index == -1)
                {
                    // If we had to use the fallback first entry because no Endpoints were available.
                    throw new InvalidOperationException();
                }
                analytics_props["zone_endpoint_count"] = available_endpoints.Count;
                analytics_props["zone_endpoint_index"] = endpoint_index;

                // DSP settings of the endpoint's device add their own properties into the same
                // dictionary.
                ep.Device.CommonConfig.DspConfig.AddDspAnalyticsProps(analytics_props);

                if (!ep.Device.CommonConfig.EnableMQACoreDecoder)
                {
                    analytics_props["is_mqa_core_decoder_disabled"] = true;
                }

                // Configured and effective capabilities are always written; detected capabilities
                // only when the device reports them.
                analytics_props["mqa_configured_capabilities"] = MQACapabilitiesString(ep.Device.CommonConfig.MQACapabilities);
                analytics_props["mqa_effective_capabilities"] = MQACapabilitiesString(ep.Device.CommonConfig.EffectiveMQACapabilities);

                if (ep.Device.MQACapabilities != null)
                {
                    analytics_props["mqa_detected_capabilities"] = MQACapabilitiesString(ep.Device.MQACapabilities.Value);
                }

                analytics_props["audio_device_id"] = ep.Device.PushDeviceId;
                analytics_props["audio_device_name"] = ep.Device.Name;

                var raat_device = ep.Device as RaatServerAudioDevice;
                if (raat_device != null)
                {
                    if (raat_device.Vendor != null)
                    {
                        analytics_props["local_audio_device_vendor"] = raat_device.Vendor;
                    }
                    if (raat_device.Model != null)
                    {
                        analytics_props["local_audio_device_model"] = raat_device.Model;
                    }

                    if (raat_device.InterfaceName != null)
                    {
                        analytics_props["local_audio_device_descriptive_name"] = raat_device.InterfaceName;
                    }

                    if (raat_device.UsbId != null)
                    {
                        analytics_props["local_audio_device_usb_id"] = raat_device.UsbId;
                    }

                    // The driver id is recorded only for devices of type "asio".
                    if (raat_device.Type == "asio")
                    {
                        analytics_props["local_audio_device_asio_driver_id"] = raat_device.LocalUniqueId;
                    }
                }

                // Each of the product, bridge and transducer sections is written only when that
                // product is known. The tested and ready flags are added only when true, never as
                // false.
                if (ep.Product != null)
                {
                    analytics_props["audio_device_is_identified"] = true;
                    if (ep.Product.IsZalsabexTested)
                    {
                        analytics_props["audio_device_is_zalsabex_tested"] = true;
                    }
                    if (ep.Product.IsZalsabexReady)
                    {
                        analytics_props["audio_device_is_zalsabex_ready"] = true;
                    }
                    analytics_props["audio_device_vendor"] = ep.Product.Vendor.Name;
                    analytics_props["audio_device_model"] = ep.Product.ModelName;
                }
                if (ep.BridgeProduct != null)
                {
                    analytics_props["bridge_audio_device_is_identified"] = true;
                    if (ep.BridgeProduct.IsZalsabexTested)
                    {
                        analytics_props["bridge_audio_device_is_zalsabex_tested"] = true;
                    }
                    if (ep.BridgeProduct.IsZalsabexReady)
                    {
                        analytics_props["bridge_audio_device_is_zalsabex_ready"] = true;
                    }
                    analytics_props["bridge_audio_device_vendor"] = ep.BridgeProduct.Vendor.Name;
                    analytics_props["bridge_audio_device_model"] = ep.BridgeProduct.ModelName;
                }
                if (ep.TransducerProduct != null)
                {
                    analytics_props["transducer_audio_device_is_identified"] = true;
                    if (ep.TransducerProduct.IsZalsabexTested)
                    {
                        analytics_props["transducer_audio_device_is_zalsabex_tested"] = true;
                    }
                    if (ep.TransducerProduct.IsZalsabexReady)
                    {
                        analytics_props["transducer_audio_device_is_zalsabex_ready"] = true;
                    }
                    analytics_props["transducer_audio_device_vendor"] = ep.TransducerProduct.Vendor.Name;
                    analytics_props["transducer_audio_device_model"] = ep.TransducerProduct.ModelName;
                }
            }
            catch { }

            // Maps each capability value to a snake_case string. An unrecognized value throws, and
            // the enclosing catch ends property collection at that point.
            string MQACapabilitiesString(MQACapabilities caps)
            {
                switch (caps)
                {
                    case MQACapabilities.None:
                        return "none";
                    case MQACapabilities.CoreDecoder:
                        return "core_decoder";
                    case MQACapabilities.Renderer:
                        return "renderer";
                    case MQACapabilities.CoreDecoderAndRenderer:
                        return "core_decoder_and_renderer";
                    default:
                        throw new InvalidOperationException();
                }
            }

            return analytics_props;
        }

        private void _SetVolumeLeveling(VolumeLeveling volumeleveling)
        {
            var analytics_props = GetAnalyticsZoneProperties();
            analytics_props["volume_leveling"] = volumeleveling.ToString().ToLowerInvariant();
            EventManager.Instance.Report(new[] { new Event() { Type = "core.transport.zone.set_volume_leveling", Properties = analytics_props } });

            Log.WriteTrace("Set Leveling {0}", volumeleveling);

            _volumeleveling_pending = volumeleveling;
            // Turning leveling on with no saved target level first queues a default target of -14.
            // That setter reports its own event and reschedules the apply, and the debounce folds
            // both into one apply. The check reads saved config, not a pending target.
            if (volumeleveling != VolumeLeveling.None && _module.Config.TryLoadVolumeLevelingTargetLevel(_zoneid, out _) == false)
            {
                _SetVolumeLevelingTargetLevel(-14);
            }

            _UpdateSettings();
        }
        private void _SetVolumeLevelingDefaultAdjustment(double adj)
        {
            var analytics_props = GetAnalyticsZoneProperties();
            analytics_props["volume_leveling_default_adjustment"] = adj;
            EventManager.Instance.Report(new[] { new Event() { Type = "core.transport.zone.set_volume_leveling_default_adjustment", Properties = analytics_props } });

            Log.WriteTrace("Set Leveling Default Adjustment {0}", adj);

            _volumeleveling_default_adjustment_pending = adj;
            _UpdateSettings();
        }
        private void _SetVolumeLevelingTargetLevel(double adj)
        {
            var analytics_props = GetAnalyticsZoneProperties();
            analytics_props["volume_leveling_target_level"] = adj;
            EventManager.Instance.Report(new[] { new Event() { Type = "core.transport.zone.set_volume_leveling_target_level", Properties = analytics_props } });

            Log.WriteTrace("Set Leveling Target Level {0}", adj);

            _volumeleveling_target_level_pending = adj;
            _UpdateSettings();
        }

        // Called From Zone Thread.
        private void _SetSleepTimer(bool? is_enabled, int? duration_minutes_int)
        {
            // Barrier before any sleep-timer field is changed.
            WriteBarrier();

            double? duration_minutes = duration_minutes_int is null ? null : (double)duration_minutes_int.Value;

            // Sleep Timer Test mode, 0.25 minute * 60 seconds/minute => 15s.
            if (Bits.Get("zalsabex.broker.transport.sleep_timer_test_mode").GetBool(false))
            {
                Log.WriteInfo("Sleep Timer Test Mode, setting duration to 15s");
                // Test mode overrides the duration even when the caller passed none, so the
                // 0.25-minute value is always saved in that mode.
                duration_minutes = 0.25;
            }

            // A null argument keeps the current value, so a call can toggle the timer or change
            // its length independently.
            _is_sleep_timer_enabled = is_enabled ?? _is_sleep_timer_enabled;
            _sleep_timer_duration_minutes = duration_minutes ?? _sleep_timer_duration_minutes;

            // The duration is persisted only when a value was supplied or forced by test mode.
            if (duration_minutes.HasValue)
            {
                _module.Config.SaveSleepTimerDurationMinutes(_zoneid, duration_minutes.Value);
            }

            if (_is_sleep_timer_enabled)
            {
                // The expiration is always recomputed from now, so re-enabling restarts the full
                // duration.
                _sleep_timer_expiration = DateTime.UtcNow + TimeSpan.FromMinutes(_sleep_timer_duration_minutes);
                // Bumping the sequence makes any earlier timer callback return early.
                var seq = ++_sleep_timer_seq;
                CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(_sleep_timer_duration_minutes), () =>
                {
                    if (seq != _sleep_timer_seq) 
                    {
                        // Another Sleep Timer has been set, so don't continue on with this one.
                        return;
                    }
                    Log.WriteInfo("[zone] Initiating sleep timer");
                    // The timer switches itself off after firing, so it does not repeat.
                    this._SleepNiceley();
                    _is_sleep_timer_enabled = false;
                    _sleep_timer_expiration = null;
                });
            }
            else
            {
                // Disabling bumps the sequence, which stops both a pending timer and any fade-out
                // callback started by _SleepNiceley, since they compare their recorded sequence
                // with the current one.
                _sleep_timer_expiration = null;
                _sleep_pending_at_track_end = false;
                _sleep_timer_seq++;
            }
            Log.WriteTrace($"SetSleepTimer(is_enabled={_is_sleep_timer_enabled}, duration_minutes={_sleep_timer_duration_minutes}, " +
                $"expiration={_sleep_timer_expiration})");
            OnChanged();
        }

        // Called From Zone Thread.
        private void _CancelPendingSleep()
        {
            Log.WriteInfo("Canceling Pending Sleep");
            WriteBarrier();
            _sleep_pending_at_track_end = false;
            // Resetting to 0 makes the fade-out callbacks and _SleepIsPendingAtTrackEnd see a
            // mismatch, as long as the timer sequence is not zero.
            _sleep_nicely_seq = 0;
            OnChanged();
        }

        // Called From Zone Thread.
        internal void _SleepNiceley()
        {
            if (IsPlaying || IsLoading)
            {
                // In Radio mode the stream fades over 5 seconds and is always suspended, with no
                // sequence check and no wait for a track end.
                if (_zonemode == Api.ZoneMode.Radio)
                {
                    LL_FadeOut(5.0, false, () =>
                    {
                        _Stop(suspend: true);
                    });
                }
                else
                {
                    WriteBarrier();
                    // Records which timer started this sleep, so a later timer or a cancel stops
                    // the fade callbacks from stopping playback.
                    _sleep_nicely_seq = _sleep_timer_seq;
                    // Missing seek position counts as 0. A 240 s track at 200 s leaves 40 s, under
                    // 5 minutes, so sleep waits for the track end; a 600 s track at 60 s leaves
                    // 540 s, so the fade starts now.
                    var timeRemaining = TimeSpan.FromSeconds(_CurrentTrack.Track.LengthSeconds - (_seekposition ?? 0));
                    if (timeRemaining < TimeSpan.FromMinutes(5.0))
                    {
                        Log.WriteTrace("Delaying Sleep till Track End");
                        _sleep_pending_at_track_end = true;

                        LL_FadeOut(5.0, true, () =>
                        {
                            if (_sleep_nicely_seq == _sleep_timer_seq)
                            {
                                this._Stop(suspend: true);
                            }
                        });
                    }
                    else
                    {
                        LL_FadeOut(5.0, false, () =>
                        {
                            if (_sleep_nicely_seq == _sleep_timer_seq)
                            {
                                this._Stop(suspend: true);
                            }
                        });
                    }
                    OnChanged();
                }
            }
        }

        private bool _SleepIsPendingAtTrackEnd
        {
            get
            {
                // True only while the recorded sleep still belongs to the current timer; a new
                // timer or a cancel turns it false without clearing the flag.
                return _sleep_pending_at_track_end && _sleep_nicely_seq == _sleep_timer_seq;
            }
        }

        /// <summary>
        /// API reads go through Read; ZoneId and Name read fields directly.
        /// </summary>
        bool Broker.Api.Zone.CanUndo { get { return Read(self => self._undostate != null); } }

        SignalPath Broker.Api.Zone.SignalPath { get { return Read(self => self._ll_zoneplayer.SignalPath); } }

        DataList<Broker.Api.Endpoint> Broker.Api.Zone.Endpoints { get { return Read(self => self._apiendpoints); } }

        ZoneState Broker.Api.Zone.State { get { return Read(self => self._zonestate); } }

        ZoneMode Broker.Api.Zone.Mode { get { return Read(self => self._zonemode); } }

        int? Broker.Api.Zone.SeekPosition { get { return Read(self => self._seekposition); } }

        DataList<int> Broker.Api.Zone.WaveformData { get { return Read(self => self._waveform); } }
        Sooid Broker.Api.Zone.ZoneId { get { return _zoneid; } }
        int Broker.Api.Zone.CrossFade { get { return Read(self => self._crossfade); } }
        string Broker.Api.Zone.IconKey { get { return Read(self => self._iconkey); } }
        VolumeLeveling Broker.Api.Zone.VolumeLeveling { get { return Read(self => self._volumeleveling); } }
        /// <summary>
        /// Both Supports flags are true exactly when leveling is not None.
        /// </summary>
        bool Broker.Api.Zone.SupportsVolumeLevelingDefaultAdjustment { get { return Read(self => self._volumeleveling != VolumeLeveling.None); } }
        double Broker.Api.Zone.VolumeLevelingDefaultAdjustment { get { return Read(self => self._volumeleveling_default_adjustment); } }
        bool Broker.Api.Zone.SupportsVolumeLevelingTargetLevel { get { return Read(self => self._volumeleveling != VolumeLeveling.None); } }
        double Broker.Api.Zone.VolumeLevelingTargetLevel { get { return Read(self => self._volumeleveling_target_level); } }
        string Broker.Api.Zone.Name
        {
            get
            {
                // Only the first endpoint is checked. If both of its names are null, "Audio
                // Output" is used even when another endpoint has a name.
                return _custom_name
                       ?? _endpoints.Select(_ => _.Name ?? _.DescriptiveName).FirstOrDefault()
                       ?? "Audio Output";
            }
        }

        bool Broker.Api.Zone.IsPreviousAllowed { get { return Read(self => self._apiispreviousallowed); } }
        bool Broker.Api.Zone.IsNextAllowed { get { return Read(self => self._apiisnextallowed); } }
        bool Broker.Api.Zone.IsSeekAllowed { get { return Read(self => self._apiisseekallowed); } }
        bool Broker.Api.Zone.IsSkipAllowed { get { return Read(self => self._apiisskipallowed); } }
    }
} // namespace Eldelin.Broker.Transport
