namespace Zalsabex.ServiceProxies.MetadataService2;

/// <summary>
/// Metadata object type.
/// Album = release from an artist
/// Recording = performance AND/OR release
/// Performance = performance by an artist
/// Work = composition
/// Track = Playable track
/// </summary>
public enum MetadataObjectType
{
  /// <summary>
  /// Values are implicit by position (Track = 0 through Recording = 7). Deprecated members must
  /// stay in place, because removing or reordering any member renumbers all the ones after it.
  /// </summary>
  Track, /* Playable (.div container) */
  Album, /* Release (.div container) DEPRECATED recording and release translations are collapsing */
  Performer, /* Artist (.div container) */
  Work, /* Composition (.div container) */
  Performance, /* Artist's performance of a composition (.div container)  DEPRECATED recording, performance and part IDs are collapsing .div */
  Part, /* An element of a work or performance (a section of a symphony, a particular theme, motif, etc) */
  Lyrics, /* (.lrc container) */
  Recording, /* Recording for a single performance */
}
