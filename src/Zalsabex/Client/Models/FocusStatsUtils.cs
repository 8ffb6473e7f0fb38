/*
 * Selects and sorts genre histogram entries for display: the top-level genres, or the subgenres of
 * a named parent, ordered by a comparer built from a sort-method string. Names of default genres
 * are compared in their localized form for the current UI language.
 */
using System;
using System.Linq;
using Base;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Eldelin;
using Exception = System.Exception;

namespace Zalsabex.Client.Models
{
    public static class FocusStatsUtils
    {
        /// <summary>
        /// True if any genre with a nonzero count has a parent of that name; a null list gives
        /// false. Matching is by parent name, not by identity.
        /// </summary>
        public static bool HasSubgenres(
            System.Collections.Generic.IList<HistogramItem<GenreLite>> AllGenres,
            string genre)
        {
            if (AllGenres == null)
                return false;

            return AllGenres.Where(g => g.Count > 0 && g.Value.Parent != null && g.Value.Parent.Name == genre).Any();
        }

        public static System.Collections.Generic.IList<HistogramItem<GenreLite>> GetSubgenres(
            System.Collections.Generic.IList<HistogramItem<GenreLite>> AllGenres,
            string genre,
            string sortmethod)
        {
            // A null list gives a new empty list rather than null.
            if (AllGenres == null)
                return new System.Collections.Generic.List<HistogramItem<GenreLite>>();

            // Same filter as HasSubgenres, so zero-count subgenres are left out.
            var items = AllGenres.Where(g => g.Count > 0 && g.Value.Parent != null && g.Value.Parent.Name == genre)
                .ToList();
            var comparer = GetGenreLiteItemComparer(sortmethod);
            items.Sort(comparer);
            return items;
        }

        public static System.Collections.Generic.IList<HistogramItem<GenreLite>> GetGenres(
            System.Collections.Generic.IList<HistogramItem<GenreLite>> AllGenres,
            string sortmethod)
        {
            if (AllGenres == null)
                return new System.Collections.Generic.List<HistogramItem<GenreLite>>();

            // Top-level genres are those without a parent; unlike subgenres, zero counts are kept.
            var items = AllGenres.Where(x => x.Value.Parent == null).ToList();
            var comparer = GetGenreLiteItemComparer(sortmethod);
            items.Sort(comparer);
            return items;
        }

        /// <summary>
        /// For "alphabetical", orders by localized name, with ties broken by higher count first.
        /// Any other value orders priority items first, then higher count, then localized name.
        /// Example: a priority genre with count 3 comes before a non-priority genre with count 10.
        /// </summary>
        public static System.Collections.Generic.Comparer<HistogramItem<GenreLite>> GetGenreLiteItemComparer(
            string sortmethod)
        {
            // May be null when no current language is set; it is passed on unchanged to the string
            // comparer and the genre lookup.
            var lang = RootBase.Instance.Languages.CurrentLanguage?.Tag;
            var localDict = LocalizationDict.Instance;
            var stringCompare = global::Base.Utils.GetLocalizedStringComparer(lang);
            var itemLocalNameCompare = System.Collections.Generic.Comparer<HistogramItem<GenreLite>>.Create(
                (a, b) =>
                {
                    // Default genres are compared by their localized names; other genres by their
                    // stored names.
                    var a_name = a.Value.IsDefaultGenre
                        ? localDict.LookupLocalizedGenre(lang, a.Value.Name)
                        : a.Value.Name;
                    var b_name = b.Value.IsDefaultGenre
                        ? localDict.LookupLocalizedGenre(lang, b.Value.Name)
                        : b.Value.Name;
                    return stringCompare.Compare(a_name, b_name);
                });
            return System.Collections.Generic.Comparer<HistogramItem<GenreLite>>.Create(
                (a, b) =>
                {
                    if (sortmethod == "alphabetical")
                    {
                        int basicSort = itemLocalNameCompare.Compare(a, b);
                        if (basicSort == 0)
                        {
                            return b.Count - a.Count;
                        }
                        return basicSort;
                    }

                    if (a.IsPriority != b.IsPriority)
                    {
                        return a.IsPriority ? -1 : 1;
                    }

                    var result = b.Count - a.Count;
                    return result == 0 ? itemLocalNameCompare.Compare(a, b) : result;
                });
        }
    }
}
