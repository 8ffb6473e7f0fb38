namespace Zalsabex.ServiceProxies.MetadataService2;

/// <summary>
/// Dependency mode for translation results
/// </summary>
public enum DependencyMode
{
  /// <summary>
  /// Values follow declaration order (Full = 0, None = 1), so reordering them changes what stored
  /// or sent values mean.
  /// </summary>
  Full,
  None
}
