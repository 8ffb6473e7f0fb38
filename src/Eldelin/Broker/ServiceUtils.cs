/*
 * Converts optional image URLs and release years or dates into broker API values, returning null
 * or an empty list when there is no input.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
    public static class ServiceUtils
    {
        public static DataList<Zalsabex.Broker.Api.Image> GetImageList(string imageurl)
        {
            // A null URL gives the shared empty list; otherwise the result is a one-image list.
            if (imageurl == null) return EmptyDataList<Zalsabex.Broker.Api.Image>.Instance;

            return new ImmutableDataList<Zalsabex.Broker.Api.Image>(new Zalsabex.Broker.Api.Image[] { ImageCollection.GetApiImageFromUrl(imageurl) });
        }

        /// <summary>
        /// A null year gives null; otherwise the result is a date with only Year set.
        /// </summary>
        public static NullDate GetNullDate(int? release_year)
        {
            if (release_year == null) return null;

            return new NullDate { Year = release_year.Value };
        }

        /// <summary>
        /// In this overload 0 means no year. For example, 0 gives null and 1999 gives a date with
        /// Year 1999.
        /// </summary>
        public static NullDate GetNullDate(int release_year)
        {
            if (release_year == 0) return null;

            return new NullDate { Year = release_year };
        }

        /// <summary>
        /// A full date takes precedence over the year. With both 1999 and a date given, the date is
        /// used; with neither, the result is null.
        /// </summary>
        public static NullDate GetNullDate(int? release_year, DateTime? release_date)
        {
            if (release_date != null) return new NullDate(release_date.Value);

            if (release_year != null) return new NullDate { Year = release_year.Value };

            return null;
        }

        /// <summary>
        /// Uses the same precedence as the overload above, then converts the result with ToMessage.
        /// </summary>
        public static Msg.Common.DateTime GetCMSGDateTime(int? release_year, DateTime? release_date)
        {
            if (release_date != null) return new NullDate(release_date.Value).ToMessage();

            if (release_year != null) return new NullDate { Year = release_year.Value }.ToMessage();

            return null;
        }
    }
}
