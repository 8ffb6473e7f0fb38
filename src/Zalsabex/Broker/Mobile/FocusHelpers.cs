/*
 * Reads optional entries from a JSON criteria dictionary and copies them into lists owned by the
 * caller, or hands single values to setter callbacks. Each helper follows the same path: check
 * arguments for null, look up one key with a GetOpt call, convert the raw items, drop the ones
 * that fail to convert, then append the rest. Genre and performer entries are resolved through the
 * Root library asynchronously, tags through the Context, and locations by filtering an in-memory
 * collection. No helper clears its target, so running one twice on the same list adds the entries
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
namespace Zalsabex.Broker.Mobile
{
    /// <summary>
    /// Stateless helpers; a missing key or a list with nothing usable leaves the target list, or
    /// the setter, untouched.
    /// </summary>
    public static class FocusHelpers
    {
        /// <summary>
        /// Resolves genre names from the criteria into GenreLite objects through api.Library,
        /// appending them in the order the result returns them.
        /// </summary>
        public static async Task PopulateGenres(JDictionary criteriaDict, string field, IList<GenreLite> target, Root api, Logger? log)
        {
            // Null arguments are logged and ignored, never thrown; field is not checked, and a
            // null field simply appears empty in the message.
            if (criteriaDict == null || target == null || api == null)
            {
                log?.WriteWarning("PopulateGenres called with null parameters for field: " + field);
                return;
            }

            // A null list means there is nothing to read for this key; a present but empty list
            // reaches the Count check below instead.
            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            // Entries whose Value or Value.Name is null are dropped, so three entries with one
            // null Value yield two names.
            var histograms = list.ToGenreHistograms();
            var genreNames = histograms
                .Select(item => item.Value?.Name)
                .Where(name => name != null)
                .ToList();

            // Returning here skips the library request entirely when no name survives the filter.
            if (genreNames.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {genreNames.Count} genre(s)");
            // Value is dereferenced only after IsSuccess; on failure the status is logged and
            // target stays unchanged.
            var genreResult = await api.Library.GetGenreLites(genreNames);
            if (genreResult.IsSuccess)
            {
                foreach (var genre in genreResult.Value!)
                {
                    target.Add(genre);
                }
                // Logs the count of the result rather than of genreNames, so the two log lines
                // show whether the library returned a different number than was asked for.
                log?.WriteInfo($"Populated {field}: added {genreResult.Value.Count} genre(s)");
            }
            else
            {
                log?.WriteWarning($"Failed to populate {field}: {genreResult.Status}");
            }
        }

        /// <summary>
        /// Same flow as PopulateGenres, but keyed by performer id and using a callback-based
        /// library call.
        /// </summary>
        public static async Task PopulatePerformers(JDictionary criteriaDict, string field, IList<PerformerLite> target, Root api, Logger? log)
        {
            if (criteriaDict == null || target == null || api == null)
            {
                log?.WriteWarning("PopulatePerformers called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var histograms = list.ToPerformerHistograms();
            // An id of 0 counts as absent and is filtered out before the request.
            var performerIds = histograms
                .Select(item => item.GetPerformerId())
                .Where(id => id != 0)
                .ToList();

            if (performerIds.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {performerIds.Count} performer(s)");
            // GetPerformerLites reports through a callback, so a TaskCompletionSource turns it
            // into something awaitable; the callback must run exactly once, since a second
            // SetResult throws and no call leaves the await pending.
            var tcs = new TaskCompletionSource<Result<IList<PerformerLite>>>();
            api.Library.GetPerformerLites(performerIds, cbResult => tcs.SetResult(cbResult));
            var performerResult = await tcs.Task;
            if (performerResult.IsSuccess)
            {
                foreach (var performer in performerResult.Value!)
                {
                    target.Add(performer);
                }
                log?.WriteInfo($"Populated {field}: added {performerResult.Value.Count} performer(s)");
            }
            else
            {
                log?.WriteWarning($"Failed to populate {field}: {performerResult.Status}");
            }
        }

        /// <summary>
        /// Unlike the histogram-based helpers, the list holds raw API id strings, and an empty list
        /// ends the method early.
        /// </summary>
        public static async Task PopulateTags(JDictionary criteriaDict, string field, IList<TagLite> target, Context cx, Logger? log)
        {
            if (criteriaDict == null || target == null || cx == null)
            {
                log?.WriteWarning("PopulateTags called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null || list.Count == 0)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            // Convert API IDs to internal Sooids
            var tagIds = new List<System.Sooid>();
            // Items that are not strings are skipped silently; a string that fails to convert is
            // logged and skipped, so one bad id does not stop the rest.
            foreach (var idObj in list)
            {
                if (idObj is string apiId)
                {
                    try
                    {
                        // The API-form string is converted with TinySooidFromApi and then mapped
                        // through TinySooid.Get into the System.Sooid form the Context lookup
                        // takes.
                        var sooid = TinySooid.Get(apiId.TinySooidFromApi());
                        tagIds.Add(sooid);
                    }
                    catch (Exception ex)
                    {
                        log?.WriteWarning($"PopulateTags: Failed to parse tag ID '{apiId}': {ex.Message}");
                    }
                }
            }

            if (tagIds.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {tagIds.Count} tag(s)");
            // The Context call returns a plain collection with no status, so every item it returns
            // is appended.
            var tagResult = await cx.GetTagLitesFromSooids(tagIds);
            foreach (var tag in tagResult)
            {
                target.Add(tag);
            }
            log?.WriteInfo($"Populated {field}: added {tagResult.Count} tag(s)");
        }

        /// <summary>
        /// Each key is handled on its own; when a key is missing, its setter is not called. Setters
        /// are not null-checked, so each must be non-null whenever its key is present.
        /// </summary>
        public static void PopulateReleaseDate(JDictionary criteriaDict, Action<NullDate> setMinDate, Action<NullDate> setMaxDate, Action<bool> setInvertDateRange, Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulateReleaseDate called with null dictionary");
                return;
            }

            var maxDateInt = criteriaDict.GetOptInt("maxDate");
            if (maxDateInt != null)
            {
                // The stored integer is passed unchanged to NullDate.FromBinary.
                setMaxDate(NullDate.FromBinary((int)maxDateInt));
            }

            var minDateInt = criteriaDict.GetOptInt("minDate");
            if (minDateInt != null)
            {
                setMinDate(NullDate.FromBinary((int)minDateInt));
            }

            var invertDateRange = criteriaDict.GetOptBool("invertDateRange");
            // Only a true value reaches the setter; false or absent never calls
            // setInvertDateRange(false), so the caller's existing value stays.
            if (invertDateRange != null && (bool)invertDateRange)
            {
                setInvertDateRange(true);
            }
        }

        /// <summary>
        /// Day counts are passed through without range checks, so zero or negative values reach the
        /// setters as they are.
        /// </summary>
        public static void PopulatePlayedInTheLast(JDictionary criteriaDict, Action<int> setRequire, Action<int> setExclude, Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulatePlayedInTheLast called with null dictionary");
                return;
            }

            var requireDays = criteriaDict.GetOptInt("requirePlayedInLastNDays");
            if (requireDays != null)
            {
                setRequire((int)requireDays);
                log?.WriteInfo($"Setting RequirePlayedInLastNDays: {requireDays}");
            }

            var excludeDays = criteriaDict.GetOptInt("excludePlayedInLastNDays");
            if (excludeDays != null)
            {
                setExclude((int)excludeDays);
                log?.WriteInfo($"Setting ExcludePlayedInLastNDays: {excludeDays}");
            }
        }

        /// <summary>
        /// Same shape as PopulatePlayedInTheLast, reading the imported-in-last-N-days keys.
        /// </summary>
        public static void PopulateAddedInTheLast(JDictionary criteriaDict, Action<int> setRequire, Action<int> setExclude, Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulateAddedInTheLast called with null dictionary");
                return;
            }

            var requireDays = criteriaDict.GetOptInt("requireImportedInLastNDays");
            if (requireDays != null)
            {
                setRequire((int)requireDays);
                log?.WriteInfo($"Setting RequireImportedInLastNDays: {requireDays}");
            }

            var excludeDays = criteriaDict.GetOptInt("excludeImportedInLastNDays");
            if (excludeDays != null)
            {
                setExclude((int)excludeDays);
                log?.WriteInfo($"Setting ExcludeImportedInLastNDays: {excludeDays}");
            }
        }

        /// <summary>
        /// Histogram values that are null are dropped; the remaining strings are appended in input
        /// order, duplicates included.
        /// </summary>
        public static void PopulateString(JDictionary criteriaDict, string field, IList<string> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateString called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var histograms = list.ToStringHistograms();
            var strings = histograms
                .Select(item => item.Value)
                .Where(value => value != null)
                .ToList();

            if (strings.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {strings.Count} item(s)");
            foreach (var str in strings)
            {
                target.Add(str);
            }
            log?.WriteInfo($"Populated {field}: added {strings.Count} item(s)");
        }

        /// <summary>
        /// No filter is applied: every histogram Value is appended, including zero.
        /// </summary>
        public static void PopulateInt(JDictionary criteriaDict, string field, IList<int> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateInt called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var histograms = list.ToIntHistograms();
            var ints = histograms
                .Select(item => item.Value)
                .ToList();

            if (ints.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {ints.Count} item(s)");
            foreach (var num in ints)
            {
                target.Add(num);
            }
            log?.WriteInfo($"Populated {field}: added {ints.Count} item(s)");
        }

        /// <summary>
        /// A stored false is passed to the setter as well, unlike invertDateRange in
        /// PopulateReleaseDate.
        /// </summary>
        public static void PopulateBoolean(JDictionary criteriaDict, string field, Action<bool> setter, Logger? log)
        {
            if (criteriaDict == null || setter == null)
            {
                log?.WriteWarning("PopulateBoolean called with null parameters for field: " + field);
                return;
            }

            var value = criteriaDict.GetOptBool(field);
            if (value != null)
            {
                setter((bool)value);
                log?.WriteInfo($"Populating {field}: {value}");
            }
        }

        /// <summary>
        /// Only a present key calls the setter; there is no range check.
        /// </summary>
        public static void PopulateIntField(JDictionary criteriaDict, string field, Action<int> setter, Logger? log)
        {
            if (criteriaDict == null || setter == null)
            {
                log?.WriteWarning("PopulateIntField called with null parameters for field: " + field);
                return;
            }

            var value = criteriaDict.GetOptInt(field);
            if (value != null)
            {
                setter((int)value);
                log?.WriteInfo($"Populating {field}: {value}");
            }
        }

        /// <summary>
        /// Works synchronously: it matches ids against api.Locations.Locations and does not call a
        /// remote lookup.
        /// </summary>
        public static void PopulateLocations(JDictionary criteriaDict, string field, IList<Location> target, Root api, Logger? log)
        {
            if (criteriaDict == null || target == null || api == null)
            {
                log?.WriteWarning("PopulateLocations called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var histograms = list.ToLocationHistograms();
            // A HashSet collapses duplicate ids and Guid.Empty is excluded, so two entries for the
            // same location yield one id.
            var locationIds = histograms
                .Select(item => item.GetLocationId())
                .Where(id => id != Guid.Empty)
                .ToHashSet();

            if (locationIds.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {locationIds.Count} location(s)");
            // Order follows api.Locations.Locations, not the input; ids with no matching location
            // are dropped silently, so the added count can be lower than the found count.
            var locations = api.Locations.Locations.Where(loc => locationIds.Contains(loc.LocationId)).ToList();
            foreach (var location in locations)
            {
                target.Add(location);
            }
            log?.WriteInfo($"Populated {field}: added {locations.Count} location(s)");
        }

        /// <summary>
        /// Values are parsed by Enum.TryParse with ignoreCase set to true, so names match in any
        /// letter case.
        /// </summary>
        public static void PopulateFileFormats(JDictionary criteriaDict, string field, IList<FileFormat> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateFileFormats called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            // A failed parse becomes null and OfType removes it; Enum.TryParse also accepts
            // numeric strings, so "5" parses even if 5 is not a defined member.
            var items = list.ToFileFormatHistograms()
                .Select(item => Enum.TryParse<FileFormat>(item.Value, true, out var fmt) ? fmt : (FileFormat?)null)
                .OfType<FileFormat>()
                .ToList();

            if (items.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {items.Count} item(s)");
            foreach (var item in items)
            {
                target.Add(item);
            }
            log?.WriteInfo($"Populated {field}: added {items.Count} item(s)");
        }

        /// <summary>
        /// The mode is stored as an integer: 0 selects And and every other value selects Or, so 1,
        /// 2 or -1 all give Or.
        /// </summary>
        public static void PopulateCriteriaMode(JDictionary criteriaDict, string field, Action<CriteriaMode> setter, Logger? log)
        {
            if (criteriaDict == null || setter == null)
            {
                log?.WriteWarning("PopulateCriteriaMode called with null parameters for field: " + field);
                return;
            }

            var modeValue = criteriaDict.GetOptInt(field);
            if (modeValue == null)
            {
                // A missing key leaves the setter uncalled, so the caller's current mode stays in
                // place.
                log?.WriteDebug("No value found for " + field + ", keeping default");
                return;
            }

            log?.WriteInfo($"Populating {field}: {modeValue} -> {(modeValue == 0 ? "And" : "Or")}");
            var critModeValue = modeValue == 0 ? CriteriaMode.And : CriteriaMode.Or;
            setter(critModeValue);
        }

        /// <summary>
        /// Top-N limits for the require and exclude sides are read from two fixed keys; each setter
        /// runs only when its key is present.
        /// </summary>
        public static void PopulateMostPlayed(JDictionary criteriaDict, Action<int> setRequire, Action<int> setExclude, Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulateMostPlayed called with null parameters");
                return;
            }

            var requireTopN = criteriaDict.GetOptInt("requireInTheMostPlayedN");
            if (requireTopN != null)
            {
                setRequire((int)requireTopN);
                log?.WriteInfo($"Setting RequireInTheMostPlayedN: {requireTopN}");
            }

            var excludeTopN = criteriaDict.GetOptInt("excludeInTheMostPlayedN");
            if (excludeTopN != null)
            {
                setExclude((int)excludeTopN);
                log?.WriteInfo($"Setting ExcludeInTheMostPlayedN: {excludeTopN}");
            }
        }

        /// <summary>
        /// Same parse-and-drop flow as PopulateFileFormats, reading entries through
        /// ToAlbumTypeHistograms.
        /// </summary>
        public static void PopulateAlbumType(JDictionary criteriaDict, string field, IList<AlbumType> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateAlbumType called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var items = list.ToAlbumTypeHistograms()
                .Select(item => Enum.TryParse<AlbumType>(item.Value, true, out var type) ? type : (AlbumType?)null)
                .OfType<AlbumType>()
                .ToList();

            if (items.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {items.Count} item(s)");
            foreach (var item in items)
            {
                target.Add(item);
            }
            log?.WriteInfo($"Populated {field}: added {items.Count} item(s)");
        }

        /// <summary>
        /// Image sizes come from plain string histograms and are parsed case-insensitively; names
        /// that do not parse are dropped.
        /// </summary>
        public static void PopulateImageSizes(JDictionary criteriaDict, string field, IList<ImageSize> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateImageSizes called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var items = list.ToStringHistograms()
                .Select(item => Enum.TryParse<ImageSize>(item.Value, true, out var size) ? size : (ImageSize?)null)
                .OfType<ImageSize>()
                .ToList();

            if (items.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {items.Count} item(s)");
            foreach (var item in items)
            {
                target.Add(item);
            }
            log?.WriteInfo($"Populated {field}: added {items.Count} item(s)");
        }

        /// <summary>
        /// Like PopulateTags, reads raw API id strings, but the value from TinySooidFromApi is
        /// stored as a long directly, with no TinySooid.Get step.
        /// </summary>
        public static void PopulateDownloadedAlbumIds(JDictionary criteriaDict, string field, IList<long> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateDownloadedAlbumIds called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var albumIds = new List<long>();
            foreach (var idObj in list)
            {
                // Items that are not strings are skipped without logging; a failed conversion is
                // logged and skipped.
                if (idObj is string apiId)
                {
                    try
                    {
                        var internalId = apiId.TinySooidFromApi();
                        albumIds.Add(internalId);
                    }
                    catch (Exception ex)
                    {
                        log?.WriteWarning($"PopulateDownloadedAlbumIds: Failed to parse album ID '{apiId}': {ex.Message}");
                    }
                }
            }

            if (albumIds.Count == 0)
                return;

            log?.WriteInfo($"Populating {field}: found {albumIds.Count} album ID(s)");
            foreach (var id in albumIds)
            {
                target.Add(id);
            }
            log?.WriteInfo($"Populated {field}: added {albumIds.Count} album ID(s)");
        }

        /// <summary>
        /// Generic version of the enum helpers; any enum type can be filled from string histograms
        /// with case-insensitive parsing.
        /// </summary>
        public static void PopulateEnum<TEnum>(JDictionary criteriaDict, string field, IList<TEnum> target, Logger? log) where TEnum : struct, Enum
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning("PopulateEnum called with null parameters for field: " + field);
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug("No list found for field: " + field);
                return;
            }

            var histograms = list.ToStringHistograms();
            // It does not return early when nothing parses; values that fail to parse are skipped
            // one by one.
            foreach (var histogram in histograms)
            {
                if (Enum.TryParse(histogram.Value, true, out TEnum enumValue))
                {
                    target.Add(enumValue);
                }
            }
            // target.Count includes entries that were in the list before the call, so a target
            // that already held 3 items and gained 2 logs 5.
            log?.WriteInfo($"Populated {field}: added {target.Count} item(s)");
        }
    }
}
