namespace Zalsabex.ServiceProxies.MetadataService2;

using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Keyed by member name, so the wire key is "genres" and not "genreIds". Nullable paging fields
/// keep "absent" distinct from zero.
/// </summary>
[MessagePackObject(true)]
public class TranslateGenresRequest
{
  /// <summary>
  /// Genre IDs to translate
  /// </summary>
  public IList< string > genres;

  /// <summary>
  /// Not yet supported. If offset is not specified, translation
  /// may be done lazily based on information returned
  /// </summary>
  public int? offset;

  /// <summary>
  /// Not yet supported. If count is not specified, translation
  /// may be done lazily depending on what data is returned from
  /// the other services. If count is not specified, zero items
  /// will be synchronously translated and instead will be returned
  /// the "top" items for the first "page" of results.
  /// </summary>
  public int? count;
}
