using Messaging;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Converts work query criteria to and from WorkCriteria binary messages for saved filters.
    /// Modes, booleans, dates and list fields go through QueryExtensions helpers in both
    /// directions. Periods, forms, instrumentations, text filters and counts are copied as they
    /// are.
    /// </summary>
    public static class WorkQueryCriteriaSerializer
    {
        /// <summary>
        /// Accepts messages of version 1 or 2 and throws FormatException for any other. The cast
        /// throws if the bytes decode to a message other than WorkCriteria.
        /// </summary>
        public static WorkQueryCriteria Deserialize(Library library, byte[] bytes)
        {
            var wc = (WorkCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);

            if (wc.Version != 1 && wc.Version!= 2)
                throw new FormatException($"unsupported version for work query: {wc.Version}");

            // A mode absent from the message falls back by version: version 1 filters combine with
            // And, version 2 with Or, so older saved filters keep their meaning.
            var defaultMode = wc.Version == 1 ? CriteriaMode.And : CriteriaMode.Or;

            // Passed by ref to the required composer and location lookups and to both tag lookups.
            // The excluded composer and location lookups cannot change it.
            var missing = false;

            // An absent ordering or direction becomes enum value 0. RequiresMissingItems must stay
            // after every lookup that takes missing by ref, because initializer members are
            // assigned in order.
            var criteria = new WorkQueryCriteria
            {
                UiLanguage = wc.UiLanguage,
                LanguagePreferences = wc.LanguagePreferences,
                Ordering = new WorkQueryOrdering
                {
                    Ordering = (WorkOrdering)wc.Ordering.GetValueOrDefault(),
                    Direction = (OrderingDirection)wc.Direction.GetValueOrDefault()
                },
                
                IncludeUninterestingWorks = QueryExtensions.FromQueryBoolean(wc.IncludeUninterestingWorks),
                
                TextFilter = wc.TextFilter,
                WorkTitleTextFilter = wc.WorkTitleTextFilter,
                WorkComposerTextFilter = wc.WorkComposerTextFilter,
                WorkPeriodTextFilter = wc.WorkPeriodTextFilter,
                WorkFormTextFilter = wc.WorkFormTextFilter,
                WorkInstrumentationTextFilter = wc.WorkInstrumentationTextFilter,

                ComposersMode = QueryExtensions.FromQuery(wc.ComposersMode).GetValueOrDefault(defaultMode),   
                RequireComposers = QueryExtensions.FromQueryPerformerList(wc.RequireComposers, library, ref missing),
                ExcludeComposers = QueryExtensions.FromQueryPerformerList(wc.ExcludeComposers, library),

                PeriodsMode = QueryExtensions.FromQuery(wc.PeriodsMode).GetValueOrDefault(defaultMode),
                RequirePeriods = wc.RequirePeriods,
                ExcludePeriods = wc.ExcludePeriods,

                RequireLocations = QueryExtensions.FromQueryLocationList(wc.RequireLocations, library, ref missing),
                ExcludeLocations = QueryExtensions.FromQueryLocationList(wc.ExcludeLocations, library),

                FormsMode = QueryExtensions.FromQuery(wc.FormsMode).GetValueOrDefault(defaultMode),
                RequireForms = wc.RequireForms,
                ExcludeForms = wc.ExcludeForms,

                InstrumentationsMode = QueryExtensions.FromQuery(wc.InstrumentationsMode).GetValueOrDefault(defaultMode),
                RequireInstrumentations = wc.RequireInstrumentations,
                ExcludeInstrumentations = wc.ExcludeInstrumentations,

                RequireTags = QueryExtensions.FromQueryTagList(wc.RequireTagIds, library, wc.RequireTags, ref missing),
                ExcludeTags = QueryExtensions.FromQueryTagList(wc.ExcludeTagIds, library, wc.ExcludeTags, ref missing),

                RequireIsFavorite = QueryExtensions.FromQueryBoolean(wc.RequireIsFavorite),
                ExcludeIsFavorite = QueryExtensions.FromQueryBoolean(wc.ExcludeIsFavorite),

                RequireIsBanned = QueryExtensions.FromQueryBoolean(wc.RequireIsBanned),
                ExcludeIsBanned = QueryExtensions.FromQueryBoolean(wc.ExcludeIsBanned),
                
                MinPerformanceCount = wc.MinPerformanceCount,
                MaxPerformanceCount = wc.MaxPerformanceCount,

                MinCompositionDate = QueryExtensions.FromQueryDate(wc.MinCompositionDate),
                MaxCompositionDate = QueryExtensions.FromQueryDate(wc.MaxCompositionDate),
                InvertCompositionDateRange = QueryExtensions.FromQueryBoolean(wc.InvertCompositionDateRange),

                RequireHasClassicalComposer = QueryExtensions.FromQueryBoolean(wc.RequireHasClassicalComposer),
                ExcludeHasClassicalComposer = QueryExtensions.FromQueryBoolean(wc.ExcludeHasClassicalComposer),

                IncludeHidden = QueryExtensions.FromQueryBoolean(wc.IncludeHidden),
                RequireHidden = QueryExtensions.FromQueryBoolean(wc.RequireHidden),

                RequiresMissingItems = missing
            };

            return criteria;
        }

        /// <summary>
        /// Always writes version 2. Tags are written as ids only, so the RequireTags and
        /// ExcludeTags fields stay unset. RequiresMissingItems is not written, and Deserialize
        /// derives it again from the library.
        /// </summary>
        public static byte[] Serialize(Library library, WorkQueryCriteria criteria)
        {
			// Location lists are written without the library, unlike composer and tag lists.
			var qc = new WorkCriteria
			{
				Version = 2,
				UiLanguage = criteria.UiLanguage,
				LanguagePreferences = criteria.LanguagePreferences,
				Ordering = ((int)criteria.Ordering.Ordering).ToQueryEnum(),
				Direction = ((int)criteria.Ordering.Direction).ToQueryEnum(),

				IncludeUninterestingWorks = criteria.IncludeUninterestingWorks.ToQueryBoolean(),

				TextFilter = criteria.TextFilter,
				WorkTitleTextFilter = criteria.WorkTitleTextFilter,
				WorkComposerTextFilter = criteria.WorkComposerTextFilter,
				WorkPeriodTextFilter = criteria.WorkPeriodTextFilter,
				WorkFormTextFilter = criteria.WorkFormTextFilter,
				WorkInstrumentationTextFilter = criteria.WorkInstrumentationTextFilter,

				ComposersMode = criteria.ComposersMode.ToQuery(),
				RequireComposers = criteria.RequireComposers.ToQueryPerformerList(library),
				ExcludeComposers = criteria.ExcludeComposers.ToQueryPerformerList(library),

				PeriodsMode = criteria.PeriodsMode.ToQuery(),
				RequirePeriods = criteria.RequirePeriods,
				ExcludePeriods = criteria.ExcludePeriods,

				RequireLocations = criteria.RequireLocations.ToQueryLocationList(),
				ExcludeLocations = criteria.ExcludeLocations.ToQueryLocationList(),

				FormsMode = criteria.FormsMode.ToQuery(),
				RequireForms = criteria.RequireForms,
				ExcludeForms = criteria.ExcludeForms,

				InstrumentationsMode = criteria.InstrumentationsMode.ToQuery(),
				RequireInstrumentations = criteria.RequireInstrumentations,
				ExcludeInstrumentations = criteria.ExcludeInstrumentations,

				RequireTagIds = criteria.RequireTags.ToQueryTagList(library),
				ExcludeTagIds = criteria.ExcludeTags.ToQueryTagList(library),
				
				RequireIsFavorite = criteria.RequireIsFavorite.ToQueryBoolean(),
				ExcludeIsFavorite = criteria.ExcludeIsFavorite.ToQueryBoolean(),

				RequireIsBanned = criteria.RequireIsBanned.ToQueryBoolean(),
				ExcludeIsBanned = criteria.ExcludeIsBanned.ToQueryBoolean(),

				MinPerformanceCount = criteria.MinPerformanceCount,
				MaxPerformanceCount = criteria.MaxPerformanceCount,

				MinCompositionDate = criteria.MinCompositionDate.ToQueryDate(),
				MaxCompositionDate = criteria.MaxCompositionDate.ToQueryDate(),
				InvertCompositionDateRange = criteria.InvertCompositionDateRange.ToQueryBoolean(),

				RequireHasClassicalComposer = criteria.RequireHasClassicalComposer.ToQueryBoolean(),
				ExcludeHasClassicalComposer = criteria.ExcludeHasClassicalComposer.ToQueryBoolean(),

				IncludeHidden = criteria.IncludeHidden.ToQueryBoolean(),
				RequireHidden = criteria.RequireHidden.ToQueryBoolean()
			};

            return PELRAVIAMessageHelper.EncodeBinaryMessage(qc);
        }
    }
}
