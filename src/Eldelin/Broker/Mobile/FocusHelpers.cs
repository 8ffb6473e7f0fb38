/*
 * Copies saved filter criteria out of a JDictionary into caller-owned UI state: list fields are
 * appended to an IList, and single values are handed to setter delegates. Each method stands alone
 * and follows the same path: guard against null inputs, read one key or a fixed set of keys,
 * convert the histogram entries or strings, drop entries that cannot be used, and write only when
 * something usable remains. Genres, performers and tags are resolved to lite objects through the
 * API or the Context, so those methods are async. There is no shared state, and no method clears
 * its target first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin.Broker.Api;
using Eldelin.JSONExtensions;
using Zalsabex.JSONExtensions;
using Zalsabex;
#pragma warning disable 618

namespace Eldelin.Broker.Mobile
{
    /// <summary>
    /// Helper methods for populating Focus UI state from criteria dictionaries.
    /// </summary>
    public static class FocusHelpers
    {
        /// <summary>
        /// Appends the genres named in the field's histogram entries. Entries with a null name are
        /// dropped before the lookup. If no names remain, the API is not called at all. There is no
        /// try/catch, so an exception from GetGenreLites reaches the caller through the returned
        /// task.
        /// </summary>
        public static async Task PopulateGenres(JDictionary criteriaDict, string field, IList<GenreLite> target, Api.Root api, Logger? log)
        {
            // Only these three are checked. A null log simply silences every message, and a null
            // field only reaches the lookup and the log text.
            if (criteriaDict == null || target == null || api == null)
            {
                log?.WriteWarning($"PopulateGenres called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Extract value strings from histogram items and filter nulls
            var names = list.ToGenreHistograms()
                .Select(item => item.Value?.Name)
                .Where(name => name != null)
                .ToList();

            // Returning here avoids an API round-trip when every entry was null. For example, two
            // entries whose names are both null give a count of 0.
            if (names.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {names.Count} genre(s)");

            var result = await api.Library.GetGenreLites(names);
            // On failure the target is left unchanged, and only the status is logged.
            if (result.IsSuccess)
            {
                foreach (var genre in result.Value)
                {
                    target.Add(genre);
                }
                log?.WriteInfo($"Populated {field}: added {result.Value.Count} genre(s)");
            }
            else
            {
                log?.WriteWarning($"Failed to populate {field}: {result.Status}");
            }
        }

        /// <summary>
        /// Appends the performers whose ids appear in the field's histogram entries. An id of 0 is
        /// treated as absent and filtered out, so an input of ids [12, 0, 7] asks the library for
        /// [12, 7].
        /// </summary>
        public static async Task PopulatePerformers(JDictionary criteriaDict, string field, IList<PerformerLite> target, Api.Root api, Logger? log)
        {
            if (criteriaDict == null || target == null || api == null)
            {
                log?.WriteWarning($"PopulatePerformers called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Extract performer sooids from histogram items and filter zeros
            var idsLong = list.ToPerformerHistograms()
                .Select(item => item.GetPerformerId())
                .Where(id => id != 0)
                .ToList();

            if (idsLong.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {idsLong.Count} performer(s)");

            // Await the ResultCallback-based API
            var tcs = new TaskCompletionSource<Base.Result<IList<PerformerLite>>>();
            api.Library.GetPerformerLites(idsLong, res => tcs.SetResult(res));
            var result = await tcs.Task;

            // As with genres, a failed result adds nothing and logs the status.
            if (result.IsSuccess)
            {
                foreach (var performer in result.Value)
                {
                    target.Add(performer);
                }
                log?.WriteInfo($"Populated {field}: added {result.Value.Count} performer(s)");
            }
            else
            {
                log?.WriteWarning($"Failed to populate {field}: {result.Status}");
            }
        }

        /// <summary>
        /// Appends tags whose ids are stored as raw strings in the list, not as histogram items.
        /// Unlike the other list methods, an empty list also returns early here.
        /// </summary>
        public static async Task PopulateTags(JDictionary criteriaDict, string field, IList<TagLite> target, Context cx, Logger? log)
        {
            if (criteriaDict == null || target == null || cx == null)
            {
                log?.WriteWarning($"PopulateTags called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null || list.Count == 0)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Convert tag ID strings to Sooids
            var tagSooids = new List<System.Sooid>();
            // Only string entries are considered, and any other object in the list is skipped
            // without a log. Each string is parsed on its own, so one bad id is logged and skipped
            // while the rest still go through.
            foreach (object obj in list)
            {
                if (obj is string tagIdStr)
                {
                    try
                    {
                        var sooidLong = tagIdStr.TinySooidFromApi();
                        // TinySooidFromApi yields a long, and TinySooid.Get wraps it into the
                        // Sooid that GetTagLitesFromSooids expects.
                        var sooid = TinySooid.Get(sooidLong);
                        tagSooids.Add(sooid);
                    }
                    catch (Exception ex)
                    {
                        log?.WriteWarning($"PopulateTags: Failed to parse tag ID '{tagIdStr}': {ex.Message}");
                    }
                }
            }

            if (tagSooids.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {tagSooids.Count} tag(s)");

            // No success flag is checked here. Whatever the Context returns is appended, and the
            // logged count is that of the returned list, not of the requested ids.
            IList<TagLite> tags = await cx.GetTagLitesFromSooids(tagSooids);

            foreach (var tagLite in tags)
            {
                target.Add(tagLite);
            }

            log?.WriteInfo($"Populated {field}: added {tags.Count} tag(s)");
        }

        /// <summary>
        /// Restores the release-date range through three setters, which are not null-checked. Each
        /// setter is invoked only when its key is present. Absent keys leave the caller's current
        /// value alone.
        /// </summary>
        public static void PopulateReleaseDate(
            JDictionary criteriaDict,
            Action<NullDate> setMinDate,
            Action<NullDate> setMaxDate,
            Action<bool> setInvertDateRange,
            Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulateReleaseDate called with null dictionary");
                return;
            }

            // Max date (inclusive upper bound)
            var maxDateBinary = criteriaDict.GetOptInt("maxDate");
            if (maxDateBinary.HasValue)
            {
                // The stored int is a binary encoding that NullDate.FromBinary decodes. The max
                // date is read and applied before the min date, but the two are independent, and
                // either may be missing.
                setMaxDate(NullDate.FromBinary(maxDateBinary.Value));
            }

            // Min date (inclusive lower bound)
            var minDateBinary = criteriaDict.GetOptInt("minDate");
            if (minDateBinary.HasValue)
            {
                setMinDate(NullDate.FromBinary(minDateBinary.Value));
            }

            // Invert date range
            var invert = criteriaDict.GetOptBool("invertDateRange");
            // A stored false and a missing key are handled alike: the setter is not called, so a
            // previously set true stays true.
            if (invert.HasValue && invert.Value)
            {
                setInvertDateRange(true);
            }
        }

        /// <summary>
        /// Reads the require and exclude day counts for the played-in-the-last filter. Each count
        /// is applied only if present, so a dictionary with just requirePlayedInLastNDays = 30
        /// calls setRequire(30) and never touches the exclude value.
        /// </summary>
        public static void PopulatePlayedInTheLast(
            JDictionary criteriaDict,
            Action<int> setRequire,
            Action<int> setExclude,
            Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulatePlayedInTheLast called with null dictionary");
                return;
            }

            var requireDays = criteriaDict.GetOptInt("requirePlayedInLastNDays");
            if (requireDays.HasValue)
            {
                setRequire(requireDays.Value);
                log?.WriteInfo($"Setting RequirePlayedInLastNDays: {requireDays.Value}");
            }

            var excludeDays = criteriaDict.GetOptInt("excludePlayedInLastNDays");
            if (excludeDays.HasValue)
            {
                setExclude(excludeDays.Value);
                log?.WriteInfo($"Setting ExcludePlayedInLastNDays: {excludeDays.Value}");
            }
        }

        /// <summary>
        /// Same shape as PopulatePlayedInTheLast, except that the "added" filter is stored under
        /// the imported-in-last-N-days keys.
        /// </summary>
        public static void PopulateAddedInTheLast(
            JDictionary criteriaDict,
            Action<int> setRequire,
            Action<int> setExclude,
            Logger? log)
        {
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulateAddedInTheLast called with null dictionary");
                return;
            }

            var requireDays = criteriaDict.GetOptInt("requireImportedInLastNDays");
            if (requireDays.HasValue)
            {
                setRequire(requireDays.Value);
                log?.WriteInfo($"Setting RequireImportedInLastNDays: {requireDays.Value}");
            }

            var excludeDays = criteriaDict.GetOptInt("excludeImportedInLastNDays");
            if (excludeDays.HasValue)
            {
                setExclude(excludeDays.Value);
                log?.WriteInfo($"Setting ExcludeImportedInLastNDays: {excludeDays.Value}");
            }
        }

        /// <summary>
        /// Generic helper to populate a simple string list from criteria dictionary.
        /// </summary>
        public static void PopulateString(JDictionary criteriaDict, string field, IList<string> target, Logger? log)
        {
            // Unlike the enum and id helpers, the values are taken as they are, with no parsing.
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning($"PopulateString called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Extract values from histogram items and filter out null values
            var strings = list.ToStringHistograms()
                .Select(item => item.Value)
                .Where(value => value != null)
                .ToList();

            if (strings.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {strings.Count} item(s)");

            foreach (var str in strings)
            {
                target.Add(str);
            }

            log?.WriteInfo($"Populated {field}: added {strings.Count} item(s)");
        }

        /// <summary>
        /// Generic helper to populate a simple integer list from criteria dictionary.
        /// </summary>
    public static void PopulateInt(JDictionary criteriaDict, string field, IList<int> target, Logger? log)
    {
        // Reaching this point requires only that both arguments are non-null; the log may be null.
        if (criteriaDict == null || target == null)
        {
            log?.WriteWarning($"PopulateInt called with null parameters for field: {field}");
            return;
        }

        var list = criteriaDict.GetOptList(field);
        if (list == null)
        {
            log?.WriteDebug($"No list found for field: {field}");
            return;
        }

        // Extract values from histogram items
        var ints = list.ToIntHistograms().Select(item => item.Value).ToList();
        if (ints.Count == 0)
        {
            return;
        }

        log?.WriteInfo($"Populating {field}: found {ints.Count} item(s)");

        foreach (var value in ints)
        {
            target.Add(value);
        }

        log?.WriteInfo($"Populated {field}: added {ints.Count} item(s)");
    }

        /// <summary>
        /// Generic helper to populate a boolean property from criteria dictionary.
        /// </summary>
        public static void PopulateBoolean(JDictionary criteriaDict, string field, Action<bool> setter, Logger? log)
        {
            // The setter runs only when the key holds a boolean. A missing key keeps whatever
            // value the caller already had.
            if (criteriaDict == null || setter == null)
            {
                log?.WriteWarning($"PopulateBoolean called with null parameters for field: {field}");
                return;
            }

            var value = criteriaDict.GetOptBool(field);
            if (value.HasValue)
            {
                setter(value.Value);
                log?.WriteInfo($"Populating {field}: {value.Value}");
            }
        }

        /// <summary>
        /// Generic helper to populate an integer property from criteria dictionary.
        /// </summary>
        public static void PopulateIntField(JDictionary criteriaDict, string field, Action<int> setter, Logger? log)
        {
            // Integer counterpart of PopulateBoolean, with the same rule that a missing key calls
            // nothing.
            if (criteriaDict == null || setter == null)
            {
                log?.WriteWarning($"PopulateIntField called with null parameters for field: {field}");
                return;
            }

            var value = criteriaDict.GetOptInt(field);
            if (value.HasValue)
            {
                setter(value.Value);
                log?.WriteInfo($"Populating {field}: {value.Value}");
            }
        }

        /// <summary>
        /// Helper to populate a list of Locations from criteria dictionary.
        /// Converts GUIDs from the API to Location objects.
        /// </summary>
        public static void PopulateLocations(JDictionary criteriaDict, string field, IList<Location> target, Api.Root api, Logger? log)
        {
            // Resolves location GUIDs against the locations the API currently holds. IDs with no
            // matching location are dropped silently, so the added count can be lower than the
            // found count.
            if (criteriaDict == null || target == null || api == null)
            {
                log?.WriteWarning($"PopulateLocations called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Extract location GUIDs from histogram items
            var locationIds = list.ToLocationHistograms()
                .Select(item => item.GetLocationId())
                .Where(id => id != Guid.Empty)
                .ToHashSet();

            if (locationIds.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {locationIds.Count} location(s)");

            // Resolve GUIDs to Location objects from the live API
            var locations = api.Locations.Locations.Where(loc => locationIds.Contains(loc.LocationId)).ToList();

            foreach (var location in locations)
            {
                target.Add(location);
            }

            log?.WriteInfo($"Populated {field}: added {locations.Count} location(s)");
        }

        /// <summary>
        /// Helper to populate a list of FileFormats from criteria dictionary.
        /// Assumes FileFormat is stored as a string in criteria.
        /// </summary>
        public static void PopulateFileFormats(JDictionary criteriaDict, string field, IList<FileFormat> target, Logger? log)
        {
            // Appends FileFormat values parsed case-insensitively from the stored strings.
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning($"PopulateFileFormats called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Try to parse file format enums from histogram items
            var fileFormats = list.ToFileFormatHistograms()
                .Select(item =>
                {
                    // Enum.TryParse also accepts numeric strings, so "3" parses as (FileFormat)3
                    // even if no member has that value. Text that fails to parse maps to null.
                    if (Enum.TryParse<FileFormat>(item.Value, ignoreCase: true, out var format))
                    {
                        return (FileFormat?)format;
                    }
                    return (FileFormat?)null;
                })
                .OfType<FileFormat>()
                .ToList();

            if (fileFormats.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {fileFormats.Count} item(s)");

            foreach (var format in fileFormats)
            {
                target.Add(format);
            }

            log?.WriteInfo($"Populated {field}: added {fileFormats.Count} item(s)");
        }

        /// <summary>
        /// Helper to populate CriteriaMode enum from criteria dictionary.
        /// Assumes CriteriaMode is stored as an int in criteria (0 = And, otherwise Or).
        /// </summary>
        public static void PopulateCriteriaMode(JDictionary criteriaDict, string field, Action<CriteriaMode> setter, Logger? log)
        {
            // Maps the stored int to CriteriaMode. If the key is absent, the setter is not called,
            // and the caller's default stands.
            if (criteriaDict == null || setter == null)
            {
                log?.WriteWarning($"PopulateCriteriaMode called with null parameters for field: {field}");
                return;
            }

            var mode = criteriaDict.GetOptInt(field);
            if (!mode.HasValue)
            {
                log?.WriteDebug($"No value found for {field}, keeping default");
                return;
            }

            log?.WriteInfo($"Populating {field}: {mode.Value} -> {(mode.Value == 0 ? "And" : "Or")}");

            // Only 0 means And. Every other value, such as 1, 2 or -1, selects Or.
            var criteriaMode = mode.Value == 0 ? CriteriaMode.And : CriteriaMode.Or;
            setter(criteriaMode);
        }

        /// <summary>
        /// Helper to populate MostPlayed range from criteria dictionary.
        /// </summary>
        public static void PopulateMostPlayed(
            JDictionary criteriaDict,
            Action<int> setRequire,
            Action<int> setExclude,
            Logger? log)
        {
            // Reads the require and exclude thresholds for the most-played filter. Each is applied
            // only when present, and the setters themselves are not null-checked.
            if (criteriaDict == null)
            {
                log?.WriteWarning("PopulateMostPlayed called with null parameters");
                return;
            }

            var requireN = criteriaDict.GetOptInt("requireInTheMostPlayedN");
            if (requireN.HasValue)
            {
                setRequire(requireN.Value);
                log?.WriteInfo($"Setting RequireInTheMostPlayedN: {requireN.Value}");
            }

            var excludeN = criteriaDict.GetOptInt("excludeInTheMostPlayedN");
            if (excludeN.HasValue)
            {
                setExclude(excludeN.Value);
                log?.WriteInfo($"Setting ExcludeInTheMostPlayedN: {excludeN.Value}");
            }
        }

        /// <summary>
        /// Helper to populate AlbumType list from criteria dictionary.
        /// </summary>
        public static void PopulateAlbumType(JDictionary criteriaDict, string field, IList<AlbumType> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning($"PopulateAlbumType called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Values that fail to parse as an AlbumType are dropped in the same way as in
            // PopulateFileFormats. That includes the numeric-string case, where "2" becomes
            // (AlbumType)2.
            var albumTypes = list.ToAlbumTypeHistograms()
                .Select(item =>
                {
                    if (Enum.TryParse<AlbumType>(item.Value, ignoreCase: true, out var type))
                    {
                        return (AlbumType?)type;
                    }
                    return (AlbumType?)null;
                })
                .OfType<AlbumType>()
                .ToList();

            if (albumTypes.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {albumTypes.Count} item(s)");

            foreach (var type in albumTypes)
            {
                target.Add(type);
            }

            log?.WriteInfo($"Populated {field}: added {albumTypes.Count} item(s)");
        }

        /// <summary>
        /// Helper to populate ImageSize list from criteria dictionary.
        /// </summary>
        public static void PopulateImageSizes(JDictionary criteriaDict, string field, IList<ImageSize> target, Logger? log)
        {
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning($"PopulateImageSizes called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            // Image sizes are read as plain string histograms and then parsed case-insensitively
            // into ImageSize. Unparseable entries are discarded.
            var sizes = list.ToStringHistograms()
                .Select(item =>
                {
                    if (Enum.TryParse<ImageSize>(item.Value, ignoreCase: true, out var size))
                    {
                        return (ImageSize?)size;
                    }
                    return (ImageSize?)null;
                })
                .OfType<ImageSize>()
                .ToList();

            if (sizes.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {sizes.Count} item(s)");

            foreach (var size in sizes)
            {
                target.Add(size);
            }

            log?.WriteInfo($"Populated {field}: added {sizes.Count} item(s)");
        }

        /// <summary>
        /// Helper to populate DownloadedAlbumIds list from criteria dictionary.
        /// </summary>
        public static void PopulateDownloadedAlbumIds(JDictionary criteriaDict, string field, IList<long> target, Logger? log)
        {
            // Album ids are stored as raw strings, as the tag ids are. Here the parsed long is
            // kept directly, with no TinySooid wrapper.
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning($"PopulateDownloadedAlbumIds called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            var ids = new List<long>();
            // Non-string entries are skipped silently. A string that fails to parse is logged and
            // skipped, while later entries are still processed.
            foreach (object obj in list)
            {
                if (obj is string idStr)
                {
                    try
                    {
                        var sooid = idStr.TinySooidFromApi();
                        ids.Add(sooid);
                    }
                    catch (Exception ex)
                    {
                        log?.WriteWarning($"PopulateDownloadedAlbumIds: Failed to parse album ID '{idStr}': {ex.Message}");
                    }
                }
            }

            if (ids.Count == 0)
            {
                return;
            }

            log?.WriteInfo($"Populating {field}: found {ids.Count} album ID(s)");

            foreach (var id in ids)
            {
                target.Add(id);
            }

            log?.WriteInfo($"Populated {field}: added {ids.Count} album ID(s)");
        }

        /// <summary>
        /// Generic helper to populate an enum list from criteria strings.
        /// </summary>
        public static void PopulateEnum<TEnum>(JDictionary criteriaDict, string field, IList<TEnum> target, Logger? log) where TEnum : struct, Enum
        {
            // Generic form of the enum helpers above. It has no early return on an empty result,
            // so it always reaches the final log.
            if (criteriaDict == null || target == null)
            {
                log?.WriteWarning($"PopulateEnum called with null parameters for field: {field}");
                return;
            }

            var list = criteriaDict.GetOptList(field);
            if (list == null)
            {
                log?.WriteDebug($"No list found for field: {field}");
                return;
            }

            foreach (var histogram in list.ToStringHistograms())
            {
                // Parsing is case-insensitive and accepts numeric strings. Failed entries are
                // skipped without a log, and each success is appended immediately instead of being
                // collected first.
                if (Enum.TryParse<TEnum>(histogram.Value, ignoreCase: true, out var result))
                {
                    target.Add(result);
                }
            }
            // target.Count here includes any items the list already held before this call.
            log?.WriteInfo($"Populated {field}: added {target.Count} item(s)");
        }
    }
}
