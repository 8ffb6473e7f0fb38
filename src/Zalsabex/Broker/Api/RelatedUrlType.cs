/*
 * Enumerates the kinds of related external link, with Unknown as the catch-all. Members take
 * implicit positional values, so inserting or reordering entries changes every later member's
 * number.
 */
namespace Zalsabex.Broker.Api
{
  public enum RelatedUrlType
  {
    AllMusic,
    Bandcamp,
    BBCMusic,
    Tidal,
    Deezer,
    Discogs,
    Facebook,
    Flickr,
    Google,
    Grooveshark,
    IMDb,
    Instagram,
    LastFm,
    Myspace,
    OfficialWebsite,
    Orkut,
    Songkick,
    SoundCloud,
    Twitter,
    Vimeo,
    Wikipedia,
    YouTube,
    Unknown,
    Qobuz,
  }
}
