/*
 * Converts between the broker API's QobuzStreamFormat and Qobuz's FormatId in both directions, and
 * turns raw string identifiers into Sooid values or long ids. Each Sooid or id method passes its
 * own fixed number together with the string.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Qobuz;
namespace Zalsabex.Broker.Qobuz {
  public static class Extensions {
    /// <summary>
    /// Only the four listed formats map to a FormatId. Any other value, including
    /// QobuzStreamFormat.None, throws ArgumentException.
    /// </summary>
    public static FormatId ToQobuz(this QobuzStreamFormat api_sq) {
      switch (api_sq) {
      case QobuzStreamFormat.SMRP:
        return FormatId.FormatFLACHiResLatest;
      case QobuzStreamFormat.SMR:
        return FormatId.FormatFLACHiRes;
      case QobuzStreamFormat.LLS:
        return FormatId.FormatFLAC;
      case QobuzStreamFormat.STD:
        return FormatId.FormatMP3_320;
      default:
        throw new ArgumentException("api");
      }
    }
    /// <summary>
    /// This is the inverse of ToQobuz for the same four pairs. For example, FormatFLAC gives LLS,
    /// and ToQobuz(LLS) gives FormatFLAC again.
    /// </summary>
    public static QobuzStreamFormat ToApi(this FormatId qobuz_sq) {
      switch (qobuz_sq) {
      case FormatId.FormatFLAC:
        return QobuzStreamFormat.LLS;
      case FormatId.FormatFLACHiRes:
        return QobuzStreamFormat.SMR;
      case FormatId.FormatFLACHiResLatest:
        return QobuzStreamFormat.SMRP;
      case FormatId.FormatMP3_320:
        return QobuzStreamFormat.STD;
      // ToQobuz has no case for None, so this mapping cannot be reversed. Passing the result back
      // into ToQobuz throws.
      case default(FormatId): // no streaming rights known (_get_available_stream_formats)
        return QobuzStreamFormat.None;
      default:
        throw new ArgumentException("qobuz_sq");
      }
    }
  }
  public static class QobuzUtils {
    public static Sooid ToQobuzTrackSooid(this string s) {
      return new Sooid(202, s);
    }
    public static Sooid ToQobuzAlbumSooid(this string s) {
      return new Sooid(200, s);
    }
    public static Sooid ToQobuzPlaylistSooid(this string s) {
      return new Sooid(203, s);
    }
    public static Sooid ToQobuzUserSooid(this string s) {
      return new Sooid(204, s);
    }
    public static Sooid ToQobuzPerformerSooid(this string s) {
      return new Sooid(201, s);
    }
    /// <summary>
    /// This builds the same Sooid as ToQobuzTrackSooid and returns the long that TinySooid.Get
    /// gives for it. Each Id method below uses the same number as its matching Sooid method.
    /// </summary>
    public static long ToQobuzTrackId(this string s) {
      Sooid id = new Sooid(202, s);
      return TinySooid.Get(id);
    }
    public static long ToQobuzAlbumId(this string s) {
      Sooid id = new Sooid(200, s);
      return TinySooid.Get(id);
    }
    public static long ToQobuzPlaylistId(this string s) {
      Sooid id = new Sooid(203, s);
      return TinySooid.Get(id);
    }
    public static long ToQobuzUserId(this string s) {
      Sooid id = new Sooid(204, s);
      return TinySooid.Get(id);
    }
    public static long ToQobuzPerformerId(this string s) {
      Sooid id = new Sooid(201, s);
      return TinySooid.Get(id);
    }
  }
}
