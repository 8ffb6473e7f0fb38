/*
 * Serves the transport API's zone, output and queue requests against the broker's transport model.
 * Zone and output subscriptions share one reference count. The first subscriber hooks Changed
 * events on the zone and endpoint collections and on each object, and those handlers only mark
 * state dirty. OnThreadExit runs _UpdateSubscriptions, throttled to about once per 500 ms while
 * passes keep sending. Each pass diffs zones and outputs against a snapshot, keeps only real
 * changes by comparing JSON encodings with the last ones sent, sends messages, moves event
 * handlers, refreshes queue subscriptions and runs the actions queued by Delay, which many
 * commands use to send "Success" after that pass's change messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Eldelin;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.ZalsabexApi
{
	public partial class TransportService_2 : ApiService
	{
		private Zalsabex.Broker.Api.Broker _broker;

		/// <summary>
		/// Holds zone subscribers; its Subscribers get the zone "Changed", "WaveformChanged" and
		/// "LyricsChanged" messages.
		/// </summary>
		private ApiSubscriptionHelper _zone_subscriptions = new ApiSubscriptionHelper();

		/// <summary>
		/// Holds output subscribers; its Subscribers get the output "Changed" messages.
		/// </summary>
		private ApiSubscriptionHelper _output_subscriptions = new ApiSubscriptionHelper();

		private ApiSubscriptionHelper _queue_subscriptions = new ApiSubscriptionHelper();

		/// <summary>
		/// Active queue subscriptions, added by subscribe_queue and removed by unsubscribe_queue or
		/// when the client disconnects; each is refreshed at the end of an update pass that had
		/// dirty state.
		/// </summary>
		private List<QueueSubscription> _queue_subs = new List<QueueSubscription>();

		/// <summary>
		/// Snapshot of the zones whose Changed event is hooked; a pass diffs the current collection
		/// against it to find added and removed zones, then resets it.
		/// </summary>
		private List<Zone> _subscribed_zones = new List<Zone>();

		/// <summary>
		/// The same kind of snapshot for endpoints.
		/// </summary>
		private List<Endpoint> _subscribed_endpoints = new List<Endpoint>();

		/// <summary>
		/// Set when the zone or endpoint collection itself reports a change, which makes a pass run
		/// the diff even with no dirty objects.
		/// </summary>
		private bool _lists_dirty;

		/// <summary>
		/// Filled by the change handlers and cleared at the end of each pass; a zone can be listed
		/// more than once, and the Except calls in a pass collapse repeats.
		/// </summary>
		private List<Zone> _dirty_zones = new List<Zone>();

		private List<Endpoint> _dirty_endpoints = new List<Endpoint>();

		/// <summary>
		/// True while the one-shot throttle timer is pending; OnThreadExit runs no pass until it
		/// fires.
		/// </summary>
		private bool _timer_pending;

		/// <summary>
		/// The last JSON sent for each zone. A zone with no stored encoding yet counts as changed.
		/// </summary>
		private Dictionary<Zone, string> _last_zone_data = new Dictionary<Zone, string>();

		/// <summary>
		/// A separate baseline, so seek and queue-time changes are reported in zones_seek_changed
		/// without marking the zone itself changed.
		/// </summary>
		private Dictionary<Zone, string> _last_zone_seek_data = new Dictionary<Zone, string>();

		/// <summary>
		/// Baseline for the waveform JSON, checked apart from the zone JSON.
		/// </summary>
		private Dictionary<Zone, string> _last_zone_waveform_data = new Dictionary<Zone, string>();

		/// <summary>
		/// Baseline for the endpoint JSON, used by the Endpoint overload of _ActuallyChanged.
		/// </summary>
		private Dictionary<Endpoint, string> _last_endpoint_data = new Dictionary<Endpoint, string>();

		/// <summary>
		/// The track, or null, for which lyrics were last sent for each zone; UpdateLyrics sends
		/// again only when the track id differs.
		/// </summary>
		private Dictionary<Zone, TrackBase> _lyrics_cache = new Dictionary<Zone, TrackBase>();

		/// <summary>
		/// Actions run at the end of each _UpdateSubscriptions call, after that pass's change
		/// messages.
		/// </summary>
		private List<System.Action> _delay_actions = new List<System.Action>();

		/// <summary>
		/// Times passes for the 500 ms throttle; stopped means no pass has run yet or the last pass
		/// sent nothing.
		/// </summary>
		private Stopwatch _sub_sw = new Stopwatch();

		public TransportService_2(Zalsabex.Broker.Api.Broker broker)
		{
			_broker = broker;
			// One counter covers both helpers, so subscriptions are activated when the first of
			// either becomes active and deactivated only when both are inactive. For example:
			// zones activate (1, activate), outputs activate (2), zones deactivate (1), outputs
			// deactivate (0, deactivate).
			int refcnt = 0;
			_output_subscriptions.Activated += delegate
			{
				if (++refcnt == 1)
				{
					ActivateSubscriptions();
				}
			};
			_output_subscriptions.Deactivated += delegate
			{
				if (--refcnt == 0)
				{
					DeactivateSubscriptions();
				}
			};
			_zone_subscriptions.Activated += delegate
			{
				if (++refcnt == 1)
				{
					ActivateSubscriptions();
				}
			};
			_zone_subscriptions.Deactivated += delegate
			{
				if (--refcnt == 0)
				{
					DeactivateSubscriptions();
				}
			};
		}

		private void Delay(System.Action ac)
		{
			// Queued actions run after the change messages of the next _UpdateSubscriptions call,
			// whether or not that pass sends anything.
			_delay_actions.Add(ac);
		}

		/// <summary>
		/// Returns true when no encoding is stored yet or the stored one differs from the new one.
		/// The new encoding is stored either way, so a second call with no change in between
		/// returns false.
		/// </summary>
		private bool _ActuallyChanged(Endpoint ep)
		{
			string value = JSON.JsonEncode(EndpointToJson(ep), true, false);
			if (!_last_endpoint_data.TryGetValue(ep, out var current) || current != value)
			{
				_last_endpoint_data[ep] = value;
				return true;
			}
			_last_endpoint_data[ep] = value;
			return false;
		}

		private bool _ActuallyChanged(Zone zone)
		{
			// for_diff leaves out seek_position and queue_time_remaining, so a moving playback
			// position alone does not count as a zone change; _ActuallyChanged_Seek tracks those
			// values.
			string value = JSON.JsonEncode(ZoneToJson(zone, for_diff: true), true, false);
			if (!_last_zone_data.TryGetValue(zone, out var current) || current != value)
			{
				_last_zone_data[zone] = value;
				return true;
			}
			_last_zone_data[zone] = value;
			return false;
		}

		private bool _ActuallyChanged_Seek(Zone zone)
		{
			// Same store-and-compare steps as the zone overload, against the seek baseline.
			string value = JSON.JsonEncode(ZoneSeekToJson(zone), true, false);
			if (!_last_zone_seek_data.TryGetValue(zone, out var current) || current != value)
			{
				_last_zone_seek_data[zone] = value;
				return true;
			}
			_last_zone_seek_data[zone] = value;
			return false;
		}

		private bool _ActuallyChanged_Waveform(Zone zone)
		{
			// Same store-and-compare steps, against the waveform baseline.
			string value = JSON.JsonEncode(ZoneWaveformToJson(zone), true, false);
			if (!_last_zone_waveform_data.TryGetValue(zone, out var current) || current != value)
			{
				_last_zone_waveform_data[zone] = value;
				return true;
			}
			_last_zone_waveform_data[zone] = value;
			return false;
		}

		internal void OnThreadExit()
		{
			// A pass runs only when no timer is pending and either the stopwatch is stopped or at
			// least 500 ms have passed since the last pass started.
			if (!_timer_pending && (!_sub_sw.IsRunning || _sub_sw.ElapsedMilliseconds >= 500))
			{
				_sub_sw.Restart();
				if (_UpdateSubscriptions())
				{
					// If the pass sent something and took under 500 ms, a timer for the rest
					// blocks further passes; for example, a 120 ms pass gives a 380 ms timer. The
					// timer only clears the flag, so the next pass waits for a later OnThreadExit.
					long remainingMs = 500 - _sub_sw.ElapsedMilliseconds;
					if (remainingMs > 0)
					{
						_timer_pending = true;
						Zalsabex.CallingThread.Current.AddOneShotTimer(remainingMs, delegate
						{
							_timer_pending = false;
						});
					}
				}
				else
				{
					// A pass that sent nothing stops the stopwatch, so the next OnThreadExit may
					// run a pass at once.
					_sub_sw.Stop();
				}
			}
		}

		private bool _UpdateSubscriptions()
		{
			bool result = false;
			// When the flag is unset GetBool yields true, so passes run with or without zone
			// subscribers; with the flag false they run only while zones are subscribed.
			if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.roonapi_disable_update_transport_subscriptions_if_subscribed").GetBool(default_value: true) || _zone_subscriptions.IsSubscribed)
			{
				// With no dirty state the diff is skipped, but the delayed actions below still
				// run.
				if (_lists_dirty || _dirty_endpoints.Count > 0 || _dirty_zones.Count > 0)
				{
					// Zones and endpoints removed and added since the last pass.
					List<Zone> removedZones = _subscribed_zones.Except(_broker.Transport.Zones).ToList();
					List<Zone> addedZones = _broker.Transport.Zones.Except(_subscribed_zones).ToList();
					// An endpoint that has lost its zone counts as removed even while still in the
					// collection; the Union with the id comparer keeps each id once.
					List<Endpoint> removedEndpoints = _subscribed_endpoints.Except(_broker.Transport.Endpoints).Union(from x in _subscribed_endpoints
							where x.Zone == null
							select x, EndpointIdComparer.Instance)
						.ToList();
					// Endpoints without a zone are never added, as in GetOutputsList, since
					// EndpointToJson needs the zone.
					List<Endpoint> addedEndpoints = _broker.Transport.Endpoints.Except(_subscribed_endpoints).Where(x => x.Zone != null).ToList();
					// Except yields distinct zones, skipping by ZoneId those added or removed in
					// this pass; each remaining zone goes through _ActuallyChanged, which compares
					// with and then overwrites its stored baseline.
					List<Zone> changedZones = _dirty_zones.Except(addedZones, ZoneIdComparer.Instance).Except(removedZones, ZoneIdComparer.Instance).Where(x => _ActuallyChanged(x))
						.ToList();
					List<Endpoint> changedEndpoints = (from x in _dirty_endpoints.Except(addedEndpoints).Except(removedEndpoints)
							where x.Zone != null
							select x).Where(x => _ActuallyChanged(x))
						.ToList();
					// The seek and waveform lists use their own baselines, so one zone can be in
					// changedZones, seekChangedZones and waveformChangedZones at the same time.
					List<Zone> seekChangedZones = _dirty_zones.Except(addedZones, ZoneIdComparer.Instance).Except(removedZones, ZoneIdComparer.Instance).Where(x => _ActuallyChanged_Seek(x))
						.ToList();
					List<Zone> waveformChangedZones = _dirty_zones.Except(addedZones, ZoneIdComparer.Instance).Except(removedZones, ZoneIdComparer.Instance).Where(x => _ActuallyChanged_Waveform(x))
						.ToList();
					// A zone object that was replaced by one with the same ZoneId is reported as
					// changed rather than as removed plus added. Its Changed handler moves to the
					// new object, and the baseline is refreshed before the zone goes into changedZones.
					foreach (Zone added_zone in addedZones.ToList())
					{
						Zone zone = removedZones.FirstOrDefault((Zone x) => x.ZoneId == added_zone.ZoneId);
						if (zone != null)
						{
							removedZones.Remove(zone);
							addedZones.Remove(added_zone);
							zone.Changed -= new System.Action<Zone>(ev_zone_changed);
							added_zone.Changed += new System.Action<Zone>(ev_zone_changed);
							_ActuallyChanged(added_zone);
							changedZones.Add(added_zone);
						}
					}
					foreach (Endpoint added_endpoint in addedEndpoints.ToList())
					{
						// An endpoint replaced by an object with the same EndpointId is treated
						// like a replaced zone above.
						Endpoint replacedEndpoint = removedEndpoints.FirstOrDefault((Endpoint x) => x.EndpointId == added_endpoint.EndpointId);
						if (replacedEndpoint != null)
						{
							removedEndpoints.Remove(replacedEndpoint);
							addedEndpoints.Remove(added_endpoint);
							replacedEndpoint.Changed -= new System.Action<Endpoint>(ev_endpoint_changed);
							added_endpoint.Changed += new System.Action<Endpoint>(ev_endpoint_changed);
							_ActuallyChanged(added_endpoint);
							changedEndpoints.Add(added_endpoint);
						}
					}
					// Waveform changes alone do not produce this message; they are sent separately
					// below.
					if (addedZones.Count + removedZones.Count + changedZones.Count + seekChangedZones.Count > 0)
					{
						JDictionary changes = new JDictionary();
						if (addedZones.Count > 0)
						{
							changes["zones_added"] = new JList(addedZones.Select((Zone x) => ZoneToJson(x)));
						}
						if (changedZones.Count > 0)
						{
							changes["zones_changed"] = new JList(changedZones.Select((Zone x) => ZoneToJson(x)));
						}
						if (seekChangedZones.Count > 0)
						{
							changes["zones_seek_changed"] = new JList(seekChangedZones.Select((Zone x) => ZoneSeekToJson(x)));
						}
						if (removedZones.Count > 0)
						{
							changes["zones_removed"] = new JList(removedZones.Select((Zone x) => Sooid.Encode(x.ZoneId)));
						}
						result = true;
						foreach (ApiRequestContext subscriber in _zone_subscriptions.Subscribers)
						{
							// The third argument is false when only seek data changed, unlike the
							// log: true passed in the other sends.
							subscriber.Continue("Changed", changes, addedZones.Count + removedZones.Count + changedZones.Count > 0);
						}
					}
					// Waveform updates go only to subscribers whose client has the display_zone
					// entitlement.
					foreach (Zone waveformZone in waveformChangedZones)
					{
						JDictionary jDictionary = ZoneWaveformToJson(waveformZone);
						foreach (ApiRequestContext subscriber2 in _zone_subscriptions.Subscribers)
						{
							if (subscriber2.Client.Entitlements.Contains("display_zone"))
							{
								result = true;
								subscriber2.Continue("WaveformChanged", jDictionary, log: true);
							}
						}
					}
					// Every dirty zone gets a lyrics check; UpdateLyrics updates its cache before
					// sending, so a zone listed twice sends at most once per track change.
					foreach (Zone dirtyZone in _dirty_zones)
					{
						UpdateLyrics(dirtyZone, _zone_subscriptions.Subscribers);
					}
					// Output changes go to the output subscribers, built the same way as the zone
					// message.
					if (removedEndpoints.Count + addedEndpoints.Count + changedEndpoints.Count > 0)
					{
						JDictionary outputChanges = new JDictionary();
						if (addedEndpoints.Count > 0)
						{
							outputChanges["outputs_added"] = new JList(addedEndpoints.Select((Endpoint x) => EndpointToJson(x)));
						}
						if (changedEndpoints.Count > 0)
						{
							outputChanges["outputs_changed"] = new JList(changedEndpoints.Select((Endpoint x) => EndpointToJson(x)));
						}
						if (removedEndpoints.Count > 0)
						{
							outputChanges["outputs_removed"] = new JList(removedEndpoints.Select((Endpoint x) => Sooid.Encode(x.EndpointId)));
						}
						result = true;
						foreach (ApiRequestContext subscriber3 in _output_subscriptions.Subscribers)
						{
							subscriber3.Continue("Changed", outputChanges, log: true);
						}
					}
					// Handler moves happen after sending, and removedZones and addedZones no longer hold
					// zones that were matched by id above.
					foreach (Zone removedZone in removedZones)
					{
						removedZone.Changed -= new System.Action<Zone>(ev_zone_changed);
					}
					foreach (Zone addedZone in addedZones)
					{
						addedZone.Changed += new System.Action<Zone>(ev_zone_changed);
					}
					foreach (Endpoint removedEndpoint in removedEndpoints)
					{
						removedEndpoint.Changed -= new System.Action<Endpoint>(ev_endpoint_changed);
					}
					foreach (Endpoint addedEndpoint in addedEndpoints)
					{
						addedEndpoint.Changed += new System.Action<Endpoint>(ev_endpoint_changed);
					}
					// The snapshots are reset to the current collections and the dirty state is
					// cleared, so the next pass diffs from here.
					_subscribed_zones.Replace(_broker.Transport.Zones);
					_dirty_zones.Clear();
					_subscribed_endpoints.Replace(_broker.Transport.Endpoints);
					_dirty_endpoints.Clear();
					_lists_dirty = false;
					// Queue subscriptions look up their zone again by id, which picks up a
					// replaced zone object.
					foreach (QueueSubscription queue_sub in _queue_subs)
					{
						queue_sub.Update(_broker);
					}
				}
			}
			// The list is copied and cleared first, so actions queued while these run wait for the
			// next pass.
			List<System.Action> delayedActions = _delay_actions.ToList();
			_delay_actions.Clear();
			foreach (System.Action delayedAction in delayedActions)
			{
				delayedAction();
			}
			// True when any message was sent; OnThreadExit uses it to keep the throttle running.
			return result;
		}

		private void UpdateLyrics(Zone zone, IEnumerable<ApiRequestContext> subs, bool force = false)
		{
			// Only Track mode has a lyrics track: the current track of NowPlaying, or null when
			// none is current.
			TrackBase trackBase = ((zone.Mode != ZoneMode.Track) ? null : zone.NowPlaying?.Tracks.FirstOrDefault((TransportTrack x) => x.IsCurrent)?.Track);
			// Lyrics are sent when the zone has no cache entry, its track id changed, or force is
			// set; the cache is updated before the lookup, so a repeat call for the same track
			// sends nothing.
			if (!_lyrics_cache.TryGetValue(zone, out var value) || (value?.TrackId != trackBase?.TrackId) || force)
			{
				_lyrics_cache[zone] = trackBase;
				// With no track, display_zone subscribers get "LyricsChanged" with a null lrc and
				// no key.
				if (trackBase == null)
				{
					{
						foreach (ApiRequestContext sub in subs)
						{
							if (sub.Client.Entitlements.Contains("display_zone"))
							{
								ApiRequestContext obj = sub;
								string name = "LyricsChanged";
								JDictionary jDictionary = new JDictionary();
								jDictionary.Add("zone_id", Sooid.Encode(zone.ZoneId));
								jDictionary.Add("lrc", null);
								obj.Continue(name, jDictionary, log: true);
							}
						}
						return;
					}
				}
				_broker.Library.GetLyrics(trackBase, delegate(Base.Result<Lyrics> result)
				{
					// A failed lookup sends null for both key and lrc.
					string lRC = (result.IsSuccess ? result.Value.LRC : null);
					string key = (result.IsSuccess ? result.Value.LyricsSooid?.Encode() : null);
					foreach (ApiRequestContext sub2 in subs)
					{
						if (sub2.Client.Entitlements.Contains("display_zone"))
						{
							ApiRequestContext obj2 = sub2;
							string name2 = "LyricsChanged";
							JDictionary jDictionary2 = new JDictionary();
							jDictionary2.Add("zone_id", Sooid.Encode(zone.ZoneId));
							jDictionary2.Add("key", key);
							jDictionary2.Add("lrc", lRC);
							obj2.Continue(name2, jDictionary2, log: true);
						}
					}
				});
			}
		}

		private void ev_zones_endpoints_changed(IDataSource a)
		{
			_lists_dirty = true;
		}

		private void ev_zone_changed(Zone zone)
		{
			_dirty_zones.Add(zone);
		}

		private void ev_endpoint_changed(Endpoint endpoint)
		{
			_dirty_endpoints.Add(endpoint);
			// An endpoint change also marks its zone dirty, because the zone JSON embeds its
			// outputs.
			if (endpoint.Zone != null)
			{
				_dirty_zones.Add(endpoint.Zone);
			}
		}

		public IList<string> ServiceIds => new string[1] { "com.roonlabs.transport:2" };

		public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
		{
			// Each request name maps to one handler; any other name completes with
			// "InvalidRequest".
			switch (reqname)
			{
			case "get_zones":
				req_get_zones(rcx, request);
				break;
			case "subscribe_zones":
				req_subscribe_zones(rcx, request);
				break;
			case "unsubscribe_zones":
				req_unsubscribe_zones(rcx, request);
				break;
			case "get_outputs":
				req_get_outputs(rcx, request);
				break;
			case "subscribe_outputs":
				req_subscribe_outputs(rcx, request);
				break;
			case "unsubscribe_outputs":
				req_unsubscribe_outputs(rcx, request);
				break;
			case "transfer_zone":
				req_transfer_zone(rcx, request);
				break;
			case "group_outputs":
				req_group_outputs(rcx, request);
				break;
			case "ungroup_outputs":
				req_ungroup_outputs(rcx, request);
				break;
			case "control":
				req_control(rcx, request);
				break;
			case "seek":
				req_seek(rcx, request);
				break;
			case "change_settings":
				req_change_settings(rcx, request);
				break;
			case "change_volume":
				req_change_volume(rcx, request);
				break;
			case "change_volume_limits":
				req_change_volume_limits(rcx, request);
				break;
			case "change_name":
				req_change_name(rcx, request);
				break;
			case "mute":
				req_mute(rcx, request);
				break;
			case "pause_all":
				req_pause_all(rcx, request);
				break;
			case "mute_all":
				req_mute_all(rcx, request);
				break;
			case "standby":
				req_standby(rcx, request);
				break;
			case "convenience_switch":
				req_convenience_switch(rcx, request);
				break;
			case "toggle_standby":
				req_toggle_standby(rcx, request);
				break;
			case "subscribe_queue":
				req_subscribe_queue(rcx, request);
				break;
			case "unsubscribe_queue":
				req_unsubscribe_queue(rcx, request);
				break;
			case "play_from_here":
				req_play_from_here(rcx, request);
				break;
			case "report_lrc_viewed":
				req_report_lrc_viewed(rcx, request);
				break;
			default:
				rcx.Complete("InvalidRequest");
				break;
			}
		}

		private void req_report_lrc_viewed(ApiRequestContext rcx, JDictionary request)
		{
			// Clients without the display_zone entitlement get "Unauthorized"; with it the reply
			// is "Success" whether or not a key was given, and an event is reported only for a
			// given key.
			if (rcx.Client.Entitlements.Contains("display_zone"))
			{
				string optString = request.GetOptString("key");
				if (optString != null)
				{
					EventManager.Instance.Report(new Event
					{
						Type = "metering.lyrics.lyrics_opened",
						Properties = { 
						{
							"lyrics_id",
							Sooid.Decode(optString).ToString()
						} }
					});
				}
				rcx.Complete("Success");
			}
			else
			{
				rcx.Complete("Unauthorized");
			}
		}

		private int? GetQueueLengthSecondsRemaining(Zone zone)
		{
			// Remaining queue time minus the seek position, with a null seek counted as 0; null
			// when the queue reports no remaining time. For example, 600 seconds remaining and a
			// seek of 45 give 555.
			return zone.Queue.LengthSecondsRemaining - zone.SeekPosition.GetValueOrDefault();
		}

		private JDictionary ZoneWaveformToJson(Zone zone)
		{
			JDictionary jDictionary = new JDictionary();
			jDictionary["zone_id"] = Sooid.Encode(zone.ZoneId);
			ZoneWaveformJson.AppendWaveform(jDictionary, zone.WaveformData);
			return jDictionary;
		}

		private JDictionary ZoneSeekToJson(Zone zone)
		{
			JDictionary jDictionary = new JDictionary();
			jDictionary["zone_id"] = Sooid.Encode(zone.ZoneId);
			jDictionary["queue_time_remaining"] = GetQueueLengthSecondsRemaining(zone);
			// seek_position is left out for zones with nothing playing, unless the mode is Channel
			// or an audio input.
			if (zone.Mode == ZoneMode.Channel || zone.NowPlaying != null || zone.Mode == ZoneMode.AudioInputTrack || zone.Mode == ZoneMode.AudioInputChannel)
			{
				jDictionary["seek_position"] = zone.SeekPosition;
			}
			return jDictionary;
		}

		private JDictionary ZoneToJson(Zone zone, bool for_diff = false)
		{
			JDictionary jDictionary = new JDictionary();
			// Only available endpoints are listed and counted.
			List<Endpoint> list = zone.Endpoints.Where((Endpoint x) => x.IsAvailable).ToList();
			jDictionary["zone_id"] = Sooid.Encode(zone.ZoneId);
			// The name is the zone's own, else the first named available endpoint, else "Unnamed",
			// plus " + n" for the other available endpoints. For example, three available
			// endpoints, no zone name and a first name of "Kitchen" give "Kitchen + 2".
			jDictionary["display_name"] = (zone.Name ?? list.Where((Endpoint x) => x.Name != null).Select((Endpoint x) => x.Name).FirstOrDefault() ?? "Unnamed") + ((list.Count > 1) ? (" + " + (list.Count - 1)) : "");
			jDictionary["outputs"] = new JList(list.Select((Endpoint x) => EndpointToJson(x)));
			jDictionary["state"] = zone.State.ToString().ToLowerInvariant();
			jDictionary["is_next_allowed"] = zone.IsNextAllowed;
			jDictionary["is_previous_allowed"] = zone.IsPreviousAllowed;
			// In Channel mode pause is also offered while playing or loading, whatever
			// IsPauseAllowed says.
			jDictionary["is_pause_allowed"] = zone.IsPauseAllowed || (zone.Mode == ZoneMode.Channel && (zone.State == ZoneState.Playing || zone.State == ZoneState.Loading));
			jDictionary["is_play_allowed"] = zone.IsPlayAllowed;
			jDictionary["is_seek_allowed"] = zone.IsSeekAllowed;
			// Items from the current one to the end; for example, 10 items with the current one at
			// index 3 give 7, and no current item gives 0.
			jDictionary["queue_items_remaining"] = zone.Queue.CurrentItemIndex.HasValue ? (zone.Queue.Count - zone.Queue.CurrentItemIndex.Value) : 0;
			// Left out of the diff encoding so that it only changes the seek baseline.
			if (!for_diff)
			{
				jDictionary["queue_time_remaining"] = GetQueueLengthSecondsRemaining(zone);
			}
			JDictionary jDictionary2 = new JDictionary();
			jDictionary["settings"] = jDictionary2;
			switch (zone.Loop)
			{
			case Zalsabex.Broker.Api.LoopMode.Loop:
				jDictionary2["loop"] = "loop";
				break;
			case Zalsabex.Broker.Api.LoopMode.LoopOne:
				jDictionary2["loop"] = "loop_one";
				break;
			default:
				jDictionary2["loop"] = "disabled";
				break;
			}
			jDictionary2["shuffle"] = zone.Shuffle;
			jDictionary2["auto_radio"] = zone.AutoSwim;
			// The cast needs the zone to be a Zalsabex.Broker.Transport.Zone at run time; any
			// other type throws.
			Zalsabex.Broker.Transport.ZoneStatus lastStatus = ((Zalsabex.Broker.Transport.Zone)zone).LastStatus;
			// now_playing appears only when the last status has now-playing data and one branch
			// applies, tested in the order channel, audio input, queue.
			if (lastStatus != null && lastStatus.NowPlaying != null)
			{
				JDictionary jDictionary3 = null;
				if (zone.Mode == ZoneMode.Channel)
				{
					jDictionary3 = new JDictionary();
					jDictionary["now_playing"] = jDictionary3;
					if (!for_diff)
					{
						jDictionary3["seek_position"] = zone.SeekPosition;
					}
					if (zone.Channel.NowPlaying != null && zone.Channel.NowPlaying.LengthSeconds.HasValue)
					{
						jDictionary3["length"] = zone.Channel.NowPlaying.LengthSeconds.Value;
					}
				}
				else if (zone.AudioInput != null)
				{
					jDictionary3 = new JDictionary();
					jDictionary["now_playing"] = jDictionary3;
					if (!for_diff)
					{
						jDictionary3["seek_position"] = zone.SeekPosition;
					}
					if (zone.AudioInput.LengthSeconds.HasValue)
					{
						jDictionary3["length"] = zone.AudioInput.LengthSeconds;
					}
				}
				else if (zone.NowPlaying != null)
				{
					jDictionary3 = new JDictionary();
					jDictionary["now_playing"] = jDictionary3;
					if (!for_diff)
					{
						jDictionary3["seek_position"] = zone.SeekPosition;
					}
					TransportTrack transportTrack = zone.NowPlaying.Tracks.Where((TransportTrack x) => x.IsCurrent).FirstOrDefault();
					if (transportTrack != null)
					{
						jDictionary3["length"] = transportTrack.Track.LengthSeconds;
					}
				}
				// In every branch the text lines and images come from the last status.
				if (jDictionary3 != null)
				{
					jDictionary3["one_line"] = new JDictionary { 
					{
						"line1",
						ApiUtils.EllipsizeIfNeeded(lastStatus.NowPlaying.OneLine, 256)
					} };
					jDictionary3["two_line"] = new JDictionary
					{
						{
							"line1",
							ApiUtils.EllipsizeIfNeeded(lastStatus.NowPlaying.TwoLineTitle, 256)
						},
						{
							"line2",
							ApiUtils.EllipsizeIfNeeded(lastStatus.NowPlaying.TwoLineSubtitle, 256)
						}
					};
					jDictionary3["three_line"] = new JDictionary
					{
						{
							"line1",
							ApiUtils.EllipsizeIfNeeded(lastStatus.NowPlaying.ThreeLineTitle, 256)
						},
						{
							"line2",
							ApiUtils.EllipsizeIfNeeded(lastStatus.NowPlaying.ThreeLineSubtitle, 256)
						},
						{
							"line3",
							ApiUtils.EllipsizeIfNeeded(lastStatus.NowPlaying.ThreeLineSubsubtitle, 256)
						}
					};
					if (lastStatus.NowPlaying.Image != null)
					{
						jDictionary3["image_key"] = ApiUtils.ToApiImageKey(lastStatus.NowPlaying.Image);
					}
					if (lastStatus.NowPlaying.ArtistImages.Count > 0)
					{
						// Repeated artist images are sent once.
						jDictionary3["artist_image_keys"] = new JList(lastStatus.NowPlaying.ArtistImages.Distinct().Select((Zalsabex.Broker.Api.Image x) => ApiUtils.ToApiImageKey(x)));
					}
				}
			}
			return jDictionary;
		}

		private JDictionary EndpointToJson(Endpoint ep)
		{
			JDictionary jDictionary = new JDictionary();
			jDictionary["output_id"] = Sooid.Encode(ep.EndpointId);
			// ep.Zone is dereferenced here, so it must be set; the output lists and update passes
			// drop endpoints without a zone before calling this.
			jDictionary["zone_id"] = Sooid.Encode(ep.Zone.ZoneId);
			jDictionary["can_group_with_output_ids"] = new JList(ep.LinkCandidates.Select((Endpoint x) => Sooid.Encode(x.EndpointId)));
			jDictionary["display_name"] = ep.Name ?? "Unnamed";
			// None, Fixed and TemporarilyUnavailable outputs get no volume object at all.
			if (ep.VolumeControlType != Zalsabex.Broker.Api.VolumeControlType.None && ep.VolumeControlType != Zalsabex.Broker.Api.VolumeControlType.Fixed && ep.VolumeControlType != Zalsabex.Broker.Api.VolumeControlType.TemporarilyUnavailable)
			{
				JDictionary jDictionary2 = new JDictionary();
				// DigitalAttenuationDb maps to "db", Incremental to "incremental", and every other
				// type that reaches here to "number".
				switch (ep.VolumeControlType)
				{
				case Zalsabex.Broker.Api.VolumeControlType.DigitalAttenuationDb:
					jDictionary2["type"] = "db";
					break;
				case Zalsabex.Broker.Api.VolumeControlType.Incremental:
					jDictionary2["type"] = "incremental";
					break;
				default:
					jDictionary2["type"] = "number";
					break;
				}
				// Incremental volume has no range, value, step or mute state in the JSON.
				if (ep.VolumeControlType != Zalsabex.Broker.Api.VolumeControlType.Incremental)
				{
					jDictionary2["min"] = ep.MinVolumeDouble;
					jDictionary2["max"] = ep.MaxVolumeDouble;
					jDictionary2["value"] = ep.VolumeDouble;
					jDictionary2["step"] = ep.VolumeStepDouble;
					jDictionary2["is_muted"] = ep.IsMuted;
				}
				// Limits are included only when the endpoint supports them.
				if (ep.SupportsVolumeLimits)
				{
					jDictionary2["hard_limit_min"] = ep.VolumeHardLimitMin;
					jDictionary2["hard_limit_max"] = ep.VolumeHardLimitMax;
					jDictionary2["soft_limit"] = ep.VolumeSoftLimit;
				}
				jDictionary["volume"] = jDictionary2;
			}
			JList jList = new JList();
			foreach (SourceControl sourceControl in ep.SourceControls)
			{
				JDictionary jDictionary3 = new JDictionary();
				jDictionary3.Add("control_key", sourceControl.ControlKey);
				jDictionary3.Add("display_name", sourceControl.DisplayName);
				jDictionary3.Add("supports_standby", sourceControl.SupportsStandby);
				jDictionary3.Add("status", sourceControl.Status.ToString().ToLowerInvariant());
				JDictionary jDictionary4 = jDictionary3;
				jList.Add(jDictionary4);
				// Set inside the loop, so source_controls is absent when the endpoint has no
				// source controls.
				jDictionary["source_controls"] = jList;
			}
			return jDictionary;
		}

		private JList GetZonesList()
		{
			JList jList = new JList();
			foreach (Zone zone in _broker.Transport.Zones)
			{
				jList.Add(ZoneToJson(zone));
			}
			return jList;
		}

		private JList GetOutputsList()
		{
			JList jList = new JList();
			// Endpoints without a zone are left out.
			foreach (Endpoint endpoint in _broker.Transport.Endpoints.Where(x => x.Zone != null))
			{
				jList.Add(EndpointToJson(endpoint));
			}
			return jList;
		}

		private Zone FindZone(string zone_or_endpoint_id)
		{
			Sooid sooid = default;
			if (!Sooid.TryDecode(zone_or_endpoint_id, out sooid))
			{
				return null;
			}
			// A decoded type of 23 is looked up among endpoint ids and yields that endpoint's
			// zone, and 22 is looked up among zone ids; any other type, or a string that does not
			// decode, gives null.
			if (sooid.Type == 23)
			{
				return _broker.Transport.Endpoints.FirstOrDefault((Endpoint x) => x.EndpointId == sooid)?.Zone;
			}
			if (sooid.Type == 22)
			{
				return _broker.Transport.Zones.FirstOrDefault((Zone x) => x.ZoneId == sooid);
			}
			return null;
		}

		private Endpoint FindEndpoint(string endpoint_id)
		{
			Sooid endpoint_sooid = default;
			if (!Sooid.TryDecode(endpoint_id, out endpoint_sooid))
			{
				return null;
			}
			// null when the id does not decode or matches no endpoint.
			return _broker.Transport.Endpoints.FirstOrDefault((Endpoint x) => x.EndpointId == endpoint_sooid);
		}

		private void req_get_zones(ApiRequestContext rcx, JDictionary request)
		{
			rcx.Complete("Success", new JDictionary { 
			{
				"zones",
				GetZonesList()
			} });
		}

		private void req_subscribe_zones(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			_zone_subscriptions.Subscribe(rcx, request);
			// The full zone list goes out right after the subscriber is registered, as the
			// starting point for later "Changed" messages.
			rcx.Continue("Subscribed", new JDictionary { 
			{
				"zones",
				GetZonesList()
			} }, log: true);
			// Clients with display_zone also get each zone's waveform and lyrics; force makes
			// UpdateLyrics send even when its cache already holds the track, because this
			// subscriber has not seen it.
			if (rcx.Client.Entitlements.Contains("display_zone"))
			{
				{
					foreach (Zone item in _broker.Transport.Zones)
					{
						JDictionary jDictionary = ZoneWaveformToJson(item);
						rcx.Continue("WaveformChanged", jDictionary, log: true);
						UpdateLyrics(item, new ApiRequestContext[1] { rcx }, force: true);
					}
					return;
				}
			}
		}

		private void req_unsubscribe_zones(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			_zone_subscriptions.Unsubscribe(rcx, request);
		}

		private void req_get_outputs(ApiRequestContext rcx, JDictionary request)
		{
			rcx.Complete("Success", new JDictionary { 
			{
				"outputs",
				GetOutputsList()
			} });
		}

		private void req_subscribe_outputs(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			_output_subscriptions.Subscribe(rcx, request);
			rcx.Continue("Subscribed", new JDictionary { 
			{
				"outputs",
				GetOutputsList()
			} }, log: true);
		}

		private void req_unsubscribe_outputs(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			_output_subscriptions.Unsubscribe(rcx, request);
		}

		private void req_transfer_zone(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			// Either id may name a zone or an output; an output resolves to its zone.
			Zone zone = FindZone(request.GetString("from_zone_or_output_id"));
			Zone newzone = FindZone(request.GetString("to_zone_or_output_id"));
			if (zone == null || newzone == null)
			{
				rcx.Complete("ZoneNotFound");
			}
			else
			{
				_broker.Transport.Transfer(zone, newzone, delegate(Base.Result result)
				{
					// Success waits for the next pass; failures reply at once.
					if (result.IsSuccess)
					{
						Delay(delegate
						{
							rcx.Complete("Success");
						});
					}
					else if (result.Status == Base.Status.NotFound)
					{
						rcx.Complete("ZoneNotFound");
					}
					else
					{
						rcx.Complete("UnexpectedError", new JDictionary { 
						{
							"info",
							result.ToString()
						} });
					}
				});
			}
		}

		private void req_group_outputs(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			List<Endpoint> list = new List<Endpoint>();
			foreach (string stringList in request.GetStringList("output_ids"))
			{
				// Any id that does not resolve ends the request with "OutputNotFound" before
				// anything changes.
				Endpoint endpoint = FindEndpoint(stringList);
				if (endpoint == null)
				{
					rcx.Complete("OutputNotFound");
					return;
				}
				list.Add(endpoint);
			}
			// An empty id list succeeds without touching the transport.
			if (list.Count == 0)
			{
				rcx.Complete("Success");
				return;
			}
			// The outputs are linked into the zone of the first listed output.
			_broker.Transport.LinkEndpoints(list[0].Zone, list, delegate(Base.Result result)
			{
				if (result.Status == Base.Status.Success)
				{
					Delay(delegate
					{
						rcx.Complete("Success");
					});
				}
				else if (result.Status == Base.Status.NotSupported)
				{
					rcx.Complete("NotSupported");
				}
				else
				{
					rcx.Complete("UnexpectedError", new JDictionary { 
					{
						"message",
						result.ToString()
					} });
				}
			});
		}

		private void req_ungroup_outputs(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			List<Endpoint> list = new List<Endpoint>();
			foreach (string stringList in request.GetStringList("output_ids"))
			{
				Endpoint endpoint = FindEndpoint(stringList);
				if (endpoint == null)
				{
					rcx.Complete("OutputNotFound");
					return;
				}
				list.Add(endpoint);
			}
			// Unlike grouping, an empty list is still passed to UnlinkEndpoints.
			_broker.Transport.UnlinkEndpoints(list, delegate(Base.Result result)
			{
				if (result.Status == Base.Status.Success)
				{
					Delay(delegate
					{
						rcx.Complete("Success");
					});
				}
				else
				{
					rcx.Complete("UnexpectedError", new JDictionary { 
					{
						"message",
						result.ToString()
					} });
				}
			});
		}

		private void req_pause_all(ApiRequestContext rcx, JDictionary request)
		{
			// Every zone is paused, and the reply waits for the next pass.
			foreach (Zone zone in _broker.Transport.Zones)
			{
				zone.Pause();
			}
			Delay(delegate
			{
				rcx.Complete("Success");
			});
		}

		private void req_standby(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Endpoint endpoint = FindEndpoint(request.GetString("output_id"));
			if (endpoint == null)
			{
				rcx.Complete("OutputNotFound");
				return;
			}
			string optString = request.GetOptString("control_key");
			// Without a control_key, standby applies to the whole endpoint if any of its source
			// controls supports it.
			if (optString == null)
			{
				if (endpoint.SourceControls.Any((SourceControl x) => x.SupportsStandby))
				{
					endpoint.Standby();
					Delay(delegate
					{
						rcx.Complete("Success");
					});
				}
				else
				{
					rcx.Complete("NotSupported");
				}
				return;
			}
			// With a control_key, the first control with that key decides; a key that matches none
			// gives "SourceControlNotFound".
			foreach (SourceControl sourceControl in endpoint.SourceControls)
			{
				if (!(sourceControl.ControlKey == optString))
				{
					continue;
				}
				if (sourceControl.SupportsStandby)
				{
					sourceControl.Standby();
					Delay(delegate
					{
						rcx.Complete("Success");
					});
				}
				else
				{
					rcx.Complete("NotSupported");
				}
				return;
			}
			rcx.Complete("SourceControlNotFound");
		}

		private void req_toggle_standby(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Endpoint endpoint = FindEndpoint(request.GetString("output_id"));
			if (endpoint == null)
			{
				rcx.Complete("OutputNotFound");
				return;
			}
			// Here control_key is read with GetString, not as an optional value.
			string @string = request.GetString("control_key");
			foreach (SourceControl sourceControl in endpoint.SourceControls)
			{
				if (!(sourceControl.ControlKey == @string))
				{
					continue;
				}
				if (sourceControl.SupportsStandby)
				{
					sourceControl.ToggleStandby();
					Delay(delegate
					{
						rcx.Complete("Success");
					});
				}
				else
				{
					rcx.Complete("NotSupported");
				}
				return;
			}
			rcx.Complete("SourceControlNotFound");
		}

		private void req_convenience_switch(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Endpoint endpoint = FindEndpoint(request.GetString("output_id"));
			if (endpoint == null)
			{
				rcx.Complete("OutputNotFound");
				return;
			}
			string optString = request.GetOptString("control_key");
			// Without a control_key the endpoint's own convenience switch runs; a failure replies
			// "Failed" at once.
			if (optString == null)
			{
				endpoint.ConvenienceSwitch(delegate(Base.Result result)
				{
					if (result.IsSuccess)
					{
						Delay(delegate
						{
							rcx.Complete("Success");
						});
					}
					else
					{
						rcx.Complete("Failed");
					}
				});
				return;
			}
			foreach (SourceControl sourceControl in endpoint.SourceControls)
			{
				if (sourceControl.ControlKey == optString)
				{
					sourceControl.ConvenienceSwitch(delegate(Base.Result result)
					{
						if (result.IsSuccess)
						{
							Delay(delegate
							{
								rcx.Complete("Success");
							});
						}
						else
						{
							rcx.Complete("Failed");
						}
					});
					return;
				}
			}
			rcx.Complete("SourceControlNotFound");
		}

		private void req_mute_all(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			string @string = request.GetString("how");
			switch (@string)
			{
			case "mute":
				// Only available endpoints are muted or unmuted; any other value of how gives
				// "InvalidHow".
				foreach (Endpoint endpoint in _broker.Transport.Endpoints)
				{
					if (endpoint.IsAvailable)
					{
						endpoint.SetMute(mute: true);
					}
				}
				Delay(delegate
				{
					rcx.Complete("Success");
				});
				break;
			case "unmute":
				foreach (Endpoint endpoint2 in _broker.Transport.Endpoints)
				{
					if (endpoint2.IsAvailable)
					{
						endpoint2.SetMute(mute: false);
					}
				}
				rcx.Complete("Success");
				break;
			default:
				rcx.Complete("InvalidHow");
				break;
			}
		}

		private void req_mute(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Endpoint endpoint = FindEndpoint(request.GetString("output_id"));
			if (endpoint == null)
			{
				rcx.Complete("OutputNotFound");
				return;
			}
			string @string = request.GetString("how");
			string text = @string;
			// mute and unmute set the state and toggle flips it, each replying after the next
			// pass; any other value gives "InvalidHow".
			if (!(text == "mute"))
			{
				if (text == "unmute")
				{
					endpoint.SetMute(mute: false);
					Delay(delegate
					{
						rcx.Complete("Success");
					});
					return;
				}
				if (text == "toggle")
				{
					endpoint.ToggleMute();
					Delay(delegate
					{
						rcx.Complete("Success");
					});
					return;
				}
			}
			else
			{
				endpoint.SetMute(mute: true);
				Delay(delegate
				{
					rcx.Complete("Success");
				});
				return;
			}
			rcx.Complete("InvalidHow");
		}

		private void req_change_name(ApiRequestContext rcx, JDictionary request)
		{
			// A name that is empty after trimming is passed on as null.
			string text = request.GetOptString("name")?.Trim();
			if (text == "")
			{
				text = null;
			}
			string @string = request.GetString("zone_or_output_id");
			Sooid item = default;
			if (Sooid.TryDecode(@string, out item))
			{
				// The decoded type chooses between zone and output, so a missing object gets the
				// matching not-found reply; an id that does not decode, or of another type, gives
				// "InvalidRequest".
				if (item.Type == 22)
				{
					Zone zone = FindZone(@string);
					if (zone != null)
					{
						zone.SetName(text);
						rcx.Complete("Success");
						return;
					}
					rcx.Complete("ZoneNotFound");
					return;
				}
				if (item.Type == 23)
				{
					Endpoint endpoint = FindEndpoint(@string);
					if (endpoint != null)
					{
						endpoint.SetName(text);
						rcx.Complete("Success");
						return;
					}
					rcx.Complete("OutputNotFound");
					return;
				}
			}
			rcx.Complete("InvalidRequest");
		}

		private void req_change_volume_limits(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Endpoint endpoint = FindEndpoint(request.GetString("output_id"));
			if (endpoint == null)
			{
				rcx.Complete("OutputNotFound");
				return;
			}
			double? optDouble = request.GetOptDouble("hard_limit_min");
			double? optDouble2 = request.GetOptDouble("hard_limit_max");
			double? optDouble3 = request.GetOptDouble("soft_limit");
			// Each limit is optional and passed as null when absent; the reply is the result
			// status itself.
			endpoint.SetVolumeLimits(optDouble, optDouble2, optDouble3, delegate(Base.Result result)
			{
				rcx.Complete((string)result.Status);
			});
		}

		private void req_change_volume(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Endpoint endpoint = FindEndpoint(request.GetString("output_id"));
			if (endpoint == null)
			{
				rcx.Complete("OutputNotFound");
				return;
			}
			string @string = request.GetString("how");
			string text = @string;
			// absolute sets the value and relative adds it; each replies with the result status
			// after the next pass, and any other how gives "InvalidHow".
			if (!(text == "absolute"))
			{
				switch (text)
				{
				case "relative":
					endpoint.IncrementVolumeDouble(request.GetDouble("value"), delegate(Base.Result result)
					{
						Delay(delegate
						{
							rcx.Complete(result.Status.ToString());
						});
					});
					return;
				case "relative_step":
					// The value counts volume steps; for example, 2 with a step of 0.5 raises the
					// volume by 1.0.
					endpoint.IncrementVolumeDouble(request.GetDouble("value") * endpoint.VolumeStepDouble, delegate(Base.Result result)
					{
						Delay(delegate
						{
							rcx.Complete(result.Status.ToString());
						});
					});
					return;
				}
			}
			else
			{
				endpoint.SetVolumeDouble(request.GetDouble("value"), delegate(Base.Result result)
				{
					Delay(delegate
					{
						rcx.Complete(result.Status.ToString());
					});
				});
				return;
			}
			rcx.Complete("InvalidHow");
		}

		private void req_control(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Zone zone = FindZone(request.GetString("zone_or_output_id"));
			string @string = request.GetString("control");
			if (zone == null)
			{
				rcx.Complete("ZoneNotFound");
				return;
			}
			string text = @string;
			switch (text)
			{
			case "play":
				zone.Play();
				break;
			case "pause":
				zone.Pause();
				break;
			case "playpause":
				zone.PlayPause();
				break;
			case "stop":
				// stop maps to Suspend.
				zone.Suspend();
				break;
			case "previous":
				zone.Previous();
				break;
			case "next":
				zone.Next();
				break;
			default:
				rcx.Complete("InvalidControl");
				return;
			}
			// The reply waits for the next pass, so it follows the resulting zone change message.
			Delay(delegate
			{
				rcx.Complete("Success");
			});
		}

		private void req_seek(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Zone zone = FindZone(request.GetString("zone_or_output_id"));
			string @string = request.GetString("how");
			// Read before the zone check; the seek's result status is the reply, sent from its
			// callback without Delay.
			int @int = request.GetInt("seconds");
			if (zone == null)
			{
				rcx.Complete("ZoneNotFound");
				return;
			}
			string text = @string;
			if (!(text == "relative"))
			{
				if (text == "absolute")
				{
					zone.Seek(@int, delegate(Base.Result result)
					{
						rcx.Complete(result.Status.ToString());
					});
					return;
				}
			}
			else
			{
				zone.SeekRelative(@int, delegate(Base.Result result)
				{
					rcx.Complete(result.Status.ToString());
				});
				return;
			}
			rcx.Complete("InvalidHow");
		}

		private void req_change_settings(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Zone zone = FindZone(request.GetString("zone_or_output_id"));
			if (zone == null)
			{
				rcx.Complete("ZoneNotFound");
				return;
			}
			bool? optBool = request.GetOptBool("shuffle");
			bool? optBool2 = request.GetOptBool("auto_radio");
			string optString = request.GetOptString("loop");
			// An invalid loop value returns before shuffle and auto_radio are applied; for
			// example, loop "bad" with shuffle true changes nothing, while a valid loop is set
			// first.
			if (optString != null)
			{
				switch (optString)
				{
				case "loop":
					zone.SetLoop(Zalsabex.Broker.Api.LoopMode.Loop);
					break;
				case "loop_one":
					zone.SetLoop(Zalsabex.Broker.Api.LoopMode.LoopOne);
					break;
				case "disabled":
					zone.SetLoop(Zalsabex.Broker.Api.LoopMode.Disabled);
					break;
				case "next":
					zone.SetLoop(_NextLoop(zone.Loop));
					break;
				default:
					rcx.Complete("InvalidLoop");
					return;
				}
			}
			if (optBool.HasValue)
			{
				zone.SetShuffle(optBool.Value);
			}
			if (optBool2.HasValue)
			{
				zone.SetAutoSwim(optBool2.Value);
			}
			Delay(delegate
			{
				rcx.Complete("Success");
			});
		}

		private Zalsabex.Broker.Api.LoopMode _NextLoop(Zalsabex.Broker.Api.LoopMode loop)
		{
			// next cycles Disabled, Loop, LoopOne and back to Disabled; any other mode throws.
			return loop switch
			{
				Zalsabex.Broker.Api.LoopMode.Disabled => Zalsabex.Broker.Api.LoopMode.Loop, 
				Zalsabex.Broker.Api.LoopMode.Loop => Zalsabex.Broker.Api.LoopMode.LoopOne, 
				Zalsabex.Broker.Api.LoopMode.LoopOne => Zalsabex.Broker.Api.LoopMode.Disabled, 
				_ => throw new InvalidOperationException(), 
			};
		}

		private void req_subscribe_queue(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Zone zone = FindZone(request.GetString("zone_or_output_id"));
			if (zone == null)
			{
				rcx.Complete("ZoneNotFound");
				return;
			}
			// The subscription keeps the zone id rather than the zone, so a later Update can pick
			// up a replacement object with the same id; a missing max_item_count means no limit on
			// the window.
			QueueSubscription sub = new QueueSubscription
			{
				SubscriptionKey = request.GetString("subscription_key"),
				ZoneId = zone.ZoneId,
				Cx = rcx,
				MaxItemCount = (request.GetOptInt("max_item_count") ?? int.MaxValue)
			};
			// A disconnect drops the subscription and disposes its query.
			rcx.Client.Disconnected += delegate
			{
				_queue_subs.Remove(sub);
				sub.Unsubscribe();
			};
			_queue_subs.Add(sub);
			// The "Subscribed" reply is sent from the items query callback started by Update, not
			// from here.
			sub.Update(_broker);
		}

		private void req_unsubscribe_queue(ApiRequestContext cx, JDictionary request)
		{
			// Matches subscriptions of the same client with the given key; each one's own request
			// is completed with "Unsubscribed" before this request gets "Success".
			List<QueueSubscription> list = (from x in _queue_subs
				where x.Cx.Client == cx.Client && x.SubscriptionKey == request.GetString("subscription_key")
				select x).ToList();
			bool flag = false;
			foreach (QueueSubscription item in list)
			{
				_queue_subs.Remove(item);
				item.Unsubscribe();
				item.Cx.Complete("Unsubscribed");
				flag = true;
			}
			if (flag)
			{
				cx.Complete("Success");
			}
			else
			{
				cx.Complete("SubscriptionNotFound");
			}
		}

		private void req_play_from_here(ApiRequestContext rcx, JDictionary request)
		{
			ApiUtils.RequireJsonObject(request);
			Zone zone = FindZone(request.GetString("zone_or_output_id"));
			if (zone == null)
			{
				rcx.Complete("ZoneNotFound");
			}
			else
			{
				// The reply waits for the next update pass. A queue_item_id that is not an integer
				// makes long.Parse throw.
				zone.Queue.PlayFromHere(long.Parse(request.GetString("queue_item_id")));
				Delay(delegate
				{
					rcx.Complete("Success");
				});
			}
		}

		private void ActivateSubscriptions()
		{
			Base.Log.WriteInfo("[roonapi/transport] activating zone subscriptions");
			// Both collections share one handler, which only sets _lists_dirty.
			_broker.Transport.Zones.Changed += new DataSourceChangedDelegate(ev_zones_endpoints_changed);
			_broker.Transport.Endpoints.Changed += new DataSourceChangedDelegate(ev_zones_endpoints_changed);
			foreach (Zone zone in _broker.Transport.Zones)
			{
				zone.Changed += new System.Action<Zone>(ev_zone_changed);
			}
			foreach (Endpoint endpoint in _broker.Transport.Endpoints)
			{
				endpoint.Changed += new System.Action<Endpoint>(ev_endpoint_changed);
			}
			// The snapshots start at the current contents, so the first pass reports only later
			// changes.
			_subscribed_zones.Replace(_broker.Transport.Zones);
			_subscribed_endpoints.Replace(_broker.Transport.Endpoints);
		}

		private void DeactivateSubscriptions()
		{
			Base.Log.WriteInfo("[roonapi/transport] deactivating zone subscriptions");
			_broker.Transport.Zones.Changed -= new DataSourceChangedDelegate(ev_zones_endpoints_changed);
			_broker.Transport.Endpoints.Changed -= new DataSourceChangedDelegate(ev_zones_endpoints_changed);
			// Handlers are removed from the snapshot, which holds the hooked objects, rather than
			// from the current collections.
			foreach (Zone subscribed_zone in _subscribed_zones)
			{
				subscribed_zone.Changed -= new System.Action<Zone>(ev_zone_changed);
			}
			foreach (Endpoint subscribed_endpoint in _subscribed_endpoints)
			{
				subscribed_endpoint.Changed -= new System.Action<Endpoint>(ev_endpoint_changed);
			}
			_subscribed_zones.Clear();
			_subscribed_endpoints.Clear();
		}
	}
}
