/*
 * Carries the settings that decide how music items are sorted: language and culture, name order,
 * album date preference, profile, hidden items, various-artists handling, language preferences and
 * a random seed. The constructor builds two sets of tie-break comparers, the fallback orderings
 * and the MutationAwareComparer properties, and each is given this instance rather than a copy of
 * its settings. Equals and GetHashCode cover the same settings, so two instances with matching
 * values count as equal. The culture used for string comparison is resolved lazily from Language
 * and cached until Language changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Base;
using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    public sealed class SortEnv
    {
        private string _languagepreferenceskey;
        private string _language;
        private CultureInfo _cultureInfo;
        /// <summary>
        /// Setting Language to null here returns early, because the backing field already starts
        /// null. The culture is therefore resolved on first use, not here.
        /// </summary>
        public SortEnv()
        {
            ProfileId = Profile.DummyProfileId;
            Language = null;
            OrderByLastFirstName = false;
            OrderComposersByLastFirstName = true;
            SortAsComposer = false;
            AlbumDatePreference = AlbumDatePreference.Auto;  
            IncludeHidden = false;
            VariousArtistsSortKey = null;
            LanguagePreferences = null;
            TrackFallbackOrdering = new TrackFallbackOrdering(this);
            // Each reversed ordering is derived from the forward ordering assigned just before it,
            // so every pair must keep this order.
            TrackFallbackOrderingReversed = TrackFallbackOrdering.Reverse();
            AlbumFallbackOrdering = new AlbumFallbackOrdering(this);
            AlbumFallbackOrderingReversed = AlbumFallbackOrdering.Reverse();
            WorkFallbackOrdering = new WorkFallbackOrdering(this);
            WorkFallbackOrderingReversed = WorkFallbackOrdering.Reverse();
            PerformanceFallbackOrdering = new PerformanceFallbackOrdering(this);
            PerformanceFallbackOrderingReversed = PerformanceFallbackOrdering.Reverse();
            PerformerFallbackOrdering = new PerformerFallbackOrdering(this);
            PerformerFallbackOrderingReversed = PerformerFallbackOrdering.Reverse();
            ComposerFallbackOrdering = new ComposerFallbackOrdering(this);
            ComposerFallbackOrderingReversed = ComposerFallbackOrdering.Reverse();
            FolderItemFallbackOrdering = new FolderItemFallbackOrdering(this);
            FolderItemFallbackOrderingReversed = FolderItemFallbackOrdering.Reverse();
            
            // Fills the internal MutationAwareComparer properties, which are separate from the
            // fallback orderings assigned above.
            BuildFallbackComparers();
        }

        public Library Library { get; set; }
        public IList<string> LanguagePreferences { get; set; }

        /// <summary>
        /// Comma-joined form of LanguagePreferences; for example, ["en", "fr"] gives "en,fr". It is
        /// null while LanguagePreferences is null. It is stored on the first non-null read and
        /// returned as stored on later reads. GetHashCode uses it in place of the list.
        /// </summary>
        public string LanguagePreferencesKey
        {
            get
            {
                if (LanguagePreferences is null)
                    return null;
                
                return _languagepreferenceskey
                       ??= string.Join(",",LanguagePreferences);
            }
        }
        public bool OrderByLastFirstName { get; set; }
        public bool OrderComposersByLastFirstName { get; set; }
        public bool SortAsComposer { get; set; }
        public bool IncludeHidden { get; set; }
        public AlbumDatePreference AlbumDatePreference { get; set; }
        public Sooid ProfileId { get; set; }
        public Guid ProfileIdGuid => ProfileId.GuidData;
        public string VariousArtistsSortKey { get; set; }
        public bool OrderVariousArtistsByAlbumTitle { get; set; }
        public int RandomSeed { get; set; }

        /// <summary>
        /// Replacing the language drops the cached culture, so LanguageCultureInfo resolves the new
        /// one. Assigning the same value keeps the cache.
        /// </summary>
        public string Language
        {
            get { return _language; }
            set
            {
                if (_language == value) return;
                _language = value;
                _cultureInfo = null;
            }
        }

        /// <summary>
        /// An unknown culture name or a null language falls back to the current culture. That
        /// fallback is cached too, so the exception or warning is logged once until Language
        /// changes.
        /// </summary>
        public CultureInfo LanguageCultureInfo
        {
            get
            {
                if (_cultureInfo == null)
                {
                    if (_language != null)
                    {
                        try
                        {
                            _cultureInfo = CultureInfo.GetCultureInfo(_language);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteException("Failed to get culture info for language " + _language, ex);
                            _cultureInfo = CultureInfo.CurrentCulture;
                        }
                    }
                    else
                    {
                        Log.WriteWarning("null SortEnv language. Defaulting to current culture.");
                        _cultureInfo = CultureInfo.CurrentCulture;
                    }
                }

                return _cultureInfo;
            }
        }

        /// <summary>
        /// A null seed is treated as 0, so a random sort without a seed gets a fresh one.
        /// </summary>
        public static int NormalizeSeed(bool isRandom, int? seed)
        {
            return NormalizeSeed(isRandom, seed.GetValueOrDefault());
        } 
        
        /// <summary>
        /// Non-random sorts always get 0. A random sort keeps a nonzero seed, so 42 stays 42. Seed
        /// 0 is replaced by a draw from 1 to int.MaxValue - 1, so 0 only ever marks non-random
        /// sorts.
        /// </summary>
        public static int NormalizeSeed(bool isRandom, int seed)
        {
            if (!isRandom) return 0;

            if (seed == 0)
            {
                return System.Random.Shared.Next(1, int.MaxValue);
            }

            return seed;
        }

        /// <summary>
        /// Compares the same settings that GetHashCode hashes; Library and SortAsComposer are not
        /// among them. A setting added to one of the two methods must be added to the other, or
        /// equal instances could hash differently.
        /// </summary>
        public override bool Equals(object o)
        {
            var b = o as SortEnv;
            if (b == null) return false;
            // LanguagePreferences match when both are null, or when both are set and hold the same
            // strings in the same order. The null-ness test before SequenceEqual means it is never
            // reached with a null list.
            return b.Language == Language
                   && b.OrderByLastFirstName == OrderByLastFirstName
                   && b.OrderComposersByLastFirstName == OrderComposersByLastFirstName
                   && b.AlbumDatePreference == AlbumDatePreference 
                   && b.ProfileId == ProfileId 
                   && b.IncludeHidden == IncludeHidden
                   && b.VariousArtistsSortKey == VariousArtistsSortKey
                   && b.OrderVariousArtistsByAlbumTitle == OrderVariousArtistsByAlbumTitle
                   && b.LanguagePreferences == null == (LanguagePreferences == null)
                   && b.RandomSeed == RandomSeed
                   && (b.LanguagePreferences == null || b.LanguagePreferences.SequenceEqual(LanguagePreferences));
        }

        // The fallback orderers are used to sort the things when the active
        // sort settings specify non-random a criteria that ties, or where the
        // active sort criteria gives no information, e.g. all compositions
        // have 1 or 0 performances
        public IComparer<ISortableWork> WorkFallbackOrdering { get; private set; }
        /// <summary>
        /// Each Reversed property holds the result of Reverse on its forward ordering, made once in
        /// the constructor.
        /// </summary>
        public IComparer<ISortableWork> WorkFallbackOrderingReversed { get; private set; }
        public IComparer<ISortablePerformance> PerformanceFallbackOrdering { get; private set; }
        public IComparer<ISortablePerformance> PerformanceFallbackOrderingReversed { get; private set; }
        public IComparer<ISortablePerformer> PerformerFallbackOrdering { get; private set; }
        public IComparer<ISortablePerformer> PerformerFallbackOrderingReversed { get; private set; }
        public IComparer<ISortablePerformer> ComposerFallbackOrdering { get; private set; }
        public IComparer<ISortablePerformer> ComposerFallbackOrderingReversed { get; private set; }
        public IComparer<ISortableTrack> TrackFallbackOrdering { get; private set; }
        public IComparer<ISortableTrack> TrackFallbackOrderingReversed { get; private set; }
        public IComparer<ISortableAlbum> AlbumFallbackOrdering { get; private set; }
        public IComparer<ISortableAlbum> AlbumFallbackOrderingReversed { get; private set; }
        public IComparer<FolderItem> FolderItemFallbackOrdering { get; private set; }
        public IComparer<FolderItem> FolderItemFallbackOrderingReversed { get; private set; }

        /// <summary>
        /// The Get methods return the stored forward or reversed ordering, so callers get the same
        /// instances on every call.
        /// </summary>
        public IComparer<ISortableTrack> GetTrackFallbackOrdering(bool asc)
        {
            return asc ? TrackFallbackOrdering : TrackFallbackOrderingReversed;
        }
        public IComparer<ISortableAlbum> GetAlbumFallbackOrdering(bool asc)
        {
            return asc ? AlbumFallbackOrdering : AlbumFallbackOrderingReversed;
        }
        public IComparer<ISortablePerformer> GetPerformerFallbackOrdering(bool asc)
        {
            return asc ? PerformerFallbackOrdering : PerformerFallbackOrderingReversed;
        }
        public IComparer<ISortablePerformer> GetComposerFallbackOrdering(bool asc)
        {
            return asc ? ComposerFallbackOrdering : ComposerFallbackOrderingReversed;
        }
        public IComparer<ISortableWork> GetWorkFallbackOrdering(bool asc)
        {
            return asc ? WorkFallbackOrdering : WorkFallbackOrderingReversed;
        }
        public IComparer<ISortablePerformance> GetPerformanceFallbackOrdering(bool asc)
        {
            return asc ? PerformanceFallbackOrdering : PerformanceFallbackOrderingReversed;
        }

        public IComparer<FolderItem> GetFolderItemFallbackOrdering(bool asc)
        {
            return asc ? FolderItemFallbackOrdering : FolderItemFallbackOrderingReversed;
        }

        /// <summary>
        /// Built by BuildFallbackComparers from key selectors; the track comparer nests the album
        /// comparer.
        /// </summary>
        internal MutationAwareComparer<ISortableAlbum>     AlbumFallbackComparer { get; private set; }
        internal MutationAwareComparer<ISortableTrack>     TrackFallbackComparer { get; private set; }
        internal MutationAwareComparer<ISortablePerformer> PerformerFallbackComparer { get; private set; }
        internal MutationAwareComparer<ISortablePerformer> ComposerFallbackComparer { get; private set; }
        internal MutationAwareComparer<ISortableWork>      WorkFallbackComparer { get; private set; }
        internal MutationAwareComparer<ISortablePerformance> PerformanceFallbackComparer { get; private set; }
        
        /// <summary>
        /// Packs a date into one sortable number: 1999-07-04 gives 19990000 + 700 + 4 = 19990704.
        /// With month and day each below 100, numeric order matches date order. A date with month
        /// and day 0, such as 1999-00-00 → 19990000, sorts before any day of that year.
        /// </summary>
        internal static int NullDateToInt(NullDateValue d)
        {
            return d.Year * 10000 + d.Month * 100 + d.Day;
        }

        /// <summary>
        /// Keys in order are the performed-by sort key, the release year only (not month or day),
        /// the localized title, and AlbumId last, so two albums tie only when their ids are equal.
        /// The descending flag is applied to every key.
        /// </summary>
        internal MutationAwareComparer<ISortableAlbum> BuildAlbumFallback(bool descending = false)
        {
            var env = this;
                    
            var x = ComparerBuilderFactory<ISortableAlbum>.For<LibraryAlbum>()
                .ThenByString(album => album.GetPerformedBySortKey(env),
                    env.LanguageTitleStringCompare, descending, true)
                .ThenBy(album => album.GetDate(env).HasValue
                        ? (int?)album.GetDate(env).Year
                       : (int?)null
                    , descending, !descending)
                .ThenByString(album => album.GetLocalizedSortKey(env),
                    env.LanguageStringCompare, descending, true)
                .ThenBy(album => album.AlbumId, descending)
                .Compile();
            return x;
        }
        
        /// <summary>
        /// The album comparer is built first because the track comparer uses it to order tracks by
        /// their album before media and track numbers.
        /// </summary>
        void BuildFallbackComparers()
        {
            var env = this;
            AlbumFallbackComparer = BuildAlbumFallback();
            
            TrackFallbackComparer = ComparerBuilderFactory<ISortableTrack>.For<LibraryTrack>()
                .ThenByNested(track => track.Album, AlbumFallbackComparer)
                .ThenBy(track => track.MediaNumber, false)
                .ThenBy(track => track.TrackNumber, false)
                .ThenBy(track => track.SortKey, false)
                .ThenBy(track => track.TrackId, false)
                .Compile();

            PerformerFallbackComparer = ComparerBuilderFactory<ISortablePerformer>.For<LibraryPerformer>()
                .ThenByString(p => p.GetPerformerSortKey(env), env.LanguageTitleStringCompare, false, true)
                .ThenBy(p => p.PerformerId, false)
                .Compile();

            ComposerFallbackComparer = ComparerBuilderFactory<ISortablePerformer>.For<LibraryPerformer>()
                .ThenByString(p => p.GetComposerSortKey(env), env.LanguageTitleStringCompare, false, true)
                .ThenBy(p => p.PerformerId, false)
                .Compile();
            
            // Works are ordered by composers, then title key, then performance count, with a
            // missing count read as 0. The count key is the only one passed true, so works with
            // more performances come first.
            WorkFallbackComparer = ComparerBuilderFactory<ISortableWork>.For<LibraryWork>()
                .ThenByString(w => w.GetComposersSortKey(env), env.LanguageTitleStringCompare, false, true)
                .ThenByString(w => w.SortKey, env.LanguageTitleStringCompare, false, true)
                .ThenBy(w => w.GetPerformanceCount(env) ?? 0, true)
                .ThenBy(w => w.WorkId, false)
                .Compile();
            
            // Performances are ordered by their date packed with NullDateToInt, then by id. Dates
            // without a value map to null.
            PerformanceFallbackComparer = ComparerBuilderFactory<ISortablePerformance>.For<LibraryPerformance>()
                .ThenBy(p => p.GetDate(env).HasValue
                    ? (int?)NullDateToInt(p.GetDate(env))
                    : (int?)null, false, true)
                .ThenBy(p => p.PerformanceId, false)
                .Compile();
        }

        /// <summary>
        /// Hashes the same settings as Equals. LanguagePreferences enters through its joined key,
        /// so lists with equal items in equal order hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hc = new HashCode();

            hc.Add(Language);
            hc.Add(OrderByLastFirstName);
            hc.Add(OrderComposersByLastFirstName);
            hc.Add(AlbumDatePreference);
            hc.Add(ProfileId);
            hc.Add(IncludeHidden);
            hc.Add(VariousArtistsSortKey);
            hc.Add(OrderVariousArtistsByAlbumTitle);
            hc.Add(LanguagePreferencesKey);
            hc.Add(RandomSeed);
            return hc.ToHashCode();
        }

        public override string ToString()
        {
            return $"Lang={Language}, " +
                   $"LastFirst={OrderByLastFirstName}, " +
                   $"ComposerLastFirst={OrderComposersByLastFirstName}, " +
                   $"AlbumDate={AlbumDatePreference}, " +
                   $"Profile={ProfileId}, " +
                   $"Hidden={IncludeHidden}, " + 
                   $"VA={VariousArtistsSortKey}, " + 
                   $"VAByTitle={OrderVariousArtistsByAlbumTitle}, " + 
                   $"Seed={RandomSeed}";
        }

        /// <summary>
        /// Culture-aware comparison using the culture from LanguageCultureInfo with default
        /// options, so case and accents are significant.
        /// </summary>
        public int LanguageStringCompare(string x, string y)
        {
            return String.Compare(x, y, LanguageCultureInfo, CompareOptions.None);
        }

        /// <summary>
        /// Uses the same culture but compares through TitleStringComparer. The album, performer,
        /// composer and work sort keys use this method, while the album's localized sort key uses
        /// LanguageStringCompare.
        /// </summary>
        public int LanguageTitleStringCompare(string x, string y)
        {
            return TitleStringComparer.Instance.LanguageCompare(x, y, LanguageCultureInfo);
        }
    }
}
