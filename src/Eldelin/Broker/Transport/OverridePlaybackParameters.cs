/*
 * Holds optional playback overrides: nullable millisecond values that can be left null, and
 * boolean switches for crossfade, volume leveling, paused start and album gain.
 */
namespace Eldelin.Broker.Transport
{
  public class OverridePlaybackParameters
  {
    public int? BaseMs { get; set; }
    public int? NoiseStartMs { get; set; }
    public int? NoiseEndMs { get; set; }
    public int? LengthMs { get; set; }
    public bool DisableCrossfade { get; set; }
    public bool DisableVolumeLeveling { get; set; }
    public bool StartPaused { get; set; }
    public int? InitialSeekMs { get; set; }
    public bool PreferAlbumGain { get; set; }
  }
}
