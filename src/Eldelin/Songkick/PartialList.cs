/*
 * Holds one page of a paged result: the parsed items plus the page number, page size and total
 * count that came with them.
 */
using System.Collections.Generic;
using System.Linq;

using Base;

namespace Eldelin.Songkick
{
    public class PartialList<T>
    {
        public List<T> Items      { get; set; }
        public int     Page       { get; set; }
        public int     PerPage    { get; set; }
        public int     TotalCount { get; set; }

        public override string ToString()
        {
            return string.Format("{{ Items = {0}, Page = {1}, PerPage = {2}, TotalCount = {3} }}", "{" + string.Join(",", Items) + "}", Page, PerPage, TotalCount);
        }

        public PartialList() { }

        public static PartialList<T> FromJSON(string json, string field, System.Func<object, T> transform)
        {
            return FromJSONObj(SongkickUtils.Decode(json), field, transform);
        }

        /// <summary>
        /// Items come from the named array under results, each mapped through transform, while the
        /// paging numbers sit beside results at the top level. With page 2, perPage 50 and
        /// totalEntries 120, this page covers entries 51 to 100 and a third page remains.
        /// </summary>
        public static PartialList<T> FromJSONObj(object obj, string field, System.Func<object, T> transform)
        {
            return new PartialList<T>()
            {
                Items       = SongkickUtils.GetList<T>(SongkickUtils.GetObject(obj, "results"), field, transform),
                Page        = SongkickUtils.GetInt(obj, "page"),
                PerPage     = SongkickUtils.GetInt(obj, "perPage"),
                TotalCount  = SongkickUtils.GetInt(obj, "totalEntries"),
            };
        }
    }
}
