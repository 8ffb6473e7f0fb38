/*
 * Connects the Qobuz service to the broker's generic playback manager. It turns Qobuz album and
 * track ids into TrackMedia, gets playback URLs with loudness values, raises alerts on failures
 * and forwards the start and end of playback. Each asynchronous method posts its work to
 * _state.MediaThread, calls the Qobuz service with a callback, and delivers the result back
 * through the posted context cx. Only tracks are handled, because every channel entry point throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Storage;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;

namespace Zalsabex.Broker.Transport.Qobuz
{

	public class PlaybackManager : Zalsabex.Broker.PlaybackManager
	{
		/// <summary>
		/// Sooid type bytes claimed for tracks; DeserializeTrack accepts only 202 of these.
		/// </summary>
		public override byte[] TrackSooidTypes
		{
			get { return new byte[] { 202, 200, 201 }; }
		}

		/// <summary>
		/// No channel types are claimed, which matches DeserializeChannel and CreateChannel both
		/// throwing.
		/// </summary>
		public override byte[] ChannelSooidTypes
		{
			get { return Array.Empty<byte>(); }
		}

		/// <summary>
		/// Rebuilds a TrackMedia from stored data by looking the id up in the local library. A
		/// track missing from the library throws MediaNotFoundException, and any other type byte,
		/// including 200 and 201, throws InvalidOperationException.
		/// </summary>
		public override TrackMedia DeserializeTrack(TrackMediaData media)
		{
			if (TinySooid.GetType(media.TrackId) == 202)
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
		/// profileid, favoritesonly and includehidden are ignored, so every track of the album is
		/// returned. Any failure reaches the caller as NotFound and its real status is dropped.
		/// </summary>
		public override void CreateAlbum(Sooid profileid, long mediaid, bool favoritesonly, bool includehidden, ResultCallback<IList<TrackMedia>> cb_result)
		{
			_state.MediaThread.Post(cx =>
			{
				_state.Qobuz.GetAlbumTrackLites(mediaid, result =>
				{
					if (result.IsSuccess)
					{
						// Album tracks are built without a playlist item id.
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
		/// Tries the Qobuz client's already loaded track first, so no request is sent when it is
		/// present. Otherwise it fetches the track. A successful result is always a one-element
		/// list.
		/// </summary>
		public override void CreateTrack(Sooid profileid, long mediaid, long? playlistitemid, ResultCallback<IList<TrackMedia>> cb_result)
		{
			_state.MediaThread.Post(cx =>
			{
				TrackLite t;
				if (_state.Qobuz.TryGetExistingTrackLite(mediaid, out t))
				{
					var ret = new[] { new TrackMedia(t, playlistitemid) };
					cx.Post(() => { cb_result(ret); });
				}
				else
				{
					_state.Qobuz.GetTrackLite(mediaid, result =>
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
		/// The playback URL is fetched every time. Gain and peak come only from cached metadata, so
		/// an uncached track or album leaves those fields unset without delaying the callback.
		/// </summary>
		public override void GetPlaybackInfo(Sooid zoneid, IPlayable media, long mediaid, ResultCallback<AudioPlaybackInfo> cb_result)
		{
			_state.MediaThread.Post(cx =>
			{
				_state.Qobuz.GetPlaybackUrl(mediaid, result =>
				{
					// Computed before the branch so the failure warning can name the track.
					var mediasooid = TinySooid.Get(mediaid);
					if (result.IsSuccess)
					{
						var info = new AudioPlaybackInfo(mediaid, Locations.Qobuz, result.Value, null, mediasooid, null);
						TrackLite l; Zalsabex.ServiceProxies.MetadataService2.Track t;
						// The lookup returns the lite track, which holds the album id, and also
						// outputs the full metadata track t, which holds the loudness values.
						if ((l = _state.Metadata.GetCachedTrackLite(mediaid, out t)) != null)
						{
							if (t.trackGain != null) { info.TrackGainDb = t.trackGain.Value; }
							// Peak is stored as a linear value and converted to dB, while
							// trackGain is used as it stands.
							if (t.trackPeak != null) { info.TrackPeakDb = TransportUtil.LinearGainToDbGain(t.trackPeak.Value); }
							Zalsabex.ServiceProxies.MetadataService2.Album a;
							// Album values are filled only when the album is cached as well.
							if (_state.Metadata.GetCachedAlbumLite(l.Album.AlbumId, out a) != null)
							{
								if (a.albumGain != null) { info.AlbumGainDb = a.albumGain.Value; }
								if (a.albumPeak != null) { info.AlbumPeakDb = TransportUtil.LinearGainToDbGain(a.albumPeak.Value); }
							}
						}
						cx.Post(() => { cb_result(info); });
					}
					else
					{
						Eldelin.Debug.WriteWarning($"[qobuz/media] could not get playback info for {mediasooid}: {result}");
						_ReportNoPlaybackInfo(zoneid, result);
						// The failure is wrapped, not replaced, so the caller sees the original
						// status.
						cx.Post(() => { cb_result(new Result<AudioPlaybackInfo>(result)); });
					}
				});
			});
		}

		/// <summary>
		/// Unauthorized is treated as an account error; every other status counts as the track not
		/// being available. The same test picks the alert key, the analytics event type and whether
		/// the extra warning is logged.
		/// </summary>
		private void _ReportNoPlaybackInfo(Sooid zoneid, Result res)
		{
			string msg = (res.Status == Status.Unauthorized) ? "qobuz_account_error" : "qobuz_track_not_available";
			EventManager.Instance.Report(new Event { Type = (res.Status == Status.Unauthorized) ? "core.qobuz.account_error" : "core.qobuz.track_not_available" });
			if (res.Status == Status.Unauthorized)
			{
				Eldelin.Debug.WriteWarning("[qobuz] account error");
			}
			_state.Alert(new Zalsabex.Broker.Api.Alert(AlertType.Error, "qobuz", msg, null, zoneid, false));
		}

		/// <summary>
		/// Returns false and takes no action.
		/// </summary>
		public override bool NotifyCorruptMedia(Zone zone, IPlayable media, AudioPlaybackInfo info)
		{
			// no-op
			return false;
		}

		public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info)
		{
			_state.Alert(new Zalsabex.Broker.Api.Alert(AlertType.Error, "qobuz", "qobuz_media_slow", null, zone.ZoneId, false));
		}

		public override void NotifyPlaybackStarted(Zone zone, IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
		{
			// Records one start time per zone; a second start in the same zone overwrites the
			// first.
			_starttimes[zone.ZoneId] = DateTime.UtcNow;
			_state.Qobuz.NotifyPlaybackStarted(zone.ZoneId, media, profileid, info);
		}

		public override void NotifyPlaybackEnded(Zone zone, IPlayable media, Sooid? profileid, Int32 accountingseconds, Int32 accountingmaxpos, AudioPlaybackInfo info)
		{
			// Drops the zone's start entry if present, then forwards the accounting figures to the
			// Qobuz service.
			DateTime st; if (_starttimes.TryGetValue(zone.ZoneId, out st)) { _starttimes.Remove(zone.ZoneId); }
			_state.Qobuz.NotifyPlaybackEnded(zone.ZoneId, media, profileid, accountingseconds, accountingmaxpos, info);
		}

		private readonly Dictionary<Sooid, DateTime> _starttimes = new Dictionary<Sooid, DateTime>();

		public PlaybackManager(State state)
		{
			_state = state;
		}

		internal readonly State _state;
	}
}
