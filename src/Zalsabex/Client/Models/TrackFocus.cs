/*
 * Holds a track browser filter as a list of signed filter units plus separate ordering, seed and
 * match-mode fields, and converts it to and from the library's TrackQueryCriteria. The criteria
 * constructor turns each required or excluded value into a unit with sign "+" or "-", and
 * ToQueryCriteria reverses this by picking units by exact type and sign. Bookmarks and clones both
 * go through that pair. Saving serializes ToQueryCriteria() through the library into Base64,
 * restoring deserializes it and calls the criteria constructor, and cloning calls the constructor
 * on a fresh query. The other members add, remove, count, find or clear units or change ordering
 * and modes, and every setter and clear method ends with a call to OnChanged or n().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// The filter units live in the inherited _list. Every member here reads or writes either that
    /// list or the private ordering and mode fields below, and those fields are kept outside the
    /// units.
    /// </summary>
    public class TrackFocus : BrowserFocus, IJumpTo
    {
        /// <summary>
        /// Ordering state kept outside the unit list. A new instance starts ordered by track title,
        /// descending. The criteria constructor replaces these fields and the seed from c.Ordering,
        /// and ToQueryCriteria writes them back, so they survive bookmarks and clones.
        /// </summary>
        private TrackOrdering _order = TrackOrdering.TrackTitle;
        private OrderingDirection _direction = OrderingDirection.Descending;
        private bool _lastnamesort;
        private bool _composerlastnamesort;
        private AlbumDatePreference _datesort;
        /// <summary>
        /// Seed for random ordering. The parameterless constructor and method_update_random_seed
        /// set it from the clock, the criteria constructor copies it from the query, and
        /// ToQueryCriteria passes it on unchanged.
        /// </summary>
        private int _order_random_seed;
        /// <summary>
        /// Match modes for labels, genres, performers, composers and production. They start at the
        /// default CriteriaMode value, are copied as they are from and to the criteria, and change
        /// only through the property_*_mode setters.
        /// </summary>
        private CriteriaMode _labels_mode;
        private CriteriaMode _genres_mode;
        private CriteriaMode _performer_mode;
        private CriteriaMode _composer_mode;
        private CriteriaMode _production_mode;

        /// <summary>
        /// Starts an empty filter. No units are added, the ordering keeps the field initializers,
        /// and only the seed is set here.
        /// </summary>
        public TrackFocus()
        {
            // Masking the ticks to the low 31 bits keeps the value within 0..2147483647, so
            // Convert.ToInt32 cannot overflow. A tick count of 0x1_8000_0005, for example, gives a
            // seed of 5.
            _order_random_seed = Convert.ToInt32((DateTime.UtcNow.Ticks & 0x7fffffff));
        }

        /// <summary>
        /// Rebuilds the filter units from a library query. A null list in the criteria would throw
        /// in these loops, so every list is expected to be non-null.
        /// </summary>
        public TrackFocus(TrackQueryCriteria c)
        {
            // Field initializers run before this body, so each ordering field starts at its
            // default and is then replaced from c.Ordering, which must be non-null. The seed comes
            // from the criteria rather than the clock, so a random order comes back in the same
            // sequence after a restore or a clone.
            _direction = c.Ordering.Direction;
            _order = c.Ordering.Ordering;
            _lastnamesort = c.Ordering.OrderByLastFirstName;
            _composerlastnamesort = c.Ordering.OrderComposersByLastFirstName;
            _datesort = c.Ordering.AlbumDatePreference;
            _order_random_seed = c.Ordering.RandomSeed;

            // Each list entry becomes its own unit, so a list that names the same performer twice
            // produces two units. Required entries get sign "+" and excluded entries get "-".
            // Along with the exact unit type, that sign is all ToQueryCriteria uses to sort the
            // units back into lists.
            foreach (var f in c.RequireMainPerformers)
                Add(new MainPerformerFocusUnit(f) { Parent = this, PlusMinus = "+" });

            foreach (var f in c.ExcludeMainPerformers)
                Add(new MainPerformerFocusUnit(f) { Parent = this, PlusMinus = "-" });

            foreach (var f in c.RequirePerformers)
                Add(new PerformerFocusUnit(f) { Parent = this, PlusMinus = "+" });

            foreach (var f in c.ExcludePerformers)
                Add(new PerformerFocusUnit(f) { Parent = this, PlusMinus = "-" });

            // Production credits are loaded the same way as performers. ToQueryCriteria later
            // reads all four performer-like unit kinds through PerformerLiteFocusUnit.Value.
            foreach (var f in c.RequireProduction)
                Add(new ProductionFocusUnit(f) { Parent = this, PlusMinus = "+" });

            foreach (var f in c.ExcludeProduction)
                Add(new ProductionFocusUnit(f) { Parent = this, PlusMinus = "-" });

            foreach (var f in c.RequireComposers)
                Add(new ComposerFocusUnit(f) { Parent = this, PlusMinus = "+" });

            foreach (var f in c.ExcludeComposers)
                Add(new ComposerFocusUnit(f) { Parent = this, PlusMinus = "-" });

            foreach (var t in c.RequireTags)
                Add(new TagFocusUnit(t) { Parent = this, PlusMinus = "+" });

            foreach (var t in c.ExcludeTags)
                Add(new TagFocusUnit(t) { Parent = this, PlusMinus = "-" });

            // Label units are built with the parameterless constructor and take their string
            // through Value, as the string genre units do below. The other unit kinds receive
            // their value through the constructor.
            foreach (var t in c.RequireLabels)
                Add(new LabelFocusUnit() { Parent = this, Value = t, PlusMinus = "+" });

            foreach (var t in c.ExcludeLabels)
                Add(new LabelFocusUnit() { Parent = this, Value = t, PlusMinus = "-" });

            foreach (var l in c.RequireLocations)
                Add(new LocationFocusUnit(l) { Parent = this, PlusMinus = "+" });

            foreach (var l in c.ExcludeLocations)
                Add(new LocationFocusUnit(l) { Parent = this, PlusMinus = "-" });

            // Only one genre form is loaded. GenreLiteFocusUnit is used when localized names are
            // on, and plain string GenreFocusUnit otherwise. The other form in the criteria is
            // ignored here.
            if (RootBase.Instance.Broker.Library.IsLocalizedNamesEnabled)
            {
                // With localized names on, only the object lists are read. For example, a criteria
                // object that holds only RequireGenres strings loads no genre units at all in this
                // mode.
                foreach (var g in c.RequireGenreObjects)
                    Add(new GenreLiteFocusUnit(g) { Parent = this, PlusMinus = "+" });

                foreach (var g in c.ExcludeGenreObjects)
                    Add(new GenreLiteFocusUnit(g) { Parent = this, PlusMinus = "-" });
            }
            else
            {
                foreach (var g in c.RequireGenres)
                    Add(new GenreFocusUnit() { Parent = this, Value = g, PlusMinus = "+" });

                foreach (var g in c.ExcludeGenres)
                    Add(new GenreFocusUnit() { Parent = this, Value = g, PlusMinus = "-" });
            }

            // A null MinDate or MaxDate leaves the year unit's bound untouched. Only the year part
            // of the date is kept.
            if (c.MinDate != null)
                Get<YearFocusUnit>().Min = c.MinDate.Year;

            if (c.MaxDate != null)
                Get<YearFocusUnit>().Max = c.MaxDate.Year;

            // The inverted flag is applied after the bounds, so it flips whichever range was set.
            if (c.InvertDateRange)
                Get<YearFocusUnit>().PlusMinus = "-";

            // Import dates are copied as whole values, while the year bounds above keep only the
            // year.
            if (c.MinImportDate != null)
                Get<ImportDateFocusUnit>().Min = c.MinImportDate;

            if (c.MaxImportDate != null)
                Get<ImportDateFocusUnit>().Max = c.MaxImportDate;

            // As with the year range, the inversion is applied after both bounds have been set.
            if (c.InvertImportDateRange)
                Get<ImportDateFocusUnit>().PlusMinus = "-";

            // The modes are plain copies. They are set whether or not any unit of that kind was
            // loaded.
            _labels_mode = c.LabelsMode;
            _genres_mode = c.GenresMode;
            _performer_mode = c.PerformersMode;
            _composer_mode = c.ComposersMode;
            _production_mode = c.ProductionMode;

            if (c.RequirePlayedInLastNDays != null)
            {
                // The nullable count is cast to int only inside the null check, so the cast never
                // sees a missing value.
                Get<PlayedInTheLastDaysFocusUnit>().Value = (int)c.RequirePlayedInLastNDays;
                Get<PlayedInTheLastDaysFocusUnit>().PlusMinus = "+";
            }

            // This runs after the Require branch and overwrites both Value and sign. When both are
            // present in the criteria, the exclude setting wins. The two day-count pairs and the
            // most-played pair below follow the same rule.
            if (c.ExcludePlayedInLastNDays != null)
            {
                Get<PlayedInTheLastDaysFocusUnit>().Value = (int)c.ExcludePlayedInLastNDays;
                Get<PlayedInTheLastDaysFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireImportedInLastNDays != null)
            {
                Get<AddedInTheLastDaysFocusUnit>().Value = (int)c.RequireImportedInLastNDays;
                Get<AddedInTheLastDaysFocusUnit>().PlusMinus = "+";
            }

            if (c.ExcludeImportedInLastNDays != null)
            {
                Get<AddedInTheLastDaysFocusUnit>().Value = (int)c.ExcludeImportedInLastNDays;
                Get<AddedInTheLastDaysFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireInTheMostPlayedN != null)
            {
                Get<MostPlayedFocusUnit>().Value = (int)c.RequireInTheMostPlayedN;
                Get<MostPlayedFocusUnit>().PlusMinus = "+";
            }

            if (c.ExcludeInTheMostPlayedN != null)
            {
                Get<MostPlayedFocusUnit>().Value = (int)c.ExcludeInTheMostPlayedN;
                Get<MostPlayedFocusUnit>().PlusMinus = "-";
            }

            // Ratings are loaded as one unit that holds both the required and the excluded sets.
            GetNoAdd<RatingFocusUnit>().LoadFrom(c.RequireRatings, c.ExcludeRatings);

            // Each audio-format unit is fetched per sign, so the required values and the excluded
            // values land in separate units.
            GetNoAdd<SampleRatesFocusUnit>("+").Add(c.RequireSampleRates);
            GetNoAdd<SampleRatesFocusUnit>("-").Add(c.ExcludeSampleRates);
            GetNoAdd<BitsPerSampleFocusUnit>("+").Add(c.RequireBitsPerSample);
            GetNoAdd<BitsPerSampleFocusUnit>("-").Add(c.ExcludeBitsPerSample);
            GetNoAdd<ChannelLayoutFocusUnit>("+").Add(c.RequireChannelLayout);
            GetNoAdd<ChannelLayoutFocusUnit>("-").Add(c.ExcludeChannelLayout);

            GetNoAdd<FileFormatsFocusUnit>("+").Add(c.RequireFileFormats);
            GetNoAdd<FileFormatsFocusUnit>("-").Add(c.ExcludeFileFormats);

            // Play count and lossy bit rate bounds are set one side at a time. A criteria object
            // with only MinPlayCount leaves the unit's Max untouched.
            if (c.MinPlayCount != null)
                Get<PlayCountFocusUnit>().Min = (int)c.MinPlayCount;

            if (c.MaxPlayCount != null)
                Get<PlayCountFocusUnit>().Max = (int)c.MaxPlayCount;

            if (c.MinLossyBitRate != null)
                Get<BitRateFocusUnit>().Min = (int)c.MinLossyBitRate;
            if (c.MaxLossyBitRate != null)
                Get<BitRateFocusUnit>().Max = (int)c.MaxLossyBitRate;

            // For every yes/no flag below, Require is checked first and the Exclude branch sits in
            // an else. When both are true, the flag ends up as "+". Value 1 marks the flag as
            // active.
            if (c.RequireIsFavorite == true)
            {
                Get<TrackFavoritesFocusUnit>().Value = 1;
                Get<TrackFavoritesFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsFavorite == true)
            {
                Get<TrackFavoritesFocusUnit>().Value = 1;
                Get<TrackFavoritesFocusUnit>().PlusMinus = "-";
            }

            // The flag pairs are independent of one another, and the else-if only decides between
            // the two members of the same pair.
            if (c.RequireHasLyrics == true)
            {
                Get<HasLyricsFocusUnit>().Value = 1;
                Get<HasLyricsFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeHasLyrics == true)
            {
                Get<HasLyricsFocusUnit>().Value = 1;
                Get<HasLyricsFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsIdentified == true)
            {
                Get<IdentifiedFocusUnit>().Value = 1;
                Get<IdentifiedFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsIdentified == true)
            {
                Get<IdentifiedFocusUnit>().Value = 1;
                Get<IdentifiedFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsCorrupt == true)
            {
                Get<CorruptFocusUnit>().Value = 1;
                Get<CorruptFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsCorrupt == true)
            {
                Get<CorruptFocusUnit>().Value = 1;
                Get<CorruptFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsBanned == true)
            {
                Get<TrackBansFocusUnit>().Value = 1;
                Get<TrackBansFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsBanned == true)
            {
                Get<TrackBansFocusUnit>().Value = 1;
                Get<TrackBansFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsPick == true)
            {
                Get<TrackPicksFocusUnit>().Value = 1;
                Get<TrackPicksFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsPick == true)
            {
                Get<TrackPicksFocusUnit>().Value = 1;
                Get<TrackPicksFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsLocal == true)
            {
                Get<LocalTracksFocusUnit>().Value = 1;
                Get<LocalTracksFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsLocal == true)
            {
                Get<LocalTracksFocusUnit>().Value = 1;
                Get<LocalTracksFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsLossless == true)
            {
                Get<LosslessTracksFocusUnit>().Value = 1;
                Get<LosslessTracksFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsLossless == true)
            {
                Get<LosslessTracksFocusUnit>().Value = 1;
                Get<LosslessTracksFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsLossy == true)
            {
                Get<LossyTracksFocusUnit>().Value = 1;
                Get<LossyTracksFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsLossy == true)
            {
                Get<LossyTracksFocusUnit>().Value = 1;
                Get<LossyTracksFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsExportSupported == true)
            {
                Get<ExportableFocusUnit>().Value = 1;
                Get<ExportableFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsExportSupported == true)
            {
                Get<ExportableFocusUnit>().Value = 1;
                Get<ExportableFocusUnit>().PlusMinus = "-";
            }

            // The availability pair is always loaded here, even though ToQueryCriteria writes it
            // back only when the library supports smart playlists v2.
            if (c.RequireIsAvailable == true)
            {
                Get<AvailableFocusUnit>().Value = 1;
                Get<AvailableFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsAvailable == true)
            {
                Get<AvailableFocusUnit>().Value = 1;
                Get<AvailableFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsLive == true)
            {
                Get<LiveFocusUnit>().Value = 1;
                Get<LiveFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsLive == true)
            {
                Get<LiveFocusUnit>().Value = 1;
                Get<LiveFocusUnit>().PlusMinus = "-";
            }

            if (c.RequireIsMQA == true)
            {
                Get<MQAFocusUnit>().Value = 1;
                Get<MQAFocusUnit>().PlusMinus = "+";
            }
            else if (c.ExcludeIsMQA == true)
            {
                Get<MQAFocusUnit>().Value = 1;
                Get<MQAFocusUnit>().PlusMinus = "-";
            }

            // Text filters are copied only when non-null. An absent filter leaves the unit at its
            // default value.
            if (c.TrackTitleTextFilter != null)
                Get<TrackTitleFilterFocusUnit>().Value = c.TrackTitleTextFilter;

            if (c.AlbumTitleTextFilter != null)
                Get<AlbumTitleFilterFocusUnit>().Value = c.AlbumTitleTextFilter;

            if (c.AlbumPerformedByTextFilter != null)
                Get<AlbumPerformedByFilterFocusUnit>().Value = c.AlbumPerformedByTextFilter;

            if (c.TrackMainPerformerTextFilter != null)
                Get<TrackMainPerformerFilterFocusUnit>().Value = c.TrackMainPerformerTextFilter;

            if (c.TrackComposerTextFilter != null)
                Get<TrackComposerFilterFocusUnit>().Value = c.TrackComposerTextFilter;

            if (c.PathTextFilter != null)
                Get<PathFilterFocusUnit>().Value = c.PathTextFilter;

            // The directory requirement goes into its own text unit and follows the same rule as
            // the text filters above: it is copied only when non-null.
            if (c.RequireInDirectory != null)
                Get<RequireInDirectoryFocusUnit>().Value = c.RequireInDirectory;
        }

        /// <summary>
        /// Wraps the filter in a map with type "track" and the serialized query as Base64 under
        /// "focusdata". The callback receives null when serialization fails and is never called
        /// with a partial map.
        /// </summary>
        public void method_save_for_bookmark(Action<Zendazo.Runtime.ZendazoMap> cb)
        {
            // The map is created before the asynchronous call and completed inside the callback,
            // so "focusdata" is added only when serialization succeeds.
            var d = new Base.JDictionary();
            d["type"] = "track";
            // ToQueryCriteria runs as soon as this line is reached. The bookmark therefore holds
            // the filter as it was at the call, even if units change before the library answers.
            RootBase.Instance.Broker.Library.SerializeTrackQuery(ToQueryCriteria(), res =>
            {
                if (res.IsSuccess)
                {
                    // The serialized bytes are stored as a Base64 string so that the map holds
                    // only text. restore_from_bookmark decodes this same key.
                    d["focusdata"] = Convert.ToBase64String(res.Value);
                    cb(BrooJSON.Convert(d));
                }
                else
                {
                    cb(null);
                }
            });
        }

        /// <summary>
        /// Reverses method_save_for_bookmark. The map must hold a string under "focusdata"; a
        /// missing key or bad Base64 throws here, before the library is called. The callback
        /// receives null when deserialization fails.
        /// </summary>
        public static void restore_from_bookmark(Zendazo.Runtime.ZendazoMap d, Action<TrackFocus> cb)
        {
            // The restored filter is built through the criteria constructor, so it follows the
            // same rules as any other load. That includes the localized-names check, which picks
            // the genre form at restore time. The "type" key written on save is not read here.
            RootBase.Instance.Broker.Library.DeserializeTrackQuery(Convert.FromBase64String((string)BrooJSON.Convert(d)["focusdata"]), res => cb(res.IsSuccess ? new TrackFocus(res.Value) : null));
        }

        /// <summary>
        /// Builds a fresh query from the current units. Each list field is filled from the units
        /// whose exact runtime type matches, so a subclass of a listed unit type is not picked up.
        /// </summary>
        public TrackQueryCriteria ToQueryCriteria()
        {
            // Each list field below gets a new list built from the units, so the result shares no
            // list with this filter or with an earlier result.
            var c = new TrackQueryCriteria();

            // Main performer, performer, production and composer units are all read through
            // PerformerLiteFocusUnit. Only the exact type and the sign decide which list a value
            // goes to.
            c.RequireMainPerformers = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(MainPerformerFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.ExcludeMainPerformers = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(MainPerformerFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.RequirePerformers = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(PerformerFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.ExcludePerformers = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(PerformerFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.RequireProduction = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(ProductionFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.ExcludeProduction = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(ProductionFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.RequireComposers = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(ComposerFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            c.ExcludeComposers = new List<PerformerLite>(_list
                .Where(x => x.GetType() == typeof(ComposerFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((PerformerLiteFocusUnit)x).Value));

            // Units come out in list order. For example, units Tag A "+", Tag B "-" and Tag C "+"
            // give RequireTags [A, C] and ExcludeTags [B].
            c.RequireTags = new List<TagLite>(_list
                .Where(x => x.GetType() == typeof(TagFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((TagFocusUnit)x).Value));

            c.ExcludeTags = new List<TagLite>(_list
                .Where(x => x.GetType() == typeof(TagFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((TagFocusUnit)x).Value));

            c.RequireLabels = new List<string>(_list
                .Where(x => x.GetType() == typeof(LabelFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((LabelFocusUnit)x).Value));

            c.ExcludeLabels = new List<string>(_list
                .Where(x => x.GetType() == typeof(LabelFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((LabelFocusUnit)x).Value));

            c.RequireLocations = new List<Location>(_list
                .Where(x => x.GetType() == typeof(LocationFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((LocationFocusUnit)x).Value));

            c.ExcludeLocations = new List<Location>(_list
                .Where(x => x.GetType() == typeof(LocationFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((LocationFocusUnit)x).Value));

            // Both genre forms are written every time, so whichever form the units hold reaches
            // the query.
            c.RequireGenres = new List<string>(_list
                .Where(x => x.GetType() == typeof(GenreFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((GenreFocusUnit)x).Value));

            c.ExcludeGenres = new List<string>(_list
                .Where(x => x.GetType() == typeof(GenreFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((GenreFocusUnit)x).Value));

            // GenreLite units go only to the object lists, and string genre units only to the
            // string lists. A filter holding both kinds fills both pairs.
            c.RequireGenreObjects = new List<GenreLite>(_list
                .Where(x => x.GetType() == typeof(GenreLiteFocusUnit) && x.PlusMinus == "+")
                .Select(x => ((GenreLiteFocusUnit)x).Value));

            c.ExcludeGenreObjects = new List<GenreLite>(_list
                .Where(x => x.GetType() == typeof(GenreLiteFocusUnit) && x.PlusMinus == "-")
                .Select(x => ((GenreLiteFocusUnit)x).Value));

            // SelectMany flattens every matching unit. If more than one unit with the same sign
            // exists, their values are concatenated.
            c.RequireSampleRates = new List<int>(_list
                .Where(x => x.GetType() == typeof(SampleRatesFocusUnit) && x.PlusMinus == "+")
                .SelectMany(x => ((SampleRatesFocusUnit)x).GetAll()));

            c.ExcludeSampleRates = new List<int>(_list
                .Where(x => x.GetType() == typeof(SampleRatesFocusUnit) && x.PlusMinus == "-")
                .SelectMany(x => ((SampleRatesFocusUnit)x).GetAll()));

            c.RequireBitsPerSample = new List<int>(_list
                .Where(x => x.GetType() == typeof(BitsPerSampleFocusUnit) && x.PlusMinus == "+")
                .SelectMany(x => ((BitsPerSampleFocusUnit)x).GetAll()));

            c.ExcludeBitsPerSample = new List<int>(_list
                .Where(x => x.GetType() == typeof(BitsPerSampleFocusUnit) && x.PlusMinus == "-")
                .SelectMany(x => ((BitsPerSampleFocusUnit)x).GetAll()));

            c.RequireChannelLayout = new List<string>(_list
                .Where(x => x.GetType() == typeof(ChannelLayoutFocusUnit) && x.PlusMinus == "+")
                .SelectMany(x => ((ChannelLayoutFocusUnit)x).GetAll()));

            c.ExcludeChannelLayout = new List<string>(_list
                .Where(x => x.GetType() == typeof(ChannelLayoutFocusUnit) && x.PlusMinus == "-")
                .SelectMany(x => ((ChannelLayoutFocusUnit)x).GetAll()));

            c.RequireFileFormats = new List<FileFormat>(_list
                .Where(x => x.GetType() == typeof(FileFormatsFocusUnit) && x.PlusMinus == "+")
                .SelectMany(x => ((FileFormatsFocusUnit)x).GetAll()));

            c.ExcludeFileFormats = new List<FileFormat>(_list
                .Where(x => x.GetType() == typeof(FileFormatsFocusUnit) && x.PlusMinus == "-")
                .SelectMany(x => ((FileFormatsFocusUnit)x).GetAll()));

            // The match modes are stored separately from the units and are passed through
            // unchanged.
            c.LabelsMode = _labels_mode;
            c.GenresMode = _genres_mode;
            c.PerformersMode = _performer_mode;
            c.ComposersMode = _composer_mode;
            c.ProductionMode = _production_mode;

            // The year unit supplies its two bounds and its sign. On a round trip the constructor
            // reads back only the Year of each NullDate, so Min 1990 becomes NullDate(1990,0,0)
            // and returns as Min 1990.
            var year = GetNoAdd<YearFocusUnit>();

            // A year of 0 means no bound. A set minimum year becomes day 0 of month 0 of that
            // year, and a set maximum becomes December 31. For example, Min 1990 and Max 1999 give
            // NullDate(1990,0,0) and NullDate(1999,12,31).
            if (year.Min != 0)
                c.MinDate = new NullDate(year.Min, 0, 0);

            if (year.Max != 0)
                c.MaxDate = new NullDate(year.Max, 12, 31);

            // InvertDateRange is only ever set to true here. With sign "+" it stays at the new
            // object's default.
            if (year.PlusMinus == "-")
                c.InvertDateRange = true;

            // Import dates are passed through whole, without the day and month rewriting that the
            // year bounds get.
            var importdate = GetNoAdd<ImportDateFocusUnit>();
            if (importdate.Min != null)
                c.MinImportDate = importdate.Min;

            if (importdate.Max != null)
                c.MaxImportDate = importdate.Max;

            // The import-date inversion is written the same way as the year one: it is only ever
            // set to true.
            if (importdate.PlusMinus == "-")
                c.InvertImportDateRange = true;

            IntFocusUnit gt = GetNoAdd<PlayedInTheLastDaysFocusUnit>();
            // For the day-count and most-played units, a Value of 0 means off. Only the sign
            // decides whether a non-zero value is required or excluded, so at most one of each
            // pair is set.
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequirePlayedInLastNDays = gt.Value;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludePlayedInLastNDays = gt.Value;

            gt = GetNoAdd<AddedInTheLastDaysFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireImportedInLastNDays = gt.Value;
            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeImportedInLastNDays = gt.Value;

            // The most-played unit follows the same pair rule. Value 5 with "+" sets
            // RequireInTheMostPlayedN to 5, and Value 0 sets neither.
            gt = GetNoAdd<MostPlayedFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireInTheMostPlayedN = gt.Value;
            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeInTheMostPlayedN = gt.Value;

            // Ratings are written into the lists that the new criteria object already holds, not
            // into new lists.
            GetNoAdd<RatingFocusUnit>().Populate(c.RequireRatings, c.ExcludeRatings);

            // The variable holds the whole play-count range unit, both bounds included. Each bound
            // is copied only when set, and the nullable bound is cast to int after its null check.
            var minplaycount = GetNoAdd<PlayCountFocusUnit>();
            if (minplaycount.Min != null)
                c.MinPlayCount = (int)minplaycount.Min;

            if (minplaycount.Max != null)
                c.MaxPlayCount = (int)minplaycount.Max;

            // The lossy bit rate range follows the same per-bound rule as the play count.
            var minbitrate = GetNoAdd<BitRateFocusUnit>();
            if (minbitrate.Min != null)
                c.MinLossyBitRate = (int)minbitrate.Min;

            if (minbitrate.Max != null)
                c.MaxLossyBitRate = (int)minbitrate.Max;

            // For the yes/no flags, any non-zero Value together with the sign chooses which one of
            // Require or Exclude becomes true. Neither is set when Value is 0.
            gt = GetNoAdd<TrackFavoritesFocusUnit>();
            // Only one sign can hold, so at most one of RequireIsFavorite and ExcludeIsFavorite
            // becomes true. The constructor's else-if reads the pair back into Value 1 with the
            // same sign.
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsFavorite = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsFavorite = true;

            gt = GetNoAdd<HasLyricsFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireHasLyrics = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeHasLyrics = true;

            gt = GetNoAdd<IdentifiedFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsIdentified = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsIdentified = true;

            gt = GetNoAdd<CorruptFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsCorrupt = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsCorrupt = true;

            gt = GetNoAdd<TrackBansFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsBanned = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsBanned = true;

            gt = GetNoAdd<TrackPicksFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsPick = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsPick = true;

            gt = GetNoAdd<LocalTracksFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsLocal = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsLocal = true;

            gt = GetNoAdd<LosslessTracksFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsLossless = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsLossless = true;

            gt = GetNoAdd<LossyTracksFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsLossy = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsLossy = true;

            gt = GetNoAdd<ExportableFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsExportSupported = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsExportSupported = true;

            gt = GetNoAdd<AvailableFocusUnit>();
            // The availability flag goes into the query only when the library supports smart
            // playlists v2. Otherwise the unit's setting is dropped from the query.
            if (gt.Value != 0 && gt.PlusMinus == "+" && RootBase.Instance.Broker.Library.Playlists.SupportsSmartPlaylistsV2) // smart playlists v2 only
                c.RequireIsAvailable = true;

            if (gt.Value != 0 && gt.PlusMinus == "-" && RootBase.Instance.Broker.Library.Playlists.SupportsSmartPlaylistsV2) // smart playlists v2 only
                c.ExcludeIsAvailable = true;

            gt = GetNoAdd<LiveFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsLive = true;

            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsLive = true;

            gt = GetNoAdd<MQAFocusUnit>();
            if (gt.Value != 0 && gt.PlusMinus == "+")
                c.RequireIsMQA = true;
            if (gt.Value != 0 && gt.PlusMinus == "-")
                c.ExcludeIsMQA = true;

            // The ordering fields are written into the Ordering object that the new criteria
            // already holds, which this code needs to be non-null. The two last-name flags and the
            // date preference are copied as they are.
            c.Ordering.Ordering = _order;
            c.Ordering.Direction = _direction;

            c.Ordering.OrderByLastFirstName = _lastnamesort;

            c.Ordering.OrderComposersByLastFirstName = _composerlastnamesort;

            c.Ordering.AlbumDatePreference = _datesort;

            // The stored seed is passed along, so a clone or a bookmark of a random ordering keeps
            // the same sequence.
            c.Ordering.RandomSeed = _order_random_seed;

            // Language settings are read at conversion time. A query built later picks up whatever
            // language is current then.
            c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            c.UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag;

            // Empty text units are left out, so the query fields stay at their defaults.
            StringFocusUnit f = GetNoAdd<TrackTitleFilterFocusUnit>();
            if (!f.IsEmpty)
                c.TrackTitleTextFilter = f.Value;
            f = GetNoAdd<AlbumTitleFilterFocusUnit>();
            if (!f.IsEmpty)
                c.AlbumTitleTextFilter = f.Value;
            f = GetNoAdd<AlbumPerformedByFilterFocusUnit>();
            if (!f.IsEmpty)
                c.AlbumPerformedByTextFilter = f.Value;
            f = GetNoAdd<TrackMainPerformerFilterFocusUnit>();
            if (!f.IsEmpty)
                c.TrackMainPerformerTextFilter = f.Value;
            f = GetNoAdd<TrackComposerFilterFocusUnit>();
            if (!f.IsEmpty)
                c.TrackComposerTextFilter = f.Value;
            f = GetNoAdd<PathFilterFocusUnit>();
            if (!f.IsEmpty)
                c.PathTextFilter = f.Value;

            // The directory requirement uses the same empty test as the text filters above it.
            f = GetNoAdd<RequireInDirectoryFocusUnit>();
            if (!f.IsEmpty)
                c.RequireInDirectory = f.Value;

            // Callers can change the returned object's lists without touching this filter's unit
            // list.
            return c;
        }

        /// <summary>
        /// Clones by round-tripping through the query criteria. Anything the criteria do not carry
        /// is not copied, and the genre form follows the localized-names setting at the time of
        /// cloning.
        /// </summary>
        public object method_clone()
        {
            return new TrackFocus(ToQueryCriteria());
        }

        public TrackQueryCriteria method_to_query_criteria()
        {
            // Gives the same result as ToQueryCriteria, and each call builds a new criteria
            // object.
            return ToQueryCriteria();
        }

        /// <summary>
        /// The favorites getter reports whether the unit is non-empty. The setter changes only
        /// Value, between 1 and 0, and keeps the existing sign.
        /// </summary>
        public bool property_favorites
        {
            get { return !GetNoAdd<TrackFavoritesFocusUnit>().IsEmpty; }
            // The setter fetches the unit through Get, while the getter uses GetNoAdd. Setting
            // false writes Value 0, which ToQueryCriteria treats as off whatever the sign.
            set { Get<TrackFavoritesFocusUnit>().Value = value ? 1 : 0; n(); }
        }

        /// <summary>
        /// These getters hand out the unit object itself. Callers edit it in place, and the edits
        /// appear in the next ToQueryCriteria result.
        /// </summary>
        public YearFocusUnit property_year
        {
            get { return GetNoAdd<YearFocusUnit>(); }
        }

        public ImportDateFocusUnit property_import_date
        {
            get { return GetNoAdd<ImportDateFocusUnit>(); }
        }

        public IntFocusUnit property_added_in_the_last_days
        {
            get { return GetNoAdd<AddedInTheLastDaysFocusUnit>(); }
        }

        public IntFocusUnit property_played_in_the_last_days
        {
            get { return GetNoAdd<PlayedInTheLastDaysFocusUnit>(); }
        }

        /// <summary>
        /// The rating unit is exposed through its IntFocusUnit type, while ToQueryCriteria calls
        /// its Populate method to fill both rating lists.
        /// </summary>
        public IntFocusUnit property_min_rating
        {
            get { return GetNoAdd<RatingFocusUnit>(); }
        }

        public IntFocusUnit property_is_exportable
        {
            get { return GetNoAdd<ExportableFocusUnit>(); }
        }

        /// <summary>
        /// Edits through this unit reach the query only when the library supports smart playlists
        /// v2, as checked in ToQueryCriteria.
        /// </summary>
        public IntFocusUnit property_is_available
        {
            get { return GetNoAdd<AvailableFocusUnit>(); }
        }

        public IntFocusUnit property_live
        {
            get { return GetNoAdd<LiveFocusUnit>(); }
        }

        public IntFocusUnit property_mqa
        {
            get { return GetNoAdd<MQAFocusUnit>(); }
        }

        public IntFocusUnit property_picks
        {
            get { return GetNoAdd<TrackPicksFocusUnit>(); }
        }

        public IntFocusUnit property_is_identified
        {
            get { return GetNoAdd<IdentifiedFocusUnit>(); }
        }

        public IntFocusUnit property_corrupt
        {
            get { return GetNoAdd<CorruptFocusUnit>(); }
        }

        public IntFocusUnit property_bans
        {
            get { return GetNoAdd<TrackBansFocusUnit>(); }
        }

        public IntFocusUnit property_has_lyrics
        {
            get { return GetNoAdd<HasLyricsFocusUnit>(); }
        }

        public IntFocusUnit property_has_local_tracks
        {
            get { return GetNoAdd<LocalTracksFocusUnit>(); }
        }

        public IntFocusUnit property_has_lossless_tracks
        {
            get { return GetNoAdd<LosslessTracksFocusUnit>(); }
        }

        public IntFocusUnit property_has_lossy_tracks
        {
            get { return GetNoAdd<LossyTracksFocusUnit>(); }
        }

        public IntFocusUnit property_most_played
        {
            get { return GetNoAdd<MostPlayedFocusUnit>(); }
        }

        public IntRangeFocusUnit property_play_count
        {
            get { return GetNoAdd<PlayCountFocusUnit>(); }
        }

        public IntRangeFocusUnit property_bit_rate
        {
            get { return GetNoAdd<BitRateFocusUnit>(); }
        }

        /// <summary>
        /// The audio-format getters call GetNoAdd without a sign argument, whereas the constructor
        /// fetches separate "+" and "-" units of each kind.
        /// </summary>
        public SampleRatesFocusUnit property_sample_rates
        {
            get { return GetNoAdd<SampleRatesFocusUnit>(); }
        }

        public BitsPerSampleFocusUnit property_bits_per_sample
        {
            get { return GetNoAdd<BitsPerSampleFocusUnit>(); }
        }

        public ChannelLayoutFocusUnit property_channel_layout
        {
            get { return GetNoAdd<ChannelLayoutFocusUnit>(); }
        }

        public FileFormatsFocusUnit property_file_formats
        {
            get { return GetNoAdd<FileFormatsFocusUnit>(); }
        }

        public RequireInDirectoryFocusUnit property_require_in_directory
        {
            get { return GetNoAdd<RequireInDirectoryFocusUnit>(); }
        }

        /// <summary>
        /// The counts below match the exact unit type. For example, the genre count counts only
        /// string GenreFocusUnit entries and not GenreLiteFocusUnit ones.
        /// </summary>
        public int property_tag_count
        {
            // Counts cover both signs together. Two required tags and one excluded tag give 3.
            get { return _list.Where(x => x.GetType() == typeof(TagFocusUnit)).Count(); }
        }

        public int property_label_count
        {
            get { return _list.Where(x => x.GetType() == typeof(LabelFocusUnit)).Count(); }
        }

        public int property_location_count
        {
            get { return _list.Where(x => x.GetType() == typeof(LocationFocusUnit)).Count(); }
        }

        public int property_genre_count
        {
            // A filter loaded with localized names on holds GenreLiteFocusUnit entries instead, so
            // this count can be 0 while genre filters are set.
            get { return _list.Where(x => x.GetType() == typeof(GenreFocusUnit)).Count(); }
        }

        public int property_main_performer_count
        {
            get { return _list.Where(x => x.GetType() == typeof(MainPerformerFocusUnit)).Count(); }
        }

        public int property_performer_count
        {
            get { return _list.Where(x => x.GetType() == typeof(PerformerFocusUnit)).Count(); }
        }

        public int property_production_count
        {
            get { return _list.Where(x => x.GetType() == typeof(ProductionFocusUnit)).Count(); }
        }

        public int property_composer_count
        {
            get { return _list.Where(x => x.GetType() == typeof(ComposerFocusUnit)).Count(); }
        }

        /// <summary>
        /// Clears every unit of this exact type, whatever its sign, and then notifies once.
        /// </summary>
        public void method_clear_tags()
        {
            // RemoveAll works on _list directly, so OnChanged is the only notification. It is
            // raised even when no unit was removed.
            _list.RemoveAll(x => x.GetType() == typeof(TagFocusUnit));
            OnChanged();
        }

        public void method_clear_labels()
        {
            _list.RemoveAll(x => x.GetType() == typeof(LabelFocusUnit));
            OnChanged();
        }

        public void method_clear_locations()
        {
            _list.RemoveAll(x => x.GetType() == typeof(LocationFocusUnit));
            OnChanged();
        }

        public void method_clear_genres()
        {
            // Only string genre units are removed here, and GenreLiteFocusUnit entries stay in the
            // list.
            _list.RemoveAll(x => x.GetType() == typeof(GenreFocusUnit));
            OnChanged();
        }

        public void method_clear_main_performers()
        {
            _list.RemoveAll(x => x.GetType() == typeof(MainPerformerFocusUnit));
            OnChanged();
        }

        public void method_clear_performers()
        {
            _list.RemoveAll(x => x.GetType() == typeof(PerformerFocusUnit));
            OnChanged();
        }

        public void method_clear_production()
        {
            _list.RemoveAll(x => x.GetType() == typeof(ProductionFocusUnit));
            OnChanged();
        }

        public void method_clear_composers()
        {
            _list.RemoveAll(x => x.GetType() == typeof(ComposerFocusUnit));
            OnChanged();
        }

        /// <summary>
        /// Units added through these methods get no explicit PlusMinus, so they carry the unit's
        /// default sign.
        /// </summary>
        public void method_add_genre(string s)
        {
            // Only the string form is added here, and method_add_genreobject adds the object form.
            // ToQueryCriteria sends each form to its own pair of lists.
            Add(new GenreFocusUnit { Parent = this, Value = s });
        }

        public void method_add_genreobject(GenreLite s)
        {
            Add(new GenreLiteFocusUnit(s) { Parent = this });
        }

        public void method_add_label(string s)
        {
            Add(new LabelFocusUnit { Parent = this, Value = s });
        }

        public void method_add_location(Location s)
        {
            Add(new LocationFocusUnit(s) { Parent = this });
        }

        public void method_add_tag(TagLite s)
        {
            Add(new TagFocusUnit(s) { Parent = this });
        }

        public void method_add_main_performer(PerformerLite s)
        {
            Add(new MainPerformerFocusUnit(s) { Parent = this });
        }

        public void method_add_performer(PerformerLite s)
        {
            Add(new PerformerFocusUnit(s) { Parent = this });
        }

        public void method_add_production(PerformerLite s)
        {
            // Production credits are PerformerLite values, like performers and composers. Only the
            // unit type keeps them apart when the query is built.
            Add(new ProductionFocusUnit(s) { Parent = this });
        }

        public void method_add_composer(PerformerLite s)
        {
            Add(new ComposerFocusUnit(s) { Parent = this });
        }

        /// <summary>
        /// Removal uses `is`, so subclasses of the unit type also match. The counts and clears
        /// above match only the exact type.
        /// </summary>
        public void method_remove_genre(string s)
        {
            // For strings, == compares the text, so "Jazz" only matches a unit whose Value is
            // exactly "Jazz", case included.
            RemoveIf(fu => fu is GenreFocusUnit && ((GenreFocusUnit)fu).Value == s);
        }

        public void method_remove_label(string s)
        {
            RemoveIf(fu => fu is LabelFocusUnit && ((LabelFocusUnit)fu).Value == s);
        }

        public void method_remove_location(Location s)
        {
            // For Location, TagLite and PerformerLite values, whether two values match depends on
            // how == is defined for those types.
            RemoveIf(fu => fu is LocationFocusUnit && ((LocationFocusUnit)fu).Value == s);
        }

        public void method_remove_tag(TagLite s)
        {
            RemoveIf(fu => fu is TagFocusUnit && ((TagFocusUnit)fu).Value == s);
        }

        public void method_remove_main_performer(PerformerLite s)
        {
            RemoveIf(fu => fu is MainPerformerFocusUnit && ((MainPerformerFocusUnit)fu).Value == s);
        }

        public void method_remove_performer(PerformerLite s)
        {
            RemoveIf(fu => fu is PerformerFocusUnit && ((PerformerFocusUnit)fu).Value == s);
        }

        public void method_remove_production(PerformerLite s)
        {
            RemoveIf(fu => fu is ProductionFocusUnit && ((ProductionFocusUnit)fu).Value == s);
        }

        public void method_remove_composer(PerformerLite s)
        {
            RemoveIf(fu => fu is ComposerFocusUnit && ((ComposerFocusUnit)fu).Value == s);
        }

        /// <summary>
        /// Changing a match mode raises OnChanged, just as adding or removing units does.
        /// </summary>
        public CriteriaMode property_label_mode
        {
            // Setting a mode changes only the field, and the units keep their signs. The new mode
            // reaches the query on the next ToQueryCriteria call.
            get { return _labels_mode; }
            set { _labels_mode = value; OnChanged(); }
        }

        public CriteriaMode property_genre_mode
        {
            get { return _genres_mode; }
            set { _genres_mode = value; OnChanged(); }
        }

        public CriteriaMode property_performer_mode
        {
            get { return _performer_mode; }
            set { _performer_mode = value; OnChanged(); }
        }

        public CriteriaMode property_composer_mode
        {
            get { return _composer_mode; }
            set { _composer_mode = value; OnChanged(); }
        }

        public CriteriaMode property_production_mode
        {
            get { return _production_mode; }
            set { _production_mode = value; OnChanged(); }
        }

        /// <summary>
        /// Returns the first unit whose value equals the argument, or null when none matches.
        /// </summary>
        public TagFocusUnit constmethod_get_tag(TagLite val)
        {
            // Units of both signs match, and the first in list order wins. If a tag is present
            // twice, only the earlier unit is returned.
            return (TagFocusUnit)_list.Where(x => x is TagFocusUnit && ((TagFocusUnit)x).Value == val).FirstOrDefault();
        }

        public LabelFocusUnit constmethod_get_label(string val)
        {
            return (LabelFocusUnit)_list.Where(x => x is LabelFocusUnit && ((LabelFocusUnit)x).Value == val).FirstOrDefault();
        }

        public LocationFocusUnit constmethod_get_location(Location val)
        {
            return (LocationFocusUnit)_list.Where(x => x is LocationFocusUnit && ((LocationFocusUnit)x).Value == val).FirstOrDefault();
        }

        public GenreFocusUnit constmethod_get_genre(string val)
        {
            return (GenreFocusUnit)_list.Where(x => x is GenreFocusUnit && ((GenreFocusUnit)x).Value == val).FirstOrDefault();
        }

        public GenreLiteFocusUnit constmethod_get_genreobject(GenreLite val)
        {
            return (GenreLiteFocusUnit)_list.Where(x => x is GenreLiteFocusUnit && ((GenreLiteFocusUnit)x).Value == val).FirstOrDefault();
        }

        public PerformerFocusUnit constmethod_get_performer(PerformerLite val)
        {
            return (PerformerFocusUnit)_list.Where(x => x is PerformerFocusUnit && ((PerformerFocusUnit)x).Value == val).FirstOrDefault();
        }

        public ProductionFocusUnit constmethod_get_production(PerformerLite val)
        {
            return (ProductionFocusUnit)_list.Where(x => x is ProductionFocusUnit && ((ProductionFocusUnit)x).Value == val).FirstOrDefault();
        }

        public ComposerFocusUnit constmethod_get_composer(PerformerLite val)
        {
            return (ComposerFocusUnit)_list.Where(x => x is ComposerFocusUnit && ((ComposerFocusUnit)x).Value == val).FirstOrDefault();
        }

        public TrackOrdering property_order
        {
            get { return _order; }
            // The ordering setters write only the field and call n(). The new value reaches the
            // query on the next ToQueryCriteria call.
            set { _order = value; n(); }
        }

        public OrderingDirection property_direction
        {
            get { return _direction; }
            set { _direction = value; n(); }
        }

        public bool property_order_by_last_name
        {
            get { return _lastnamesort; }
            // The two last-name flags are separate, one for performers and one for composers, and
            // each is copied to its own Ordering field.
            set { _lastnamesort = value; n(); }
        }

        public bool property_order_composers_by_last_name
        {
            get { return _composerlastnamesort; }
            set { _composerlastnamesort = value; n(); }
        }

        public AlbumDatePreference property_date_order_mode
        {
            get { return _datesort; }
            // The album date preference is copied unchanged to Ordering.AlbumDatePreference.
            set { _datesort = value; n(); }
        }

        /// <summary>
        /// Picks a new seed with the same 31-bit masking as the constructor. It raises no change
        /// notification.
        /// </summary>
        public void method_update_random_seed()
        {
            // The criteria constructor copies the seed, so a clone made before this call keeps the
            // old seed while this filter moves to the new one.
            _order_random_seed = Convert.ToInt32((DateTime.UtcNow.Ticks & 0x7fffffff));
        }

        /// <summary>
        /// The text setters write to the unit even when the value is null or empty. ToQueryCriteria
        /// then leaves an empty unit out of the query.
        /// </summary>
        public string property_track_title_filter
        {
            get { return GetNoAdd<TrackTitleFilterFocusUnit>().Value; }
            // The text setters use GetNoAdd, unlike the favorites setter, and call n() after the
            // write.
            set { GetNoAdd<TrackTitleFilterFocusUnit>().Value = value; n(); }
        }

        public string property_album_title_filter
        {
            get { return GetNoAdd<AlbumTitleFilterFocusUnit>().Value; }
            set { GetNoAdd<AlbumTitleFilterFocusUnit>().Value = value; n(); }
        }

        public string property_album_performed_by_filter
        {
            get { return GetNoAdd<AlbumPerformedByFilterFocusUnit>().Value; }
            set { GetNoAdd<AlbumPerformedByFilterFocusUnit>().Value = value; n(); }
        }

        public string property_track_main_performer_filter
        {
            get { return GetNoAdd<TrackMainPerformerFilterFocusUnit>().Value; }
            set { GetNoAdd<TrackMainPerformerFilterFocusUnit>().Value = value; n(); }
        }

        public string property_track_composer_filter
        {
            get { return GetNoAdd<TrackComposerFilterFocusUnit>().Value; }
            set { GetNoAdd<TrackComposerFilterFocusUnit>().Value = value; n(); }
        }

        public string property_path_filter
        {
            get { return GetNoAdd<PathFilterFocusUnit>().Value; }
            set { GetNoAdd<PathFilterFocusUnit>().Value = value; n(); }
        }

        /// <summary>
        /// The jump type is derived from the current ordering, so it changes whenever
        /// property_order changes.
        /// </summary>
        public string property_jump_type
        {
            // Reads through the explicit interface member, so both paths share one mapping.
            get { return ((IJumpTo)this).JumpType; }
        }

        string IJumpTo.JumpType
        {
            get
            {
                // Each ordering maps to the kind of jump key the list uses. An ordering not listed
                // here throws, so a new TrackOrdering value needs its own case.
                switch (_order)
                {
                    // Date maps to "string" while ImportDate maps to "date", Random also gives
                    // "string", and Path gives "none". For example, setting property_order to
                    // TrackLength makes the jump type "timelength".
                    case TrackOrdering.ComposersAndMainPerformers: return "string";
                    case TrackOrdering.ImportDate: return "date";
                    case TrackOrdering.AlbumPerformedBy: return "string";
                    case TrackOrdering.TrackNumber: return "numeric";
                    case TrackOrdering.TrackTitle: return "string";
                    case TrackOrdering.Date: return "string";
                    case TrackOrdering.TrackLength: return "timelength";
                    case TrackOrdering.AlbumTitle: return "string";
                    case TrackOrdering.Year: return "numeric";
                    case TrackOrdering.Random: return "string";
                    case TrackOrdering.TrackComposer: return "string";
                    case TrackOrdering.TrackMainPerformer: return "string";
                    case TrackOrdering.Format: return "numeric";
                    case TrackOrdering.Path: return "none";
                    default: throw new Exception("unknown order: " + _order.ToString());
                }
            }
        }
    }
}
