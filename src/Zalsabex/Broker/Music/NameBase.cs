/*
 * Gives immutable, name-based library objects lazily cached filter and sort keys, localized
 * variants for each language, text-search scores and an ordering. The keys come from
 * KeyNameHelper, applied to the name on first access. Localized strings are looked up only when a
 * localization category was supplied. Each language's name, filter key and sort key are then
 * stored in a concurrent dictionary and reused. Search scores and comparisons always use the
 * unlocalized sort key.
 */
using System;
using System.Collections.Concurrent;
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
    public abstract class NameBase<T> : ImmutableLibraryObject, ITextSearchNode<object>, IComparable<T> where T : NameBase<T>
    {
        readonly string _name;
        string _filterkey;
        string _sortkey;
        
        /// <summary>
        /// Maps a language to its localized name, filter key and sort key, filled on the first
        /// request for that language.
        /// </summary>
        protected ConcurrentDictionary<string, (string name, string filterkey, string sortkey)> _localizedDict;

        protected string _localizationCategory;

        public NameBase(LibraryMutationEnv env, string name, string localizationCategory = null)
        {
            _name = name;
            _localizedDict = new ConcurrentDictionary<string, (string name, string filterkey, string sortkey)>();
            _localizationCategory = localizationCategory;
        }

        public string Name => _name;

        public string FilterKey
        {
            get
            {
                // A null value means the key has not been computed yet. The stored result lets
                // later reads skip KeyNameHelper.
                if (_filterkey != null)
                {
                    return _filterkey;
                }

                return _filterkey = KeyNameHelper.DefaultFilterKey(_name);
            }
        }

        public string SortKey
        {
            get
            {
                if (_sortkey != null)
                {
                    return _sortkey;
                }

                return _sortkey = KeyNameHelper.DefaultSortKey(_name);
            }
        }

        public (string name, string filterkey, string sortkey) GetLocalizedStrings(string language)
        {
            // Without a category, or with a null or empty language, the base name and its keys are
            // returned.
            if (_localizationCategory != null && !string.IsNullOrEmpty(language))
            {
                // On a cache miss, the localized name is looked up once and both keys are derived
                // from it, so all three stay consistent.
                if (!_localizedDict.TryGetValue(language, out (string name, string filterkey, string sortkey) item))
                {
                    var localizedname = LocalizationDict.Instance.LookupLocalizedTerm(language, _localizationCategory, _name);
                    var localizedfilterkey = KeyNameHelper.DefaultFilterKey(localizedname);
                    var localizedsortkey = KeyNameHelper.DefaultSortKey(localizedname);
                    item = (localizedname, localizedfilterkey, localizedsortkey);
                    _localizedDict[language] = item;
                }

                return item;
            }
            return (Name, FilterKey, SortKey);
        }

        public string GetLocalizedName(string language)
        {
            return GetLocalizedStrings(language).name;
        }
        
        public string GetLocalizedFilterKey(string language)
        {
            return GetLocalizedStrings(language).filterkey;
        }
        
        public string GetLocalizedSortKey(string language)
        {
            return GetLocalizedStrings(language).sortkey;
        }


        /// <summary>
        /// Both scores use the base sort key, so localized names do not affect search.
        /// </summary>
        double ITextSearchNode<object>.Score(object cx, TextQuery query)
        {
            return query.Score(SortKey);
        }

        double ITextSearchNode<object>.InstantScore(object cx, TextQuery query)
        {
            return query.Score(SortKey);
        }

        public override string ToString()
        {
            return $"{GetType().Name}[name={Name}]";
        }

        /// <summary>
        /// Orders by the unlocalized sort key using string.CompareTo, which compares by the current
        /// culture. A null argument throws.
        /// </summary>
        public int CompareTo(T other)
        {
            return SortKey.CompareTo(other.SortKey);
        }
    }
}
