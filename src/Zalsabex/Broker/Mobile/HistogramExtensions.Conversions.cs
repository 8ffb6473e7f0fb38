/*
 * Converts histogram entries (a value plus a count) to and from JSON lists for the mobile broker
 * API. Each serialize overload maps every HistogramItem<T> to a typed histogram item, sets its
 * Value to a string, int or nested object, calls ToJson on it and gathers the results with
 * AsJList. Each deserialize method runs every element through the matching FromJson and drops
 * nulls. A null input gives an empty list in both directions. Genre values go through GenreToApi
 * and then the private recursive ToGenreValue, which rebuilds the parent-genre chain.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Mobile
{
    public static class HistogramExtensions
    {
        #region JSON Serialization


        #region Serialize


        /// <summary>
        /// The null-conditional Select combined with ?? means a null sequence gives a new empty
        /// JList rather than a null result or an exception; every overload below follows the same
        /// pattern.
        /// </summary>
        public static JList ToJsonList(this IEnumerable<HistogramItem<AlbumType>> items)
        {
            return items?.Select(item => new HistogramAlbumTypeItem
            {
                Value = item.Value.ToString(),
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<PerformerType>> items)
        {
            // Performer types reuse HistogramStringItem instead of a dedicated item type, so their
            // JSON has the same shape as the plain string overload and can be read with
            // ToStringHistograms.
            return items?.Select(item => new HistogramStringItem
            {
                Value = item.Value.ToString(),
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<FileFormat>> items)
        {
            return items?.Select(item => new HistogramFileFormatItem
            {
                Value = item.Value.ToString(),
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<GenreLite>> items, string uiLanguage)
        {
            // GenreToApi builds a JDictionary for the genre in the requested UI language, and
            // ToGenreValue then copies its fields into the typed GenreValue, including any parent
            // genres.
            return items?.Select(item => new HistogramGenreItem
            {
                Value = item.Value.GenreToApi(uiLanguage, null, true).ToGenreValue(),
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<ImageSize>> items)
        {
            // Unlike the other enum overloads, the enum name is lowercased with the current
            // culture, so a member named Large would be written as "large".
            return items?.Select(item => new HistogramImageSizeItem
            {
                Value = item.Value.ToString().ToLower(),
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<int>> items)
        {
            return items?.Select(item => new HistogramIntItem
            {
                Value = item.Value,
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<Location>> items)
        {
            // Locations are written as a nested object holding FocusDisplayName and the location
            // id converted to a string, not as a bare value.
            return items?.Select(item => new HistogramLocationItem
            {
                Value = new HistogramLocationItem.LocationValue
                {
                    Name = item.Value.FocusDisplayName,
                    Id = item.Value.LocationId.ToString()
                },
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<PerformerLite>> items, Context cx, BrowseSettings settings)
        {
            // The performer name depends on both the context and the browse settings, so the same
            // histogram can give different names for different callers; the id goes through
            // TinySooidToApi.
            return items?.Select(item => new HistogramPerformerItem
            {
                Value = new HistogramPerformerItem.PerformerValue
                {
                    Name = item.Value.PerformerNameForMobile(cx, settings),
                    Id = item.Value.PerformerId.TinySooidToApi()
                },
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }


        public static JList ToJsonList(this IEnumerable<HistogramItem<string>> items)
        {
            return items?.Select(item => new HistogramStringItem
            {
                Value = item.Value,
                Count = item.Count
            }.ToJson()).AsJList() ?? new JList();
        }

        #endregion Serialize

        #region Deserialize

        public static List<HistogramAlbumTypeItem> ToAlbumTypeHistograms(this JList jlist)
        {
            // Entries for which FromJson returns null are skipped without any error, so the result
            // can be shorter than the input list; the other readers below behave the same way.
            return jlist?.Select(HistogramAlbumTypeItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramAlbumTypeItem>();
        }


        public static List<HistogramFileFormatItem> ToFileFormatHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramFileFormatItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramFileFormatItem>();
        }


        public static List<HistogramGenreItem> ToGenreHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramGenreItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramGenreItem>();
        }


        public static List<HistogramImageSizeItem> ToImageSizeHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramImageSizeItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramImageSizeItem>();
        }


        public static List<HistogramIntItem> ToIntHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramIntItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramIntItem>();
        }


        public static List<HistogramLocationItem> ToLocationHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramLocationItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramLocationItem>();
        }


        public static List<HistogramPerformerItem> ToPerformerHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramPerformerItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramPerformerItem>();
        }


        public static List<HistogramStringItem> ToStringHistograms(this JList jlist)
        {
            return jlist?.Select(HistogramStringItem.FromJson).Where(x => x != null).ToList() ?? new List<HistogramStringItem>();
        }

        #endregion Deserialize

        #endregion JSON Serialization

        /// <summary>
        /// Recursion follows parentGenre until it is missing or is not a JDictionary; the as cast
        /// then gives null and the chain ends. For example, a genre with one parent that has no
        /// parent becomes a two-level chain whose top ParentGenre is null.
        /// </summary>
        private static HistogramGenreItem.GenreValue ToGenreValue(this JDictionary json)
        {
            if (json == null)
                return null;

            return new HistogramGenreItem.GenreValue
            {
                Name = json.GetOptString("name"),
                LocalizedName = json.GetOptString("localizedName"),
                ImageUri = json.GetOptString("imageUri"),
                ParentGenre = (json.GetOptObject("parentGenre") as JDictionary).ToGenreValue()
            };
        }
    }
}
