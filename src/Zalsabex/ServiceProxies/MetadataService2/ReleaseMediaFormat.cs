namespace Zalsabex.ServiceProxies.MetadataService2;

/// <summary>
/// Release format. This does not include high-resolution digital download format
/// in the current research.
/// </summary>
public enum ReleaseMediaFormat
{
  /// <summary>
  /// Numbering starts at 1, so 0, the default of an unset field, is not a named format.
  /// </summary>
  CD = 1,
  DigitalDownload,
  DVD,
  SACD,

  /// <summary>
  /// Blu-ray (concerts with HD images)
  /// </summary>
  BluRay,

  Cassette,
  Vinyl,
  Other
}
