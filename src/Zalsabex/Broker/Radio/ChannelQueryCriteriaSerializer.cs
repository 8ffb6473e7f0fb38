/*
 * Converts the API channel query criteria to and from a versioned binary message. Only version 1
 * is accepted. Enum values of zero are sent as absent fields and read back as zero, and flags that
 * are absent read back as false.
 */
using System;

using Messaging;


using Api = Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Radio
{
    public static class ChannelQueryCriteriaSerializer
    {

        public static Api.ChannelQueryCriteria Deserialize(Library library, byte[] bytes)
        {
            ChannelCriteria criteria = (ChannelCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);

            // A message of any other version is rejected here, before any field is read.
            if (criteria.Version != 1)
                throw new FormatException("unsupported version for channel query: " + criteria.Version);

            return new Api.ChannelQueryCriteria
            {
                Ordering      = new Api.ChannelQueryOrdering
                {
                    Ordering  = (Api.ChannelOrdering)(criteria.Ordering ?? 0),
                    Direction = (Api.OrderingDirection)(criteria.Direction ?? 0),
                },
                TextFilter        = criteria.TextFilter,
                RequireIsPlayed   = criteria.RequireIsPlayed ?? false,
                RequireInLibrary  = criteria.RequireInLibrary ?? false,
            };
        }

        /// <summary>
        /// Maps 0 to null so that default enum values are left out of the message. Deserialize
        /// turns null back into 0, so a value of 0 round-trips.
        /// </summary>
        public static int? ToQueryEnum(this int i)          
        {
            return i == 0 ? null : i;
        }

        public static byte[] Serialize(Library library, Api.ChannelQueryCriteria criteria)
        {
            return PELRAVIAMessageHelper.EncodeBinaryMessage(new ChannelCriteria
            {
                Version          = 1,
                Ordering         = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
                Direction        = ((int)criteria.Ordering.Direction).ToQueryEnum(),
                TextFilter       = criteria.TextFilter,
                RequireIsPlayed  = criteria.RequireIsPlayed,
                RequireInLibrary = criteria.RequireInLibrary
            });
        }
    }
}
