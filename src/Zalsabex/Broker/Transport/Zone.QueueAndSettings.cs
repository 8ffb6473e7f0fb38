/*
 * Zone's playback-control and settings half: seeking, starting channels and tracks, selecting the
 * source on each endpoint, clearing the queue, the loop, shuffle and auto-swim flags, name and
 * icon, crossfade and volume leveling, analytics properties and the sleep timer. Play requests
 * first run _SelectSource and only go on (usually to _PlayCurrent) inside its callback when the
 * result is a success. Setting changes are stored in pending fields that a debounced timer applies
 * together, suspending playback and resuming it if it was running. Sequence counters let late
 * timer and fade callbacks see that a newer request has replaced them.
 */
using Base;
using System.Linq;
using System;
using System.Collections.Generic;

using Zalsabex.Network;
using Zalsabex.Metadata;
using Zalsabex.Concurrency;
using Zalsabex.BitsManagement;
using Zalsabex.Analytics;

using T = Zalsabex.Broker.Api;

using Log = Base.Log;
using Endpoint = Zalsabex.Broker.Transport.Endpoint;
using ChannelMedia = Eldelin.Broker.ChannelMedia;

namespace Zalsabex.Broker.Transport
{
	public sealed partial class Zone : SharedObject< Zone, TransportThread>, T.Zone
	{
		/// <summary>
		/// Rejects the seek while a channel is set, when there is no current queue item and the
		/// audio input session does not allow seeking, or when the zone is neither playing nor
		/// paused. Otherwise it clamps the position and either stores it for a later start or hands
		/// it to LL_Seek.
		/// </summary>
		void _Seek( int seconds , Base.ResultCallback cb_done )
		{
			Log.WriteTrace( "Seek {0}" , seconds );

			if (( _channel != null )
				|| ( ( _queue.CurrentItem == null ) && ( _audioinput_active_session?.PlaySlot?.Info.IsSeekAllowed != true ) )
				|| ( IsPlaying == false && IsPaused == false ))
			{
				cb_done( new Base.Status( "SeekNotAllowed" ) );
				return;
			}

			// Clamp to the track: -5 becomes 0, and 400 on a 300-second track becomes 300; with no
			// current track only the lower bound applies.
			if ( seconds < 0 ) seconds = 0;

			if (( _CurrentTrack != null ) && ( seconds > _CurrentTrack.Track.LengthSeconds ))
			{
				seconds = _CurrentTrack.Track.LengthSeconds;
			}

			// A paused delayed-play zone has nothing to seek in yet, so both saved and current
			// positions are only recorded and success is reported without calling LL_Seek.
			if ( _is_delay_play && _zonestate == T.ZoneState.Paused)
			{
				Dirty();
				_savedseekposition = seconds;
				_seekposition = seconds;
				cb_done( Base.Status.Success );
				return;
			}
			else if ( _zonestate == T.ZoneState.Stopped )
			{
				// A stopped zone is turned into a paused delayed-play zone holding the requested
				// position, so a later start can use that position.
				Dirty();
				_is_delay_play = true;
				_zonestate = T.ZoneState.Paused;
				_savedseekposition = seconds;
				_seekposition = seconds;
				cb_done( Base.Status.Success );
				return;
			}

			// _seekposition is set before LL_Seek completes, so SeekPosition already reports the
			// target while the low-level seek runs.
			Dirty();
			_seekposition = seconds;

			LL_Seek( seconds, () =>
			{
				cb_done( Base.Status.Success );
			} );
		}

		// -------------------

		void _PlayChannel( Sooid profileid , T.PlayParameters parameters, ChannelMedia media )
		{
			Log.WriteTrace( "Playing Channel" );
			
			// If source selection fails the request ends here, with no callback or alert from this
			// method.
			_SelectSource( ( Base.Result result ) =>
			{
				if ( result.IsSuccess == false )
				{
					return;
				}

				// The undo snapshot is taken before the mode switch and channel creation, so it
				// holds the state being replaced.
				_SnapshotForUndo();
				_SetMode( T.ZoneMode.Channel );

				_channel = _MakeTransportChannel( profileid, media );

				_PlayCurrent( null, false, false );
			} );
		}

		// -------------------

		internal void _SelectSource( Base.ResultCallback cb_result )
		{
			// A stopped zone reports success at once, without activating displays or contacting
			// any endpoint.
			if ( _zonestate == T.ZoneState.Stopped )
			{
				cb_result( Base.Status.Success );
				return;
			}

			Log.WriteTrace( "Selecting Source state=" + _zonestate.ToString() );

			// From here on cb_result is the wrapper returned by the start guard for this endpoint
			// count, and every later result goes through it.
			cb_result = _start_guard.OnSourceSelecting(_endpoints.Count, cb_result);

			// When the guard says displays are not activated for this endpoint count, the method
			// returns before any display activation or endpoint SelectSource call.
			if (!PlaybackStartGuard.ActivatesDisplays(_endpoints.Count))
			{
				return;
			}

			foreach (ZoneDisplay display in _module.ZoneDisplays)
			{
				var containsAssociatedEndpoint = ZoneDisplay.ZoneContainsAssociatedEndpoint(_endpoints.Select(ep => ep.EndpointId), display.AssociatedEndpointId);
				if (ZoneDisplay.ShouldAutoActivateDisplay(display.Type, display.IsAutomaticZone(this), display.IsEnabled, display.AssociatedEndpointId != null, containsAssociatedEndpoint))
				{
					// Activation results are ignored; a display that fails to activate does not
					// affect source selection.
					display.Activate(this, _ => { });
				}
			}

			var waitForDeviceStartupAlertTimeout = TimeSpan.FromSeconds(Bits.Get("zalsabex.broker.transport.waiting_for_device_startup_alert_timeout").GetDouble(1, 0, 3600));

			foreach (var ep in _endpoints)
			{
				// Each endpoint gets its own flag, shared by the timer and the SelectSource
				// callback, so the startup alert fires only for an endpoint that has not answered
				// when the timeout runs out.
				bool endpointFinishedSelecting = false;

				CallingThread.Current.AddOneShotTimer(waitForDeviceStartupAlertTimeout, () =>
				{
					if (!endpointFinishedSelecting)
					{
						if (ep.EndpointIntegration is TelnorexEndpointIntegration)
						{
							_state.Alert(new T.Alert(T.AlertType.Info, "", "waiting_for_device_startup_telnorex"));
						}
						else
						{
							_state.Alert(new T.Alert(T.AlertType.Info, "", "waiting_for_device_startup"));
						}
					}
				});

				// The wrapped callback receives one result for each endpoint that completes, so a
				// zone with three endpoints can report three times, successes and failures mixed.
				ep.SelectSource(( Base.Result result ) =>
				{
					endpointFinishedSelecting = true;
					
					if ( result.IsSuccess )
					{
						cb_result( result );
						return;
					}

					// A reconnect status is treated as success after the zone player has been
					// rebuilt with LL_UpdateZonePlayer.
					if ( result.Status.ToString() == "SuccessReconnected" )
					{
						LL_UpdateZonePlayer();
						cb_result( Base.Status.Success );
						return;
					}

					// HQPlayer failures map known status strings to specific alert keys and
					// anything else to the generic HQPlayer key; a canceled selection raises no
					// alert. Any other endpoint type always raises the generic alert.
					if ( ep.EndpointIntegration is HQPlayerEndpointIntegration )
					{
						if ( result.Status != Base.Status.Canceled )
						{
							string status = result.Status.ToString();

							string message_key = status switch
							{
								"HQPlayerAuthError" => "auth_error_hqplayer",
								"HQPlayerSigError" => "sig_error_hqplayer",
								"HQPlayerVersionError" => "version_error_hqplayer",
								_ => "source_select_failed_hqplayer",
							};

							_state.Alert( new T.Alert( T.AlertType.Error , "Transport" , message_key , zoneid: _zoneid ) );
						}
					}
					else
					{
						_state.Alert( new T.Alert( T.AlertType.Error , "Transport" , "source_select_failed" , zoneid: _zoneid ) );
					}

					cb_result( result );
				} );
			}
		}

		// -------------------

		internal void _PlayNow(TransportItem item, int trackindex = 0)
		{
			Log.WriteTrace("Playing TransportItem");

			// Current playback is stopped and any channel dropped before the cursor moves, so the
			// zone is in track mode when the new item starts.
			Dirty();
			_Stop(false);
			_channel = null;
			_zonemode = T.ZoneMode.Track;

			// The item being left is pushed to history before the cursor moves.
			if (_queue.CurrentItem != null)
			{
				_history.Push(_queue.CurrentItem.ItemId, _queue.CurrentItem.TrackIndex);
			}

			// When the cursor cannot be set the zone stays stopped and nothing is played.
			if (_queue.TrySetCursor(item, trackindex))
			{
				_SelectSource(result =>
				{
					if (!result.IsSuccess)
					{
						return;
					}

					_PlayCurrent(null, false, false);
				});
			}
		}

		// -------------------

		internal void _PlayTracks( Sooid profileid , T.PlayParameters parameters , IEnumerable<TrackMedia> eitems , TransportAutoSwimMode? autoswimmode , Dictionary<string, string> analyticsprops )
		{
			var items = _MakeTransportItems( profileid , eitems , autoswimmode , analyticsprops , parameters );

			Log.WriteTrace( "Playing {0} Items" , items.Count );

			// An empty item list returns before shuffling, source selection or any queue change.
			if ( items.Count == 0 ) return;

			if ( parameters.Shuffle )
			{
				// Shuffling reorders the items before they reach the queue, whichever priority is
				// used.
				TransportUtil.SmartShuffle( items , Log );
			}

			// Now, Interrupt and PlayBefore select the source first and act only on success; Next
			// and Queue change the queue at once and clear undo state. Any other priority throws.
			switch ( parameters.Priority )
			{
				case T.PlayPriority.Now:
					_SelectSource( result =>
					{
						if ( result.IsSuccess == false ) return;
						// The items go to the queue's end and the one to start with plays now; the
						// rest follow it, in shuffled order when shuffle was asked for.
						_PlayNow( _queue.InsertEndForPlayNow( items , parameters.IsFromHere ) );
					} );
					break;

				case T.PlayPriority.Interrupt:
					_SelectSource( result =>
					{
						if ( result.IsSuccess == false ) return;
						// Interrupt appends the items with the flag set to true, unlike the Queue
						// case, which passes false.
						_queue.InsertEnd( items , true );
					} );
					break;

				case T.PlayPriority.PlayBefore:
					_SelectSource( result =>
					{
						if ( result.IsSuccess == false ) return;
					} );
					break;

				case T.PlayPriority.Next:
					_ClearUndoState();
					// Next puts the items at the queue front with the flag false.
					_queue.InsertFront( items , false );
					break;

				case T.PlayPriority.Queue:
					_ClearUndoState();
					_queue.InsertEnd( items , false );
					break;

				default: throw new InvalidOperationException();
			}
		}

		// -------------------

		void _Clear(string mode)
		{
			// Playback only counts for the queue when the zone is in track mode; a playing channel
			// does not.
			bool playing_or_loading = ( IsPlaying || IsLoading ) && ( _zonemode == T.ZoneMode.Track );

			switch ( mode )
			{
				case "auto":
					// "auto" clears the future when there is one, otherwise everything; it
					// recurses at most one level. An unknown mode changes nothing.
					if ( _queue.HasFuture( playing_or_loading ) ) _Clear( "future" );
					else _Clear( "all" );
					break;

				case "future": _queue.ClearFuture( playing_or_loading ); break;
				case "all": _RemoveAll(); break;
			}
		}

		// -------------------

		public void Dirty()
		{
			// WriteBarrier runs only on the clean-to-dirty transition, so repeated Dirty calls in
			// one change cost nothing more.
			if ( _dirty == false )
			{
				WriteBarrier();
				_dirty = true;
			}
		}

		// -------------------

		public int? SeekPosition => _seekposition;

		// -------------------

		internal void _SetLoop( T.LoopMode loop )
		{
			// An unchanged value returns early, so undo state is kept and nothing is marked dirty.
			if ( _loop == loop ) return;
			Log.WriteTrace( "SetLoop" + loop.ToString() );

			Dirty();
			_ClearUndoState();
			// The new mode goes into both the field and _db in one assignment; the queue is told
			// only when LoopOne is chosen.
			_db.Loop = _loop = loop;
			if (_loop == T.LoopMode.LoopOne) _queue.NotifyLoopSet();
		}

		// -------------------

		internal void _SetShuffle( bool shuffle )
		{
			if ( _shuffle == shuffle ) return;
			Log.WriteTrace( "SetShuffle" + shuffle.ToString() );

			Dirty();
			// Query results are invalidated before the queue learns of the shuffle change.
			_querymanager.Invalidate();
			_ClearUndoState();
			_db.Shuffle = _shuffle = shuffle;
			_queue.NotifyShuffleChanged( shuffle );
		}

		// -------------------

		internal void _SetAutoSwim( bool autoswim )
		{
			if ( _autoswim == autoswim ) return;
			Log.WriteTrace( "SetAutoSwim" + autoswim.ToString() );

			Dirty();
			_ClearUndoState();
			_db.AutoSwim = _autoswim = autoswim;
		}

		// -------------------

		void _SetName( string name )
		{
			Log.WriteTrace("SetName " + name);
			
			Dirty();
			
			// A one-endpoint zone renames its endpoint; zones with zero or several endpoints save
			// the name in config and reload it into _custom_name, which the Name getter returns.
			if (_endpoints.Count == 1)
			{
				_endpoints[0].SetName(name);
			}
			else
			{
				Dirty();
				_module.Config.SaveZoneName(_zoneid, name);
				_module.Config.TryLoadZoneName(_zoneid, out _custom_name);
			}
		}

		// -------------------

		void _UpdateSettings()
		{
			// Debounce: each call bumps the counter and only the timer holding the latest value
			// acts. Three calls within 200 ms produce seq 1, 2 and 3; timers 1 and 2 return and
			// timer 3 applies every pending setting at once.
			int seq = ++_settings_seq;
			CallingThread.Current.AddOneShotTimer( 200 , () =>
			{
				if ( seq != _settings_seq ) return;
				Dirty();

				// Playback state is captured before _Suspend, and it alone decides whether _Play
				// runs at the end.
				bool is_playing = ( IsPlaying || IsLoading );

				Log.WriteTrace( "suspending zone for settings change" );
				_Suspend();

				if ( _crossfade_pending != null )
				{
					_crossfade = _crossfade_pending.Value;
					// The crossfade value is multiplied by 1000 for the low level, so 5 becomes
					// 5000.
					LL_SetCrossFade(_crossfade * 1000);
					_module.Config.SaveCrossFade(_zoneid, _crossfade);
					// Each pending value is cleared once applied, so a later timer only applies
					// settings changed since then.
					_crossfade_pending = null;
				}

				if ( _volumeleveling_pending != null )
				{
					_volumeleveling = _volumeleveling_pending.Value;
					_module.Config.SaveVolumeLeveling(_zoneid, _volumeleveling_pending.Value);
					LL_SetVolumeLeveling(_volumeleveling_pending != T.VolumeLeveling.Off);
					LL_UpdateAnalysisData();
					_volumeleveling_pending = null;
				}

				if ( _volumeleveling_default_adjustment_pending != null )
				{
					_volumeleveling_default_adjustment = _volumeleveling_default_adjustment_pending.Value;
					_module.Config.SaveVolumeLevelingDefaultAdjustment(_zoneid, _volumeleveling_default_adjustment_pending.Value);
					LL_UpdateAnalysisData();
					_volumeleveling_default_adjustment_pending = null;
				}

				if ( _volumeleveling_target_level_pending != null )
				{
					_volumeleveling_target_level = _volumeleveling_target_level_pending.Value;
					_module.Config.SaveVolumeLevelingTargetLevel(_zoneid, _volumeleveling_target_level_pending.Value);
					LL_UpdateAnalysisData();
					_volumeleveling_target_level_pending = null;
				}

				if ( is_playing )
				{
					Log.WriteTrace( "resuming zone after settings change" );
					_Play();
				}
			} );
		}

		/// <summary>
		/// The same suspend-and-resume cycle as the settings timer, run at once, with no debounce
		/// and no settings applied.
		/// </summary>
		public void Hiccup()
		{
			bool is_playing = (IsPlaying || IsLoading);

			Log.WriteTrace( "suspending zone for settings change" );
			_Suspend();

			if (is_playing)
			{
				Log.WriteTrace( "resuming zone after settings change" );
				_Play();
			}
		}

		void _SetIconKey( string iconkey )
		{
			Dirty();
			_iconkey = iconkey;

			_module.Config.SaveZoneIconKey(_zoneid, _iconkey);

			// Only one-endpoint zones copy the icon key onto their endpoint; the config always
			// gets it.
			if (_endpoints.Count == 1)
			{
				_endpoints[0].IconKey = _iconkey;
			}

			var analytics_props = GetAnalyticsZoneProperties();
			// The icon key is added to the event only when not null.
			if (iconkey != null) analytics_props["zone_icon_key"] = iconkey;
			EventManager.Instance.Report(new Zalsabex.Analytics.Event() { Type = "core.transport.zone.set_icon", Properties = analytics_props });
		}

		void _SetCrossFade( int crossfade )
		{
			Log.WriteTrace( "Set Crossfade {0}" , crossfade );
			var analytics_props = GetAnalyticsZoneProperties();
			analytics_props["crossfade"] = crossfade;
			EventManager.Instance.Report( new Zalsabex.Analytics.Event() { Type = "core.transport.zone.set_crossfade", Properties = analytics_props } );

			// The value waits as pending and takes effect when the debounced timer in
			// _UpdateSettings runs.
			_crossfade_pending = crossfade;

			_UpdateSettings();
		}

		void _SetVolumeLeveling( T.VolumeLeveling volumeleveling )
		{
			var analytics_props = GetAnalyticsZoneProperties();
			analytics_props["volume_leveling"] = volumeleveling.ToString().ToLowerInvariant();
			EventManager.Instance.Report( new Zalsabex.Analytics.Event() { Type = "core.transport.zone.set_volume_leveling", Properties = analytics_props } );

			Log.WriteTrace( "Set Leveling {0}" , volumeleveling );

			_volumeleveling_pending = volumeleveling;

			Double outVal;
			// Turning leveling on with no stored target level also queues a target of -14; both
			// pending values are applied by the same debounced timer.
			if ( volumeleveling != T.VolumeLeveling.Off && _module.Config.TryLoadVolumeLevelingTargetLevel(_zoneid, out outVal) == false)
			{
				_SetVolumeLevelingTargetLevel(-14);
			}

			_UpdateSettings();
		}

		public Dictionary<string, PropertyValue> GetAnalyticsZoneProperties(Endpoint ep = null)
		{
			// Any exception is swallowed and the properties gathered so far are returned; with no
			// endpoints ep is null, so only zone_id is filled.
			var analytics_props = new Dictionary<string, PropertyValue>();

			try
			{
				analytics_props["zone_id"] = this.ZoneId.ToString();

				var available_endpoints = _endpoints.Where( x => x.IsAvailable ).ToList();
				// A passed endpoint is used as given; otherwise the first available endpoint, else
				// the first endpoint of any state.
				ep ??= _endpoints.Where( x => x.IsAvailable ).FirstOrDefault() ?? _endpoints.FirstOrDefault();

				analytics_props["endpoint_id"] = ep.EndpointId.ToString();
				analytics_props["endpoint_type"] = (ep as T.Endpoint).ToAnalyticsString();

				var ep_index = available_endpoints.IndexOf(ep);
				// An endpoint that is not available stops collection here, leaving zone_id,
				// endpoint_id and endpoint_type.
				if (ep_index == -1) throw new InvalidOperationException();

				analytics_props["zone_endpoint_count"] = available_endpoints.Count;
				analytics_props["zone_endpoint_index"] = ep_index;

				ep.Device.CommonConfig.DspConfig.AddDspAnalyticsProps( analytics_props );

				if ( ep.Device.CommonConfig.EnableMQACoreDecoder == false ) analytics_props["is_mqa_core_decoder_disabled"] = true;

				// An unknown capability value throws, which the outer catch turns into a shortened
				// property set.
				string MQACapabilitiesString(MQACapabilities caps) => caps switch
				{
					MQACapabilities.None => "none",
					MQACapabilities.CoreDecoder => "core_decoder",
					MQACapabilities.Renderer => "renderer",
					MQACapabilities.CoreDecoderAndRenderer => "core_decoder_and_renderer",
					_ => throw new InvalidOperationException(),
				};

				analytics_props["mqa_configured_capabilities"] = MQACapabilitiesString(ep.Device.CommonConfig.MQACapabilities);
				analytics_props["mqa_effective_capabilities"] = MQACapabilitiesString(ep.Device.CommonConfig.EffectiveMQACapabilities);
				// Detected capabilities are reported only when the device has a value for them.
				if ( ep.Device.MQACapabilities != null ) analytics_props["mqa_detected_capabilities"] = MQACapabilitiesString(ep.Device.MQACapabilities.Value);

				analytics_props["audio_device_id"] = ep.Device.PushDeviceId;
				analytics_props["audio_device_name"] = ep.Device.Name;

				if (ep.Device is RaatServerAudioDevice raatDevice)
				{
					if (raatDevice.Vendor != null) analytics_props["local_audio_device_vendor"] = raatDevice.Vendor;
					if (raatDevice.Model != null) analytics_props["local_audio_device_model"] = raatDevice.Model;
					if (raatDevice.InterfaceName != null) analytics_props["local_audio_device_descriptive_name"] = raatDevice.InterfaceName;
					if (raatDevice.UsbId != null ) analytics_props["local_audio_device_usb_id"] = raatDevice.UsbId;

					// The ASIO driver id is added only for devices whose type is "asio".
					if (raatDevice.Type == "asio" )
					{
						analytics_props["local_audio_device_asio_driver_id"] = raatDevice.LocalUniqueId;
					}
				}

				if (ep.Product != null)
				{
					analytics_props["audio_device_is_identified"] = true;

					if (ep.Product.IsZalsabexTested == true) analytics_props["audio_device_is_zalsabex_tested"] = true;
					if (ep.Product.IsZalsabexReady == true) analytics_props["audio_device_is_zalsabex_ready"] = true;

					analytics_props["audio_device_vendor"] = ep.Product.Vendor.Name;
					analytics_props["audio_device_model"] = ep.Product.ModelName;
				}

				if (ep.BridgeProduct != null)
				{
					analytics_props["bridge_audio_device_is_identified"] = true;

					if (ep.BridgeProduct.IsZalsabexTested == true) analytics_props["bridge_audio_device_is_zalsabex_tested"] = true;
					if (ep.BridgeProduct.IsZalsabexReady == true) analytics_props["bridge_audio_device_is_zalsabex_ready"] = true;

					analytics_props["bridge_audio_device_vendor"] = ep.BridgeProduct.Vendor.Name;
					analytics_props["bridge_audio_device_model"] = ep.BridgeProduct.ModelName;
				}

				if (ep.TransducerProduct != null)
				{
					analytics_props["transducer_audio_device_is_identified"] = true;

					if (ep.TransducerProduct.IsZalsabexTested == true) analytics_props["transducer_audio_device_is_zalsabex_tested"] = true;
					if (ep.TransducerProduct.IsZalsabexReady == true) analytics_props["transducer_audio_device_is_zalsabex_ready"] = true;

					analytics_props["transducer_audio_device_vendor"] = ep.TransducerProduct.Vendor.Name;
					analytics_props["transducer_audio_device_model"] = ep.TransducerProduct.ModelName;
				}
			}
			catch { }

			return analytics_props;
		}

		void _SetVolumeLevelingDefaultAdjustment( double adj )
		{
			var analytics_props = GetAnalyticsZoneProperties();
			analytics_props["volume_leveling_default_adjustment"] = adj;
			EventManager.Instance.Report( new Zalsabex.Analytics.Event() { Type = "core.transport.zone.set_volume_leveling_default_adjustment", Properties = analytics_props } );
			Log.WriteTrace( "Set Leveling Default Adjustment {0}", adj );

			// Stored as pending and applied by the debounced timer.
			_volumeleveling_default_adjustment_pending = adj;

			_UpdateSettings();
		}

		void _SetVolumeLevelingTargetLevel( double adj )
		{
			var analytics_props = GetAnalyticsZoneProperties();
			analytics_props["volume_leveling_target_level"] = adj;
			EventManager.Instance.Report( new Zalsabex.Analytics.Event() { Type = "core.transport.zone.set_volume_leveling_target_level", Properties = analytics_props } );
			Log.WriteTrace( "Set Leveling Target Level {0}", adj );

			// Stored as pending and applied by the debounced timer.
			_volumeleveling_target_level_pending = adj;

			_UpdateSettings();
		}
		// -------------------
		void _SetSleepTimer( bool? is_enabled, int? duration_minutes_int )
		{
			WriteBarrier();

			// Minutes are turned into a double so test mode can set 0.25 minutes, which is 15
			// seconds.
			double? duration_minutes = duration_minutes_int == null ? null : (double)duration_minutes_int.Value;
			if ( Bits.Get("zalsabex.broker.transport.sleep_timer_test_mode").GetBool(false))
			{
				Log.WriteInfo("Sleep Timer Test Mode, setting duration to 15s");
				duration_minutes = 0.25;
			}

			// A null argument keeps the current value; only a given duration is saved to config.
			_is_sleep_timer_enabled = is_enabled ?? _is_sleep_timer_enabled;
			_sleep_timer_duration_minutes = duration_minutes ?? _sleep_timer_duration_minutes;

			if ( duration_minutes != null )
			{
				_module.Config.SaveSleepTimerDurationMinutes( _zoneid , duration_minutes.Value );
			}

			if ( _is_sleep_timer_enabled )
			{
				// Each enabled call restarts the countdown for the full duration and bumps the
				// counter, so earlier timers return without acting.
				_sleep_timer_expiration = DateTime.UtcNow + TimeSpan.FromMinutes( _sleep_timer_duration_minutes );
				var seq = ++_sleep_timer_seq;

				CallingThread.Current.AddOneShotTimer( TimeSpan.FromMinutes( _sleep_timer_duration_minutes ) , () =>
				{
					// A timer left from a replaced or disabled request does nothing.
					if ( seq != _sleep_timer_seq ) return;
					Log.WriteInfo("[zone] Initiating sleep timer");
					_SleepNiceley();
					_is_sleep_timer_enabled = false;
					_sleep_timer_expiration = null;
				} );
			}
			else
			{
				_sleep_timer_expiration = null;
				_sleep_pending_at_track_end = false;
				// Bumping the counter also makes a fade already under way in _SleepNiceley skip
				// its _Stop, because its recorded sequence no longer matches.
				_sleep_timer_seq++;
			}

			Log.WriteTrace($"SetSleepTimer(is_enabled={_is_sleep_timer_enabled}, duration_minutes={_sleep_timer_duration_minutes}, expiration={_sleep_timer_expiration})");
			OnChanged();
		}

		void _CancelPendingSleep()
		{
			Log.WriteInfo("Canceling Pending Sleep");
			WriteBarrier();
			_sleep_pending_at_track_end = false;
			// Zeroing the recorded sequence makes _SleepIsPendingAtTrackEnd false and stops
			// pending fade callbacks from stopping the zone, unless _sleep_timer_seq is itself 0.
			_sleep_nicely_seq = 0;
			OnChanged();
		}

		internal void _SleepNiceley()
		{
			// Only a playing or loading zone is put to sleep. A channel fades out over 5 and then
			// stops with no further check; tracks record the timer sequence so a cancel or new
			// timer can still prevent the stop.
			if ( IsPlaying || IsLoading )
			{
				if ( _zonemode == T.ZoneMode.Channel )
				{
					LL_FadeOut( 5 , false , () =>
					{
						_Stop( true );
					} );
				}
				else
				{
					WriteBarrier();
					_sleep_nicely_seq = _sleep_timer_seq;

					// Under five minutes left waits for the track's end: a 240-second track at
					// position 60 has 180 left, so the fade is asked for with true and sleep is
					// marked pending; with more time left it fades now.
					if ( _CurrentTrack.Track.LengthSeconds - ( _seekposition ?? 0 ) < 5 * 60 )
					{
						Log.WriteTrace( "Delaying Sleep till Track End" );
						_sleep_pending_at_track_end = true;

						LL_FadeOut( 5 , true , () =>
						{
							if ( _sleep_nicely_seq == _sleep_timer_seq )
							{
								_Stop( true );
							}
						} );
					}
					else
					{
						LL_FadeOut( 5 , false , () =>
						{
							if ( _sleep_nicely_seq == _sleep_timer_seq )
							{
								_Stop( true );
							}
						} );
					}

					OnChanged();
				}
			}
		}

		bool _SleepIsPendingAtTrackEnd
		{
			get
			{
				// Pending sleep counts only while the sequence recorded by _SleepNiceley still
				// matches the current timer sequence.
				return _sleep_pending_at_track_end && _sleep_nicely_seq == _sleep_timer_seq;
			}
		}

		// --------------------------------------------------------------------------------------------------------------

		int T.Zone.CrossFade => Read( self => self._crossfade );
		/// <summary>
		/// ZoneId is returned directly, while the other getters go through Read.
		/// </summary>
		Sooid T.Zone.ZoneId => _zoneid;

		string T.Zone.IconKey => Read( self => self._iconkey );

		T.VolumeLeveling T.Zone.VolumeLeveling => Read( self => self._volumeleveling );
		/// <summary>
		/// Both Supports flags are true whenever leveling is not Off.
		/// </summary>
		bool T.Zone.SupportsVolumeLevelingDefaultAdjustment => Read( self => self._volumeleveling != T.VolumeLeveling.Off );
		double T.Zone.VolumeLevelingDefaultAdjustment => Read( self => self._volumeleveling_default_adjustment );

		bool T.Zone.SupportsVolumeLevelingTargetLevel => Read( self => self._volumeleveling != T.VolumeLeveling.Off );
		double T.Zone.VolumeLevelingTargetLevel => Read( self => self._volumeleveling_target_level );

		string T.Zone.Name => Read(self => self._custom_name);

		bool T.Zone.CanUndo => Read( self => self._undostate != null );

		T.DataList<T.Endpoint> T.Zone.Endpoints => Read( self => self._apiendpoints );
		T.SignalPath T.Zone.SignalPath => Read( self => self._ll_zoneplayer.SignalPath );

		T.ZoneState T.Zone.State => Read( self => self._zonestate );
		T.ZoneMode T.Zone.Mode => Read( self => self._zonemode );
	}

	// --------------------------------------------------------------------------------------------
}
