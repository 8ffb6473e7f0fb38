/*
 * Converts WorkQueryCriteria to and from a binary WorkCriteria message, mapping each criterion
 * field across through the QueryExtensions helpers. Deserialize accepts message versions 1 and 2.
 * It resolves composer, location and tag references against a Library and records whether any
 * required reference could not be found. Serialize always writes version 2 and converts the
 * references back with the library where the helpers take it. The two are not exact inverses: some
 * fields are read on decode but never written on encode.
 */
using Messaging;
using Zalsabex.Broker.Api;
using System;
using Zalsabex.Broker.Music.QueryExtensions;

namespace Zalsabex.Broker.Music
{
    using WorkCriteria = global::MusicQuery.WorkCriteria;

    public static class WorkQueryCriteriaSerializer
    {
        /// <summary>
        /// Any message version other than 1 or 2 ends in a FormatException before any field is
        /// read.
        /// </summary>
        public static WorkQueryCriteria Deserialize(Library library, byte[] bytes)
        {
            // The decoded message is cast directly, so bytes holding another message type fail
            // here with an InvalidCastException rather than the FormatException below.
            var wc = (WorkCriteria)PELRAVIAMessageHelper.DecodeBinaryMessage(bytes);

            if (wc.Version != 1 && wc.Version!= 2)
                throw new FormatException($"unsupported version for work query: {wc.Version}");

            // The version only decides the fallback for mode fields absent from the message. A
            // version 1 message with no ComposersMode combines composers with And, and a version 2
            // message combines them with Or. A mode that is present wins in both versions.
            var defaultMode = wc.Version == 1 ? CriteriaMode.And : CriteriaMode.Or;

            // Passed by ref to the required composer, location and tag lookups. The excluded
            // lookups cannot change it.
            var missing = false;
            var excludedmissing = false;

            // Object initializer assignments run in the order written, so RequiresMissingItems
            // reads missing only after all three required lookups have run; moving it above them
            // would store false. Ordering and Direction fall back to enum value 0 when absent. An
            // unresolved entry in an Exclude list never marks the criteria as needing missing
            // items.
            var criteria = new WorkQueryCriteria
            {
                UiLanguage = wc.UiLanguage,
                LanguagePreferences = wc.LanguagePreferences,
                Ordering = new WorkQueryOrdering
                {
                    Ordering = (WorkOrdering)wc.Ordering.GetValueOrDefault(),
                    Direction = (OrderingDirection)wc.Direction.GetValueOrDefault()
                },
                
                IncludeUninterestingWorks = QueryExtensions.E.FromQueryBoolean(wc.IncludeUninterestingWorks),
                
                TextFilter = wc.TextFilter,
                WorkTitleTextFilter = wc.WorkTitleTextFilter,
                WorkComposerTextFilter = wc.WorkComposerTextFilter,
                WorkPeriodTextFilter = wc.WorkPeriodTextFilter,
                WorkFormTextFilter = wc.WorkFormTextFilter,
                WorkInstrumentationTextFilter = wc.WorkInstrumentationTextFilter,

                ComposersMode = QueryExtensions.E.FromQuery(wc.ComposersMode).GetValueOrDefault(defaultMode),   
                RequireComposers = QueryExtensions.E.FromQueryPerformerList(wc.RequireComposers, library, ref missing),
                ExcludeComposers = QueryExtensions.E.FromQueryPerformerList(wc.ExcludeComposers, library),

                PeriodsMode = QueryExtensions.E.FromQuery(wc.PeriodsMode).GetValueOrDefault(defaultMode),
                RequirePeriods = wc.RequirePeriods,
                ExcludePeriods = wc.ExcludePeriods,

                RequireLocations = QueryExtensions.E.FromQueryLocationList(wc.RequireLocations, library, ref missing),
                ExcludeLocations = QueryExtensions.E.FromQueryLocationList(wc.ExcludeLocations, library),

                FormsMode = QueryExtensions.E.FromQuery(wc.FormsMode).GetValueOrDefault(defaultMode),
                RequireForms = wc.RequireForms,
                ExcludeForms = wc.ExcludeForms,

                InstrumentationsMode = QueryExtensions.E.FromQuery(wc.InstrumentationsMode).GetValueOrDefault(defaultMode),
                RequireInstrumentations = wc.RequireInstrumentations,
                ExcludeInstrumentations = wc.ExcludeInstrumentations,

                RequireTags = QueryExtensions.E.FromQueryTagList(wc.RequireTagIds, library, wc.RequireTags, ref missing),
                ExcludeTags = QueryExtensions.E.FromQueryTagList(wc.ExcludeTagIds, library, wc.ExcludeTags, ref excludedmissing),

                RequireIsFavorite = QueryExtensions.E.FromQueryBoolean(wc.RequireIsFavorite),
                ExcludeIsFavorite = QueryExtensions.E.FromQueryBoolean(wc.ExcludeIsFavorite),

                RequireIsBanned = QueryExtensions.E.FromQueryBoolean(wc.RequireIsBanned),
                ExcludeIsBanned = QueryExtensions.E.FromQueryBoolean(wc.ExcludeIsBanned),
                
                MinPerformanceCount = wc.MinPerformanceCount,
                MaxPerformanceCount = wc.MaxPerformanceCount,

                MinCompositionDate = QueryExtensions.E.FromQueryDate(wc.MinCompositionDate),
                MaxCompositionDate = QueryExtensions.E.FromQueryDate(wc.MaxCompositionDate),
                InvertCompositionDateRange = QueryExtensions.E.FromQueryBoolean(wc.InvertCompositionDateRange),

                RequireHasClassicalComposer = QueryExtensions.E.FromQueryBoolean(wc.RequireHasClassicalComposer),
                ExcludeHasClassicalComposer = QueryExtensions.E.FromQueryBoolean(wc.ExcludeHasClassicalComposer),

                IncludeHidden = QueryExtensions.E.FromQueryBoolean(wc.IncludeHidden),
                RequireHidden = QueryExtensions.E.FromQueryBoolean(wc.RequireHidden),

                RequiresMissingItems = missing
            };

            return criteria;
        }

        /// <summary>
        /// Always emits version 2, so on decode any mode that ToQuery leaves unset falls back to Or
        /// rather than And.
        /// </summary>
        public static byte[] Serialize(Library library, WorkQueryCriteria criteria)
        {
			// Locations are converted without the library, while composers and tags use it. Only
			// tag ids are written, never the RequireTags and ExcludeTags fields the decoder also
			// reads. RequiresMissingItems has no field here and is recomputed on every decode.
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

            // Encodes through the same message helper that Deserialize decodes with.
            return PELRAVIAMessageHelper.EncodeBinaryMessage(qc);
        }
    }
}
