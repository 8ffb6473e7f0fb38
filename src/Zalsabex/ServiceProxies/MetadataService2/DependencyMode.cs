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
  None,

  /// <summary>
  /// The dependency modes the broker's Metadata module requests, sent by name like the others.
  /// </summary>
  Optional,
  Strict,
  WithTransientDependencies
}
