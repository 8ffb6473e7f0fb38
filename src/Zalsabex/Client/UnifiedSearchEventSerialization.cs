/*
 * Turns a UnifiedSearchEvent into a JDictionary payload: fixed top-level fields, optional fields
 * added only when set, and a results object with one list per section. TakeAndTransform cuts each
 * section list to its visible count, and EventItemToJDictionary shapes each item. Both read the
 * event's selected type and position to mark the clicked result. The top result comes from the
 * library result or the general one, depending on OnlyLibrary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Search.Utils;

namespace Zalsabex.Client
{
    public static class UnifiedSearchEventSerialization
    {
        public static JDictionary ToJDictionary(this UnifiedSearchEvent searchEvent)
        {
            var root = new JDictionary
            {
                {"id", searchEvent.Id},
                {"query", searchEvent.Query},
                {"v", 1},
                {"only_library", searchEvent.OnlyLibrary },
                {"response_time_in_ms", searchEvent.ResponseTimeInMs },
                {"interaction_time_in_ms", searchEvent.InteractionTimeInMs },
                {"event_resolution", searchEvent.EventResolution },
                {"test_group", searchEvent.TestGroup },
            };

            AddIfNotEmpty("filter", searchEvent.Filter, root);
            AddIfNotEmpty("c", searchEvent.Collections, root);
            AddIfTrue("is_classical", searchEvent.IsClassical, root);
            AddIfNotEmpty("target", searchEvent.TargetPage, root);

            if (searchEvent.SelectedType != null)
            {
                // Selection is written only for an ITEM_CLICKED event with a known position. A
                // clicked top result keeps its type but gets no position, matching how the top
                // result item itself carries none.
                if(searchEvent.SelectedPosition != null && searchEvent.EventResolution == "ITEM_CLICKED")
                {
                    root["selected_type"] = searchEvent.SelectedType;
                    if (searchEvent.SelectedType != "TOPRESULT")
                    {
                        root["selected_position"] = searchEvent.SelectedPosition;
                    }
                }
            }

            var results = new JDictionary();
            // Visible counts differ by section: six for performers, composers, albums and works,
            // nine for tracks, and five for the rest.
            AddIfNotEmpty("performers", TakeAndTransform(searchEvent.Performers, 6, searchEvent, "PERFORMER"), results);
            AddIfNotEmpty("composers", TakeAndTransform(searchEvent.Composers, 6, searchEvent, "COMPOSER"), results);
            AddIfNotEmpty("albums", TakeAndTransform(searchEvent.Albums, 6, searchEvent, "ALBUM"), results);
            AddIfNotEmpty("tracks", TakeAndTransform(searchEvent.Tracks, 9, searchEvent, "TRACK"), results);
            AddIfNotEmpty("works", TakeAndTransform(searchEvent.Works, 6, searchEvent, "WORK"), results);
            AddIfNotEmpty("genres", TakeAndTransform(searchEvent.Genres, 5, searchEvent, "GENRE"), results);
            AddIfNotEmpty("labels", TakeAndTransform(searchEvent.Labels, 5, searchEvent, "LABEL"), results);
            AddIfNotEmpty("playlists", TakeAndTransform(searchEvent.Playlists, 5, searchEvent, "PLAYLIST"), results);
            AddIfNotEmpty("channels", TakeAndTransform(searchEvent.Channels, 5, searchEvent, "CHANNEL"), results);
            AddIfNotEmpty("tags", TakeAndTransform(searchEvent.Tags, 5, searchEvent, "TAG"), results);
            AddIfNotEmpty("show_songs", TakeAndTransform(searchEvent.Songs, 5, searchEvent, "SHOW_SONG"), results);
            AddIfNotEmpty("show_venues", TakeAndTransform(searchEvent.Venues, 5, searchEvent, "SHOW_VENUE"), results);
            var topResult = searchEvent.OnlyLibrary ? searchEvent.LibraryTopResult : searchEvent.TopResult;
            if (topResult != null)
            {
                // Position -1 keeps the top result out of the numbered positions, so it gets no
                // position key.
                results["top_result"] = EventItemToJDictionary(searchEvent, -1, topResult, "TOPRESULT");
            }

            // A search with no non-empty section and no top result is flagged as empty instead of
            // sending an empty results object.
            if (results.Count > 0)
            {
                root["results"] = results;
            }
            else
            {
                root["is_empty_result"] = true;
            }

            return root;
        }

        private static void AddIfNotEmpty(string key, object value, JDictionary jDictionary)
        {
            // Only non-empty sequences and non-empty strings are written. Null, numbers and values
            // of other types are never added.
            if (value is IEnumerable<object> enumerable && enumerable.Any() || value is string stringValue && !string.IsNullOrEmpty(stringValue))
                jDictionary[key] = value;
        }

        private static void AddIfTrue(string key, bool value, JDictionary parentJDictionary)
        {
            if (value)
                parentJDictionary[key] = true;
        }

        private static void AddIfFalse(string key, bool value, JDictionary parentJDictionary)
        {
            if (!value)
                parentJDictionary[key] = false;
        }

        private static List<JDictionary> TakeAndTransform(IEnumerable<SearchResultEventItem> items, int visibleItemCount, UnifiedSearchEvent searchEvent, string type)
        {
            int count;
            // If the clicked item lies past the visible cut, the whole section is sent so that it
            // is included. With SelectedType TRACK and SelectedPosition 12, a 15-item track list
            // yields all 15 entries at positions 0 to 14 instead of 9. A null SelectedPosition
            // makes the comparison false.
            if (searchEvent.SelectedType == type && searchEvent.SelectedPosition >= visibleItemCount)
            {
                count = items?.Count() ?? 0;
            }
            else
            {
                count = visibleItemCount;
            }

            // Null items give null, which AddIfNotEmpty then skips.
            return items?.Take(count).Select((item, index) => EventItemToJDictionary(searchEvent, index, item, type)).ToList();
        }

        private static JDictionary EventItemToJDictionary(UnifiedSearchEvent searchEvent, int position, SearchResultEventItem eventItem, string resultType)
        {
            var jDictionary = new JDictionary()
            {
                {"id", eventItem.Id},
            };

            if (position >= 0)
            {
                jDictionary["position"] = position;
            }

            AddIfTrue("is_favorite", eventItem.IsFavorite, jDictionary);
            AddIfTrue("is_library", eventItem.IsLibraryItem, jDictionary);
            AddIfTrue("has_image", eventItem.HasImage, jDictionary);

            // is_identified appears only as false, and only unidentified items carry their labels.
            AddIfFalse("is_identified", eventItem.IsIdentified, jDictionary);

            if (!eventItem.IsIdentified)
            {
                AddIfNotEmpty("main_label", eventItem.MainLabel, jDictionary);
                AddIfNotEmpty("secondary_labels", eventItem.SecondaryLabels, jDictionary);
            }

            // The clicked time goes on the item whose position and type match the selection. With
            // no selected position, the match needs position -1, which only the top result uses.
            if (position == (searchEvent.SelectedPosition ?? -1) && searchEvent.SelectedType == resultType)
            {
                if (searchEvent.InteractionTimeInMs != null)
                {
                    jDictionary["result_clicked_time_ms"] = searchEvent.InteractionTimeInMs.Value;
                }
            }

            if (resultType == "TOPRESULT")
            {
                jDictionary["result_type"] = eventItem.Type;
            }

            // Venues and songs also repeat their main label under a section-specific key.
            if (resultType == "SHOW_VENUE" && !string.IsNullOrEmpty(eventItem.MainLabel))
                jDictionary["name"] = eventItem.MainLabel;
            if (resultType == "SHOW_SONG" && !string.IsNullOrEmpty(eventItem.MainLabel))
                jDictionary["title"] = eventItem.MainLabel;

            return jDictionary;
        }
    }
}
