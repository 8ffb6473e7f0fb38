/*
 * Converts folder item query criteria to and from a version-1 binary message through
 * PELRAVIAMessageHelper. Deserialize rejects any other version with a FormatException, and
 * Serialize always writes version 1.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music.QueryExtensions;

namespace Zalsabex.Broker.Music
{
  public static class FolderItemQueryCriteriaSerializer
  {
    public static FolderItemQueryCriteria Deserialize(Library library, byte[] bytes)
    {
      var message = (MusicQuery.FolderItemCriteria) global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);
      // The version is checked before any field is read, so a message with an unknown layout is
      // never half-interpreted.
      if (message.Version != 1) throw new FormatException("unsupported version for folder item query: " + message.Version);

      // An absent ordering or direction becomes the enum's zero value through GetValueOrDefault,
      // and the text filter is copied as is.
      return new FolderItemQueryCriteria { Ordering = new FolderItemQueryOrdering { Ordering = (FolderItemOrdering) message.Ordering.GetValueOrDefault(), Direction = (OrderingDirection) message.Direction.GetValueOrDefault() }, TextFilter = message.TextFilter };
    }

    public static byte[] Serialize(Library library, FolderItemQueryCriteria criteria)
    {
      // Enum values are cast to int and passed through ToQueryEnum to fit the message's field
      // types.
      return global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(new MusicQuery.FolderItemCriteria { Version = 1, Ordering = ((int)criteria.Ordering.Ordering).ToQueryEnum(), Direction = ((int)criteria.Ordering.Direction).ToQueryEnum(), TextFilter = criteria.TextFilter });
    }
  }
}
