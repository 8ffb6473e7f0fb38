namespace Zalsabex.Broker.Transport;

/// <summary>
/// Per-transport capability surface: volume range and state, mute, source
/// selection and standby support. A plain data class.
/// </summary>
public class RaatControls
{
  public RaatVolumeType VolumeType { get; set; }
  /// <summary>
  /// Bounds for Volume, in the units set by VolumeType.
  /// </summary>
  public double MinVolume { get; set; }
  public double MaxVolume { get; set; }
  public double Volume { get; set; }
  /// <summary>
  /// Null when no step is given.
  /// </summary>
  public double? VolumeStep { get; set; }
  /// <summary>
  /// Null when no decibel mapping is given.
  /// </summary>
  public double? MinVolumeDb { get; set; }
  public double? MaxVolumeDb { get; set; }
  public bool IsMuted { get; set; }
  public bool SupportsSourceSelection { get; set; }
  /// <summary>
  /// Null when the state is not reported; meaningful only if SupportsSourceSelection is true.
  /// </summary>
  public bool? IsSourceSelected { get; set; }
  public bool SupportsStandby { get; set; }
  /// <summary>
  /// Null when the state is not reported; meaningful only if SupportsStandby is true.
  /// </summary>
  public bool? IsStandby { get; set; }
  public bool VolumeRequiresExternalPersistence { get; set; }
}
