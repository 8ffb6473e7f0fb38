/*
 * Represents one internet radio channel as playable media and keeps its now-playing subtitle
 * current. A player calls NotifyStartedPlaying when audio begins. For directory channels with
 * metadata, that starts a loop polling the station metadata service, and NotifyFinishedPlaying
 * cancels the loop through the shared token source. Subtitle text comes from the poll or from
 * stream info through UpdateSubtitle. It is normalized by IcyStreamTitle and matched against the
 * music library to fill the now-playing record.
 */
using Base;
using MusicDb;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Radio;
using Zalsabex.ServiceProxies.InternetRadioService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eldelin.Broker;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;

namespace Zalsabex.Broker.Transport.Radio
{
	public class InternetChannelMedia : ChannelMedia<InternetChannelMedia>
	{
		readonly State _state;
		string _subtitle;
		/// <summary>
		/// Channel id supplied when the media is created fresh; it selects the media URLs and
		/// metadata, and stays default when the media is rebuilt from stored data.
		/// </summary>
		readonly Sooid _orig_id;
		RadioPlaybackCompletedGate _playbackCompletedGate;
		DateTime _starttime;
		/// <summary>
		/// Replaced on each start; cancelling it stops the current polling loop and any pending
		/// metadata request.
		/// </summary>
		CancellationTokenSource _poll_cts;
		int _poll_ms;
		Proxy _proxy;

		Zalsabex.Logging.Logger Log;
		static readonly string[] _log_prefixes =new string[] {"broker","liveradio"};

		public InternetChannelMedia(State state, Proxy proxy, ChannelMediaData channelrec) : base(state, channelrec)
		{
			Log=new Zalsabex.Logging.Logger(null,"liveradiodebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.core.liveradio_debug"),_log_prefixes);
			_state = state;
			_proxy = proxy;
		}

	    public InternetChannelMedia(State state, Proxy proxy, Zalsabex.Broker.Radio.Channel channel, Sooid orig_id) : base(state, channel)
		{
			Log=new Zalsabex.Logging.Logger(null,"liveradiodebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.core.liveradio_debug"),_log_prefixes);
			_state = state;
			_proxy = proxy;
			_orig_id = orig_id;
		}
	
		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the poll token source, proxy, logger and
		/// gate with the original.
		/// </summary>
		protected override InternetChannelMedia Copy()
		{
			return (InternetChannelMedia)MemberwiseClone();
		}

		/// <summary>
		/// Arms a fresh token and reads the interval before starting the loop, because the loop
		/// reads both. PollMetadataLoop is async void: it runs up to its first await and then
		/// returns, so the radio start notification still follows right away.
		/// </summary>
		public void NotifyStartedPlaying(Sooid profileid, DateTime starttime)
		{
			_playbackCompletedGate.NotifyStartedPlaying();

			_starttime = starttime;

			_poll_cts = new CancellationTokenSource();
			_poll_ms = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.liveradio_metadata_poll_milliseconds").GetInt(5000);

			var dc = Channel as DirectoryChannel;
			
			Log.WriteDebug ("NotifyStartedPlaying, dc null? {0}, dc.hasmetadata? {1}", dc==null, dc?.HasMetadata);
			if(dc!=null && dc.HasMetadata)
				PollMetadataLoop();

			_state.Radio.NotifyStartedPlaying(profileid, Channel, _starttime);
		}

		public void NotifyFinishedPlaying(Zone zone, Sooid profileid, int secondsplayed, bool iserror)
		{
			// Stops the poll loop before the finish is reported; the gate decides whether this
			// finish starts a broker event.
			if (_poll_cts != null) _poll_cts.Cancel();
			var start_broker_event = _playbackCompletedGate.ShouldReport(iserror);
			_state.Radio.NotifyFinishedPlaying(zone, profileid, Channel, _starttime, secondsplayed, iserror, start_broker_event);
		}

		/// <summary>
		/// The work is queued through Post rather than run inside the caller. An unchanged subtitle
		/// only triggers OnChanged. A changed one is pushed to the now-playing feed and then
		/// resolved: null clears now playing, text containing " - " is searched in the library, and
		/// any other text is shown as is.
		/// </summary>
		public void UpdateSubtitle(string subtitle)
		{
			Post(() =>
			{
				WriteBarrier (); // Finish all playback prep below this barrier

				subtitle = IcyStreamTitle.ToDisplaySubtitle(subtitle);

				if (subtitle != _subtitle)
				{
					var extra_data = new JDictionary { { "subtitle", subtitle } };

					var chan = (Zalsabex.Broker.Radio.Channel)Channel;
					_state.Music.Library.Slurp.PushInternetRadioNowPlaying(
						chan.SourceIds.Select(x => x.ToString()).ToList(),
						MediaUrls.FirstOrDefault(),
						extra_data);

					if (subtitle == null)
					{
						UpdateNowPlaying(null);
					}
					else
					{
						// try to search to find a track that matches the current subtitle
						var sepat = subtitle.IndexOf(" - ", StringComparison.Ordinal);
						if (sepat != -1)
						{
							_state.Music.FuzzyFindTrack(subtitle, result =>
							{
								// _subtitle is set below once the search has started, so a result
								// arriving after a newer subtitle was stored is dropped.
								if (_subtitle != subtitle)
									return;

								if (result.IsSuccess)
								{
									Log.WriteInfo($"Got track result {result.Value} for subtitle '{subtitle}'");
									UpdateNowPlaying(new ChannelNowPlaying { Subtitle = subtitle, Track = result.Value });
								}
								else
								{
									// Falls back to splitting at the first separator: "A - B - C"
									// gives performer "A" and title "B - C".
									var main_performer_name = subtitle.Substring(0, sepat).Trim();
									var title = subtitle.Substring(sepat + " - ".Length).Trim();
									Log.WriteInfo ("Got no track result for subtitle '" + subtitle + "'");
									UpdateNowPlaying(new ChannelNowPlaying
									{ MainPerformerName = main_performer_name, TrackTitle = title, Subtitle = subtitle });
								}
							});
						}
						else
						{
							UpdateNowPlaying(new ChannelNowPlaying { Subtitle = subtitle });
						}
					}
					_subtitle = subtitle;
				}

				// Runs even when the subtitle did not change.
				OnChanged();
			});
		}

		public override IChannelPlayer GetChannelPlayer(Sooid profileid)
		{
			return new InternetChannelPlayer(_state, this, profileid);
		}

		public IEnumerable<string> MediaUrls
		{
			get { return ((Zalsabex.Broker.Radio.Channel)Channel).GetMediaUrls(_orig_id); }
		}

		public override System.Guid LocationId
		{
			get { return Locations.Internet; }
		}

		public override byte[] ExtraData
		{
			get { return global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(Channel.ToBasicMetadata(_orig_id)); }
		}

		/// <summary>
		/// Polls once right away, then on each timer tick until cancelled. The first request passes
		/// false for the subtitle flag, and later ones pass true. A failed or throwing request does
		/// not end the loop. An exception is only logged when cancellation has not been requested,
		/// and the timer is disposed however the loop exits.
		/// </summary>
		async void PollMetadataLoop()
		{
		
		    Log.WriteDebug("PollMetadataLoop, cancellation requested? {0}", _poll_cts.IsCancellationRequested);
			if (_poll_cts.IsCancellationRequested) return;

			var first=true;
			var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(_poll_ms));
			try
			{
				while (!_poll_cts.IsCancellationRequested)
				{
					if (!first)
					{
						try
						{
							await timer.WaitForNextTickAsync(_poll_cts.Token);
						}
						catch (OperationCanceledException)
						{
							return;
						}
					}

					var hasSubtitle=!first;
					first=false;

					try
					{
						var radioId = ((Zalsabex.Broker.Radio.Channel)Channel).ChannelId;
						var result = await _proxy.StationMetadata(radioId.StringData,"msgpack", hasSubtitle, -1, _poll_cts.Token);
						
						Log.WriteDebug("poll result: {0}",result);
						
						if (result.IsSuccess)
						{
							var s = result.Value.stationMetadata;
							
							Log.WriteDebug("track title: {0}, metadata: {1}",s.trackTitle,s.metadata);
							
							// If we have a track title, try to find an indexed track
							if (s.trackTitle != null)
							{
								// Example: track "Song", album "LP" and artists A and B give "Song
								// LP A B"; a null album leaves a double space.
								var query = string.Format("{0} {1} {2}", s.trackTitle, s.albumTitle, string.Join(" ", s.artists));
								_state.Music.FuzzyFindTrack(query, res =>
								{
									if (res.IsSuccess)
									{
										Log.WriteInfo($"Got track result {res.Value} for constructed query '{query}'");
										// On a match the raw metadata string becomes the subtitle
										// directly, without IcyStreamTitle and without updating
										// _subtitle. With no match, UpdateSubtitle treats it as
										// ordinary stream text.
										UpdateNowPlaying(new ChannelNowPlaying { Subtitle = s.metadata, Track = res.Value });
									}
									else
									{
										UpdateSubtitle(s.metadata);
									}
								});
							}
							// Else just show the subtitle
							else
							{
								UpdateSubtitle(s.metadata);
							}
						}
					}
					catch (Exception e)
					{
						if (_poll_cts.IsCancellationRequested) return;
						Base.Log.WriteWarning("Exception polling for internetradio metadata: {0}", e);
					}
				}
			}
			finally
			{
				timer.Dispose();
			}
		}
	}

	public static class Extensions
	{
        /// <summary>
        /// Casts to the radio Channel type for its media URLs, so any other Channel implementation
        /// throws InvalidCastException; a missing image leaves both image fields null.
        /// </summary>
        public static MusicDb.BasicChannelMetadata ToBasicMetadata(this Zalsabex.Broker.Api.Channel self, Sooid? orig_id = null)
        {

            return new MusicDb.BasicChannelMetadata()
            {
                ChannelId = self.ChannelId,
                Name = self.Name,
                MediaUrls = ((Zalsabex.Broker.Radio.Channel)self).GetMediaUrls(orig_id),
                ImageUrl = self.Image == null ? null : self.Image.Url,
                ImageId = self.Image == null ? null : self.Image.ImageId,
                IsDeletable = self.IsDeletable,
                Website = self.Website,
                Location = self.Location,
                Languages = self.Languages,
                Frequency = self.Frequency,
                Band = self.Band,
                ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(self.ImportDate),
            };
        }
    }
}
