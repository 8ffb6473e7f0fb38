using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

// Play/pause from anywhere in the app: every start on Zalsabex goes through this
// one object, so it can announce that something is about to play.
public static class ZalsabexPlayActions
{
  // Something is about to start playing on Zalsabex.
  public static event Action Started;

  public static void Starting() { Started?.Invoke(); }

  public static bool IsPlaying(Zone zone)
  {
    // Loading counts as playing, so PlayPause on a zone that is loading makes no start
    // announcement.
    return zone.State is ZoneState.Playing or ZoneState.Loading;
  }

  public static void Play(Zone zone)
  {
    Starting();
    zone.Play();
  }

  public static void PlayPause(Zone zone)
  {
    // Playing→paused announces nothing; only a start does.
    if (!IsPlaying(zone)) Starting();
    zone.PlayPause();
  }

  // The broker's transport, for a caller that is about to play.
  public static Transport TransportForPlay()
  {
    Starting();
    return RootBase.Instance.Broker.Transport;
  }

  // The broker's transport; announces a start only when the priority starts playback.
  public static Transport TransportForPlay(string priority)
  {
    // With a priority, the start is announced only when the rules say it begins playback; the
    // overload without a priority always announces.
    if (EssentialsZoneRules.PlayStarts(priority)) Starting();
    return RootBase.Instance.Broker.Transport;
  }
}
