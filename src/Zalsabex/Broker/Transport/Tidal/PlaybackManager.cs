/*
 * Connects the TIDAL service to the broker's generic playback manager. It turns TIDAL album and
 * track ids into TrackMedia, gets playback URLs with loudness values and raises alerts on
 * failures. Each asynchronous method posts its work to _state.MediaThread, calls the TIDAL client
 * with a callback, and hands the result back through the posted context cx. Unlike the Qobuz
 * variant, loudness comes from a second request to the TIDAL proxy, and failures are reported from
 * the login status. Playback start and end only update a per-zone start time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.Media;
using Zalsabex.Storage;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;
using Status = Base.Status;

namespace Zalsabex.Broker.Transport.Tidal
{

	public class PlaybackManager : Zalsabex.Broker.PlaybackManager
	{
		/// <summary>
		/// Sooid type bytes claimed for tracks; DeserializeTrack accepts only 168 of these.
		/// </summary>
		public override byte[] TrackSooidTypes
		{
			get { return new byte[] { 168, 166, 167 }; }
		}

		public override byte[] ChannelSooidTypes
		{
			get { return Array.Empty<byte>(); }
		}

		/// <summary>
		/// Looks up the stored track in the local library. A track missing from the library throws
		/// MediaNotFoundException, and any other type byte, including 166 and 167, throws
		/// InvalidOperationException.
		/// </summary>
		public override TrackMedia DeserializeTrack(TrackMediaData media)
		{
			if (TinySooid.GetType(media.TrackId) == 168)
			{
				var t = _state.Music.Library.GetTrackLite(media.TrackId);
				if (t == null) { throw new MediaNotFoundException(); }
				return new TrackMedia(t, media.PlaylistItemId);
			}
			throw new InvalidOperationException();
		}

		public override ChannelMedia DeserializeChannel(ChannelMediaData media)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// profileid, favoritesonly and includehidden are ignored. Any failure is reported as
		/// NotFound.
		/// </summary>
		public override void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
		{
			_state.MediaThread.Post(cx =>
			{
				_state.Tidal.GetAlbumTrackLites(mediaid, result =>
				{
					if (result.IsSuccess)
					{
						var ret = result.Value.Select(x => new TrackMedia(x)).ToArray();
						cx.Post(() => { cb_result(ret); });
					}
					else
					{
						cx.Post(() => { cb_result(Status.NotFound); });
					}
				});
			});
		}

		/// <summary>
		/// Uses the TIDAL client's already loaded track when present and fetches it otherwise. A
		/// successful result is always one TrackMedia carrying playlistitemid.
		/// </summary>
		public override void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
		{
			_state.MediaThread.Post(cx =>
			{
				TrackLite t;
				if (_state.Tidal.TryGetExistingTrackLite(mediaid, out t))
				{
					var ret = new[] { new TrackMedia(t, playlistitemid) };
					cx.Post(() => { cb_result(ret); });
				}
				else
				{
					_state.Tidal.GetTrackLite(mediaid, result =>
					{
						if (result.IsSuccess)
						{
							var ret = new[] { new TrackMedia(result.Value, playlistitemid) };
							cx.Post(() => { cb_result(ret); });
						}
						else
						{
							cx.Post(() => { cb_result(Status.NotFound); });
						}
					});
				}
			});
		}

		public override void CreateChannel(Sooid profileid, long mediaid, ResultCallback<ChannelMedia> cb_result)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// A successful URL lookup is followed by a second request for track details. The callback
		/// fires only after that request answers, and it still fires with the URL when the details
		/// request fails.
		/// </summary>
		public override void GetPlaybackInfo(Sooid zoneid, IPlayable media, long mediaid, ResultCallback<AudioPlaybackInfo> cb_result)
		{
			_state.MediaThread.Post(cx =>
			{
				_state.Tidal.GetPlaybackUrl(mediaid, result =>
				{
					var mediasooid = TinySooid.Get(mediaid);
					if (result.IsSuccess)
					{
						var info = new AudioPlaybackInfo(mediaid, Locations.Tidal, result.Value, null, mediasooid, null);
						_state.Tidal.Proxy.GetTrack(TinySooid.Get(mediaid).StringData, trackresult =>
						{
							// A null or zero ReplayGain counts as absent. Otherwise 5 is
							// subtracted; for example, 3.2 becomes -1.8 dB.
							if (trackresult.IsSuccess && trackresult.Value.ReplayGain != null && trackresult.Value.ReplayGain != 0)
							{
								info.TrackGainDb = trackresult.Value.ReplayGain.Value - 5;
							}
							// A null or zero peak is left unset; any other value is used without
							// conversion.
							if (trackresult.IsSuccess && trackresult.Value.Peak != null && trackresult.Value.Peak != 0)
							{
								info.TrackPeakDb = trackresult.Value.Peak.Value;
							}
							cx.Post(() => { cb_result(info); });
						});
					}
					else
					{
						Eldelin.Debug.WriteWarning($"[tidal/media] could not get playback info for {mediasooid}: {result}");
						// The alert is chosen from the client's current login status, not from the
						// failed result.
						_ReportNoPlaybackInfo(zoneid, _state.Tidal.LoginStatus);
						cx.Post(() => { cb_result(new Result<AudioPlaybackInfo>(result)); });
					}
				});
			});
		}

		/// <summary>
		/// Always reports the account_error analytics event. Only the log text and alert key
		/// differ: InvalidSubscription gives the subscription variants, and every other login
		/// status gives the account variants.
		/// </summary>
		private void _ReportNoPlaybackInfo(Sooid zoneid, LoginStatus loginStatus)
		{
			var isSubscriptionError = (loginStatus == LoginStatus.InvalidSubscription);
			EventManager.Instance.Report(new Event { Type = "core.tidal.account_error" });
			Eldelin.Debug.WriteWarning(isSubscriptionError ? "[tidal] subscription error" : "[tidal] account error");
			_state.Alert(new Zalsabex.Broker.Api.Alert(AlertType.Error, "TIDAL", isSubscriptionError ? "tidal_subscription_error" : "tidal_account_error", null, zoneid, false));
		}

		public override bool NotifyCorruptMedia(Zone zone, IPlayable media, AudioPlaybackInfo info)
		{
			// no-op
			return false;
		}

		public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info)
		{
			// Alert source is "TIDAL", matching the failure alert.
			_state.Alert(new Zalsabex.Broker.Api.Alert(AlertType.Error, "TIDAL", "tidal_media_slow", null, zone.ZoneId, false));
		}

		public override void NotifyPlaybackStarted(Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
		{
			// Only the start time is recorded; nothing is forwarded to the TIDAL client.
			_starttimes[zone.ZoneId] = DateTime.UtcNow;
		}

		public override void NotifyPlaybackEnded(Zone zone, IPlayable media, Sooid? profileid, Int32 accountingseconds, Int32 accountingmaxpos, AudioPlaybackInfo info)
		{
			// Removes the zone's start entry if present; the accounting figures are not used.
			DateTime st; if (_starttimes.TryGetValue(zone.ZoneId, out st)) { _starttimes.Remove(zone.ZoneId); }
		}

		/// <summary>
		/// One entry per zone id, added on start and removed on end.
		/// </summary>
		private readonly Dictionary<Sooid, DateTime> _starttimes = new Dictionary<Sooid, DateTime>();

		public PlaybackManager(State state)
		{
			_state = state;
		}

		internal readonly State _state;
	}
}
