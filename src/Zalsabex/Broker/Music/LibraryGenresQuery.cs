/*
 * Lists the library's genres that pass the parent, usage and depth limits in a genre query
 * criteria object, sorted by name or by relevance. The constructor resolves the criteria into
 * plain fields and a comparer; Perform runs Accepts on every genre in AllGenres and sorts the
 * survivors. Both comparers walk the two genres level by level through GetGenreAtLevel, and the
 * first level where the two differ decides the order. When one genre runs out of levels first, the
 * other one, with more levels, sorts first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    internal sealed class LibraryGenresQuery : IQueryCriteria<LibraryGenre>
    {
        private readonly Library _library;
        private readonly Zalsabex.Broker.Api.GenreQueryCriteria _req;
        private readonly LibraryGenre _limit_to_parent;
        private readonly bool _require_in_use;
        private readonly bool _require_directly_in_use;
        private readonly int _maximum_level;
        private readonly IComparer<LibraryGenre> _ordering;

        public LibraryGenresQuery(Library library, Sooid profileid, Zalsabex.Broker.Api.GenreQueryCriteria req)
        {
            _library = library;
            _req = req;

            // Resolved once here; a null LimitToParent means no parent restriction in Accepts.
            _limit_to_parent = _req.LimitToParent == null ? null : _library.GetGenre(_req.LimitToParent);
            _require_in_use = _req.RequireInUse ?? false;
            _require_directly_in_use = _req.RequireDirectlyInUse ?? false;
            // An absent MaximumLevel becomes int.MaxValue, so the level check in Accepts never
            // excludes anything.
            _maximum_level = _req.MaximumLevel ?? int.MaxValue;

            switch (req.Ordering.Ordering)
            {
                case GenreOrdering.Name:
                    _ordering = new GenreNameOrdering(req.UiLanguage);
                    break;
                case GenreOrdering.Relevance:
                    _ordering = new GenreRelevanceOrdering(req.UiLanguage);
                    break;
                // Any other ordering value makes the constructor throw, so the query is never
                // built.
                default:
                    throw new NotSupportedException();
            }
        }

        public List<LibraryGenre> Perform()
        {
            var result = new List<LibraryGenre>();
            foreach (var i in _library.AllGenres)
                if (Accepts(i)) result.Add(i);
            result.Sort(_ordering);
            return result;
        }

        public bool Accepts(LibraryGenre genre)
        {
            if (_limit_to_parent != null && !genre.HasAncestor(_limit_to_parent))
                return false;

            // RequireInUse tests HasReferences, while RequireDirectlyInUse tests HasAlbums; when
            // both are set, each must pass.
            if (_require_in_use && !genre.HasReferences)
                return false;

            if (_require_directly_in_use && !genre.HasAlbums)
                return false;

            // A genre whose Level equals MaximumLevel is kept; only levels above it are dropped.
            if (genre.Level > _maximum_level)
                return false;

            return true;
        }

        public IComparer<LibraryGenre> Ordering
        {
            get { return _ordering; }
        }

        private class GenreNameOrdering : IComparer<LibraryGenre>
        {
            // Note the janky change from culture/language to @language; the language_code 
            // sent from the remote UI frequently doesn't exist as a CultureInfo in Mono and we 
            // need to compare w/o bringing down the core. To get around this, instead of comparing
            // language_codes and looking for matching cultures, we just compare declared (preferred) 
            // languages for string ordering. The big change here is that the ordering/grouping in
            // browse lists is now driven by locale specific charater sets. For instance, Portuguese
            // and Spanish for Brazil might have different alphabetical ordering; whereas, the CD migrations
            // for Brazil tended to assume ordering based on the locale... so the end result here sounds fine
            // in my book.
            private System.Globalization.CultureInfo _cultureInfo;
            /// <summary>
            /// Picks which localized sort key is compared, while _cultureInfo decides how the two
            /// keys compare.
            /// </summary>
            private string _language;

            public GenreNameOrdering(string language)
            {
                _language = language;
                try
                {
                    // GetCultureInfo throws on an unknown or null name; the catch logs it and
                    // falls back to the current culture so the comparer is still built.
                    _cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(language);
                }
                catch (Exception ex)
                {
                    Log.WriteException("Unable to get CultureInfo for \"" + language + "\"", ex);
                    _cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                }
            }

            public int Compare(LibraryGenre x, LibraryGenre y)
            {
                // The same instance compares equal without walking its levels.
                if (x == y)
                    return 0;

                var result = 0;

                // The loop has no bound; it ends at the first level where either genre has no
                // entry or the two entries differ.
                for (int level = 0; ; level++)
                {
                    LibraryGenre x1 = x.GetGenreAtLevel(level);
                    LibraryGenre y1 = y.GetGenreAtLevel(level);

                    if (x1 == null && y1 == null)
                        return 0;
                    // x still has a genre at this level and y has none, so x sorts first.
                    if (x1 != null && y1 == null)
                        return -1;
                    if (y1 != null && x1 == null)
                        return 1;

                    if (x1 != y1)
                    {
                        // Case-insensitive comparison of the localized keys under the chosen
                        // culture.
                        result = String.Compare(x1.GetLocalizedSortKey(_language), y1.GetLocalizedSortKey(_language), _cultureInfo, System.Globalization.CompareOptions.IgnoreCase);
                        if (result != 0)
                            return result;
                        // Distinct genres with equal localized keys are separated by hash code, so
                        // they are not reported equal, though that order carries no meaning.
                        return x1.GetHashCode().CompareTo(y1.GetHashCode());
                    }
                }
            }
        }

        private class GenreRelevanceOrdering : IComparer<LibraryGenre>
        {
            private System.Globalization.CultureInfo _cultureInfo;
            private string _language;

            /// <summary>
            /// Unlike the name ordering, a null or empty language goes straight to the current
            /// culture without logging an exception.
            /// </summary>
            public GenreRelevanceOrdering(string language)
            {
                _language = language;
                try
                {
                    if (!string.IsNullOrEmpty(language))
                    {
                        _cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(language);
                    }
                    else
                    {
                        _cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteException("Unable to get CultureInfo for \"" + language + "\"", ex);
                    _cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                }
            }

            public int Compare(LibraryGenre x, LibraryGenre y)
            {
                if (x == y)
                    return 0;

                var result = 0;

                for (int level = 0; ; level++)
                {
                    LibraryGenre x1 = x.GetGenreAtLevel(level);
                    LibraryGenre y1 = y.GetGenreAtLevel(level);

                    if (x1 == null && y1 == null)
                        return 0;
                    if (x1 != null && y1 == null)
                        return -1;
                    if (y1 != null && x1 == null)
                        return 1;

                    if (x1 != y1)
                    {
                        // At the first differing level the genre with the higher GetRefCount sorts
                        // first: counts 7 and 3 put the 7 ahead; the localized key and then the
                        // hash code break ties.
                        result = y1.GetRefCount().CompareTo(x1.GetRefCount());
                        if (result != 0)
                            return result;
                        result = String.Compare(x1.GetLocalizedSortKey(_language), y1.GetLocalizedSortKey(_language), _cultureInfo, System.Globalization.CompareOptions.IgnoreCase);
                        if (result != 0)
                            return result;
                        return x1.GetHashCode().CompareTo(y1.GetHashCode());
                    }
                }
            }
        }

        public int? EstimatedMaximumCount
        {
            get { return null; }
        }

        public void NotifyEndUpdates()
        {
        }
    }
}
