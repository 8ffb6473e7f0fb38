/*
 * Represents an internet radio channel as playable channel media and turns stream metadata into
 * now-playing information. When playback starts on a directory channel that has metadata, a
 * background loop polls the station metadata service on a fixed interval until
 * NotifyFinishedPlaying cancels its token. Subtitle text from the stream reaches UpdateSubtitle
 * instead. Both paths end by fuzzy-matching a text against the music library and setting
 * ChannelNowPlaying with a track, with artist and title split from "artist - title", or with the
 * subtitle alone.
 */
using Base;
using MusicDb;
using Zalsabex;
using SlurpDb.api;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Core.ZalsabexAccount;
using Eldelin.Broker.Radio;
using Eldelin.Concurrency;
using Eldelin.Msg;
using Eldelin.Msg.Common;
using Eldelin.Msg.Mpds;
using SlurpDb;
using Metadata.Ec;
using SlurpDb.Messages;
using SooStreamDb.api;
using Metadata;
using MusicRights;
using RovitDb.Api;
using Zalsabex.Audio;
using Zalsabex.ServiceProxies.InternetRadioService;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Channel = Eldelin.Broker.Radio.Channel;
using DateTime = System.DateTime;

namespace Eldelin.Broker.Transport.Radio;

public class InternetChannelMedia : ChannelMedia<InternetChannelMedia> {
    readonly State _state;
    string _subtitle;
    /// <summary>
    /// The Sooid the channel was created from, passed to GetMediaUrls and ToBasicMetadata; the
    /// deserializing constructor leaves it at its default.
    /// </summary>
    readonly Sooid _orig_id;
    DateTime _starttime;
    /// <summary>
    /// Created anew by each NotifyStartedPlaying and cancelled by NotifyFinishedPlaying; the poll
    /// loop checks it before each request and on errors.
    /// </summary>
    CancellationTokenSource _poll_cts;
    int _poll_ms;
    Proxy _proxy;
    Logger Log = new(null, "liveradiodebug", "zalsabex.broker.core.liveradio_debug", new[] { "broker", "liveradio" }, null, null, false);

    public InternetChannelMedia(State state, Proxy proxy, ChannelMediaData channelrec) : base(state, channelrec) {
        _state = state;
        _proxy = proxy;
    }

    public InternetChannelMedia(State state, Proxy proxy, Channel channel, Sooid orig_id) : base(state, channel) {
        _state = state;
        _proxy = proxy;
        _orig_id = orig_id;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares _proxy, _poll_cts and Log with the original.
    /// </summary>
    protected override InternetChannelMedia Copy() {
        return (InternetChannelMedia) MemberwiseClone();
    }
    
    public void NotifyStartedPlaying(Sooid profileid, DateTime starttime) {
        _starttime = starttime;
        _poll_cts = new();
        // The interval is read from the setting on every start, 5000 ms by default.
        _poll_ms = Bits.Get("zalsabex.broker.core.liveradio_metadata_poll_milliseconds").GetInt(5000);
        var dc = Channel as DirectoryChannel;
        Log.WriteDebug("NotifyStartedPlaying, dc null? {0}, dc.hasmetadata? {1}", dc == null, dc?.HasMetadata);
        // Only directory channels reporting HasMetadata are polled; other channels get now-playing
        // data only from stream subtitles.
        if (dc != null && dc.HasMetadata) {
            // Not awaited: the async void loop returns to this method at its first await and keeps
            // running on its own.
            PollMetadataLoop();
        }
        _state.Radio.NotifyStartedPlaying(profileid, Channel, _starttime);
    }

    public void NotifyFinishedPlaying(Zone zone, Sooid profileid, int secondsplayed, bool iserror) {
        _poll_cts?.Cancel();
        _state.Radio.NotifyFinishedPlaying(zone, profileid, Channel, _starttime, secondsplayed, iserror);
    }

    public void UpdateSubtitle(string subtitle) {
        Post(() => {
            WriteBarrier();
            subtitle = subtitle?.Trim();
            // A "Service Unavailable" subtitle is treated as no subtitle at all.
            if (subtitle == "Service Unavailable") {
                subtitle = null;
            }
            if (string.IsNullOrEmpty(subtitle)) {
                subtitle = null;
            }

            // A trailing " -" is cut, so "Artist -" becomes "Artist".
            if (subtitle != null && subtitle.EndsWith(" -", StringComparison.Ordinal)) {
                subtitle = subtitle.Substring(0, subtitle.Length - 2);
            } else if (subtitle != null && subtitle.StartsWith("text=\"\"", StringComparison.Ordinal)) {
                subtitle = "";
            } else if (subtitle != null && subtitle.Contains(" - text=")) {
                int iof = subtitle.IndexOf(" - text=", StringComparison.Ordinal);
                int ioftitle = iof + 9;
                int ioftitlende = subtitle.IndexOf("\"", ioftitle, StringComparison.Ordinal);
                if (ioftitlende != -1) {
                    subtitle = subtitle.Substring(0, iof) + " - " + subtitle.Substring(ioftitle, ioftitlende - ioftitle);
                } else {
                    subtitle = subtitle.Substring(0, iof) + " - " + subtitle.Substring(ioftitle);
                }
            }

            // Only a changed subtitle is pushed and looked up, but OnChanged below runs on every
            // call.
            if (subtitle != _subtitle) {
                var slurpMetadata = new JDictionary { { "subtitle", subtitle } };
                // Sends the normalized subtitle with the channel's source ids and its first media
                // URL.
                _state.Music.Library.Slurp.PushInternetRadioNowPlaying(((Channel)(object)Channel).SourceIds.Select(x => x.ToString()).ToList(), MediaUrls.FirstOrDefault(), slurpMetadata);
                if (subtitle == null) {
                    UpdateNowPlaying(null);
                } else {
                    // Without a " - " separator there is nothing to split or search, so only the
                    // subtitle is shown.
                    int iof = subtitle.IndexOf(" - ", StringComparison.Ordinal);
                    if (iof != -1) {
                        _state.Music.FuzzyFindTrack(subtitle, delegate (Result<TrackLite> result) {
                            if (_subtitle != subtitle) {
                                // not the current already, so the findtrack result is a lie
                                return;
                            }
                            if (result.IsSuccess) {
                                Log.WriteInfo($"Got track result {result.Value} for subtitle '{subtitle}'");
                                UpdateNowPlaying(new ChannelNowPlaying {
                                    Subtitle = subtitle,
                                    Track = result.Value
                                });
                            } else {
                                // The split uses the first " - ", so "A - B - C" gives artist "A"
                                // and title "B - C".
                                string artistname = subtitle.Substring(0, iof).Trim();
                                string titlename = subtitle.Substring(iof + " - ".Length).Trim();
                                Log.WriteInfo("Got no track result for subtitle '" + subtitle + "'");
                                UpdateNowPlaying(new ChannelNowPlaying {
                                    MainPerformerName = artistname,
                                    TrackTitle = titlename,
                                    Subtitle = subtitle
                                });
                            }
                        });
                    } else {
                        UpdateNowPlaying(new ChannelNowPlaying { Subtitle = subtitle });
                    }
                }
                _subtitle = subtitle;
            }
            OnChanged();
        });
    }

    /// <summary>
    /// The first request is made at once; each later one waits for a timer tick and asks with
    /// returnempty set.
    /// </summary>
    async void PollMetadataLoop() {
      Log.WriteDebug("PollMetadataLoop, cancellation requested? {0}", _poll_cts.IsCancellationRequested);
      if (_poll_cts.IsCancellationRequested) {
        return;
      }
      var first = true;
      // The timer is disposed by the using block when the loop ends, whether by cancellation or by
      // return.
      var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(_poll_ms));
      using (timer) {
        while (!_poll_cts.IsCancellationRequested) {
          if (!first) {
            try {
              await timer.WaitForNextTickAsync(_poll_cts.Token);
            } catch (OperationCanceledException) {
              return;
            }
          }
          var returnempty = !first;
          first = false;
          try {
            var id = ((Channel) Channel).ChannelId.StringData;
            var metadataResult = await _proxy.StationMetadata(id, "msgpack", returnempty, -1, _poll_cts.Token);
            Log.WriteDebug("poll result: {0}", metadataResult);
            if (metadataResult.IsSuccess) {
              var data = metadataResult.Value.stationMetadata;
              Log.WriteDebug("track title: {0}, metadata: {1}", data.trackTitle, data.metadata);
              if (data.trackTitle != null) {
                // The query joins track title, album title and artists with spaces, e.g. "Song
                // Album A B" for two artists.
                var title = $"{data.trackTitle} {data.albumTitle} {string.Join(" ", data.artists)}";
                // A match sets now-playing directly with the raw metadata as subtitle, bypassing
                // UpdateSubtitle's cleanup; a miss falls back to UpdateSubtitle.
                _state.Music.FuzzyFindTrack(title, delegate (Result<TrackLite> result) {
                  if (result.IsSuccess) {
                    Log.WriteInfo($"Got track result {result.Value} for constructed query '{title}'");
                    UpdateNowPlaying(new ChannelNowPlaying {
                      Subtitle = data.metadata,
                      Track = result.Value
                    });
                  } else {
                    UpdateSubtitle(data.metadata);
                  }
                });
              } else {
                UpdateSubtitle(data.metadata);
              }
            }
          } catch (Exception ex) {
            // Errors after cancellation end the loop quietly; other errors are logged and polling
            // goes on at the next tick.
            if (_poll_cts.IsCancellationRequested) {
              return;
            }
            Base.Log.WriteWarning("Exception polling for internetradio metadata: {0}", ex);
          }
        }
      }
    }
    
    public override IChannelPlayer GetChannelPlayer(Sooid profileid) {
        return new InternetChannelPlayer(_state, this, profileid);
    }

    /// <summary>
    /// Resolved from the channel on every access, using _orig_id.
    /// </summary>
    public IEnumerable<string> MediaUrls {
        get {
            return ((Channel) Channel).GetMediaUrls(_orig_id);
        }
    }

    public override Guid LocationId {
        get { 
            return Locations.Internet;
        }
    }

    public override byte[] ExtraData {
        get {
            return global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(Channel.ToBasicMetadata(_orig_id));
        }
    }
}

public static class Extensions {
    /// <summary>
    /// The cast to the radio Channel throws InvalidCastException for any other Channel
    /// implementation; the image URL and id are null when there is no image.
    /// </summary>
    public static BasicChannelMetadata ToBasicMetadata(this Eldelin.Broker.Api.Channel self, Sooid? orig_id = null) {
        return new BasicChannelMetadata {
            ChannelId = self.ChannelId,
            Name = self.Name,
            MediaUrls = ((Channel) self).GetMediaUrls(orig_id),
            ImageUrl = self.Image == null ? null : self.Image.Url,
            ImageId = self.Image?.ImageId,
            IsDeletable = self.IsDeletable,
            Location = self.Location,
            Website = self.Website,
            Languages = self.Languages,
            Frequency = self.Frequency,
            Band = self.Band,
            ImportDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(self.ImportDate),
        };
    }
}
