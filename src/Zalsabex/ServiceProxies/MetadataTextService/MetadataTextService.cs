/*
 * Converts a source name into a BlobSource value, accepting only the two exact, case-sensitive
 * member names and throwing for anything else.
 */
using System;

namespace Zalsabex.ServiceProxies.MetadataTextService {
  public static class EnumExtensions {
    public static BlobSource StringToBlobSource(this string val) {
      switch (val) {
        case "Rovi":
          return BlobSource.Rovi;
        case "Wikipedia":
          return BlobSource.Wikipedia;
        // Null, empty or differently cased input lands here and throws InvalidOperationException
        // instead of yielding a default member.
        default:
          throw new InvalidOperationException("[textblobservice] Did not recognize '" + val + "' as a valid textblob source");
      }
    }
  }
  public enum BlobSource {
    Wikipedia,
    Rovi,
  }
}
