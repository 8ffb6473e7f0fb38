namespace Zalsabex.ServiceProxies.MetadataService2;

using System.Collections.Generic;
using MessagePack;

/// <summary>
/// Keyed by member name. Offset and count are nullable so that "not specified" stays distinct from
/// zero, which the count behaviour relies on.
/// </summary>
[MessagePackObject(true)]
public class TranslatePerformersRequest
{
  /// <summary>
  /// Performer IDs to translate
  /// </summary>
  public IList< string > performerIds;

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
  /// the top contributions by genre for the first "page" of results.
  /// </summary>
  public int? count;
}
