/*
 * Declares the contract for a playback zone that also counts as a Zalsabex Zone and must be
 * disposable. It exposes the zone's identity, endpoints, query manager, last status and
 * playback-state flags. It also defines operations to start tracks, channels or swim sessions, to
 * suspend or stop, and to receive notices about deleted tracks, deleted channels and finished
 * analysis.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using Zalsabex.Broker;
using Zalsabex.Broker.Transport;
using Zalsabex.Broker.Music;
using ZoneState = Zalsabex.Broker.Api.ZoneState;
using ZoneMode = Zalsabex.Broker.Api.ZoneMode;
using SwimPriority = Zalsabex.Broker.Api.SwimPriority;

namespace Eldelin.Broker.Transport
{
   public interface IZone : Zalsabex.Broker.Api.Zone, IDisposable
   {
      Sooid ZoneId { get; }
      IList<Endpoint> Endpoints { get; }
      QueryManager QueryManager { get; }
      ZoneStatus LastStatus { get; }
      bool IsPlaying { get; }
      bool IsPaused { get; }
      bool IsLoading { get; }
      bool IsStopped { get; }
      ZoneState State { get; }
      ZoneMode Mode { get; }
      /// <summary>
      /// The endpoint parameter is optional and is null when a caller omits it.
      /// </summary>
      Dictionary<string, Zalsabex.Analytics.PropertyValue> GetAnalyticsZoneProperties(Endpoint ep = null);
      void PreBackup();
      void PostBackup();
      void Dirty();
      /// <summary>
      /// Both LL_Play overloads pass null for the override parameters when callers leave them out,
      /// and the second overload does the same for the channel player.
      /// </summary>
      void LL_Play(Sooid profileid, AudioPlaybackInfo info, IPlayable media, bool isfromswim, OverridePlaybackParameters overrideparams = null);
      void LL_Play(Sooid profileid, IPlayable p, bool isfromswim, OverridePlaybackParameters overrideparams = null, IChannelPlayer channelplayer = null);
      /// <summary>
      /// Callers that omit the flag pass false.
      /// </summary>
      void _Suspend(bool user=false);
      void _Stop(bool user=false);
      void ev_threadexit();
      void _StopWithoutTouchingDatabases();
      void NotifyAnalysisCompleted(long trackid, byte[] waveform);
      void NotifyTracksDeleted(HashSet<TransportTrackKey> keys);
      void NotifyChannelsDeleted(HashSet<Sooid> channel_ids);
      void PlaySwim(Sooid profileid, SwimPriority priority, SwimMediaSpec spec, ISwimSession session, bool is_autoswim = false);
      /// <summary>
      /// The auto-swim mode has no default, so callers must supply it, though null is allowed
      /// because the type is nullable.
      /// </summary>
      void PlayTracks(Sooid profileid, PlayParameters parameters, IEnumerable<TrackMedia> items, TransportAutoSwimMode? autoswimmode);
      void PlayChannel(Sooid profileid, PlayParameters parameters, ChannelMedia items);
      void PlayAfterTransfer();
      void Hiccup();
   }
}
