/*
 * Adapts broker OneBox and related result types for the exposing layer. Each static class is tied
 * by its Extension attribute to one type, pairs snake_case names with that type's members through
 * ExposeProperty, and adds a property_get_count that returns the length of the type's main list.
 * Two classes do more: one derives a short list of covering performers from a box's tracks, and
 * the Mix class turns an item fetch into a callback that takes a status string and the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client
{
    /// <summary>
    /// Each count below reads the list the class exposes under its plural name, Works here, so a
    /// null list throws rather than counting as zero.
    /// </summary>
    [Extension(typeof(OneBox_WorksByForm))]
    [ExposeProperty(@"works", @"Works")]
    [ExposeProperty(@"form", @"Form")]
    public static class brooexposure_BROKEROneBox_WorksByForm
    {
        public static int property_get_count(OneBox_WorksByForm box)
        {
            return box.Works.Count;
        }
    }

    [Extension(typeof(OneBox_HeydayAlbums))]
    [ExposeProperty(@"start_year", @"StartYear")]
    [ExposeProperty(@"end_year", @"EndYear")]
    [ExposeProperty(@"albums", @"Albums")]
    public static class brooexposure_BROKEROneBox_HeydayAlbums
    {
        public static int property_get_count(OneBox_HeydayAlbums box)
        {
            return box.Albums.Count;
        }
    }

    [Extension(typeof(OneBox_MoreFromDateRange))]
    [ExposeProperty(@"start_year", @"StartYear")]
    [ExposeProperty(@"end_year", @"EndYear")]
    [ExposeProperty(@"albums", @"Albums")]
    public static class brooexposure_BROKEROneBox_MoreFromDateRange
    {
        public static int property_get_count(OneBox_MoreFromDateRange box)
        {
            return box.Albums.Count;
        }
    }

    [Extension(typeof(OneBox_PerformerAlsoFrom))]
    [ExposeProperty(@"location", @"Location")]
    [ExposeProperty(@"performers", @"Performers")]
    [ExposeProperty(@"is_groups_only", @"IsGroupsOnly")]
    public static class brooexposure_BROKEROneBox_PerformerAlsoFrom
    {
        public static int property_get_count(OneBox_PerformerAlsoFrom box)
        {
            return box.Performers.Count;
        }
    }

    [Extension(typeof(OneBox_MoreFromGenre))]
    [ExposeProperty(@"genre", @"Genre")]
    [ExposeProperty(@"albums", @"Albums")]
    [ExposeProperty(@"start_year", @"StartYear")]
    [ExposeProperty(@"end_year", @"EndYear")]
    public static class brooexposure_BROKEROneBox_MoreFromGenre
    {
        public static int property_get_count(OneBox_MoreFromGenre box)
        {
            return box.Albums.Count;
        }
    }

    [Extension(typeof(OneBox_FeaturedCoveredPerformer))]
    [ExposeProperty(@"tracks", @"Tracks")]
    [ExposeProperty(@"performer", @"Performer")]
    public static class brooexposure_BROKEROneBox_FeaturedCoveredPerformer
    {
        /// <summary>
        /// Counts the box's tracks, not the covering performers derived below, which are capped at
        /// three.
        /// </summary>
        public static int property_get_count(OneBox_FeaturedCoveredPerformer box)
        {
            return box.Tracks.Count;
        }

        /// <summary>
        /// Collects candidates in two passes: album main performers first, then Performer or
        /// Conductor credits, so album performers come earlier in insertion order. Each pass skips
        /// various-artists and unknown-composer entries, performers already collected, and the
        /// box's own performer.
        /// </summary>
        public static ListDataSource<PerformerLite> property_get_covering_performers(OneBox_FeaturedCoveredPerformer self)
        {
            var set = new List<PerformerLite>();
            foreach (TrackLite track in self.Tracks)
                foreach (var perf in track.Album.MainPerformers)
                {
                    if (perf.IsVariousArtists || perf.IsUnknownComposer || set.Contains(perf))
                        continue;
                    if (perf == self.Performer)
                        continue;

                    set.Add(perf);
                }
            foreach (TrackLite track in self.Tracks)
                foreach (var credit in track.Credits.Where(x => (x.Type == CreditType.Performer || x.Type == CreditType.Conductor || x.Type == CreditType.Performer)))
                {
                    var perf = credit.Performer;
                    if (perf.IsVariousArtists || perf.IsUnknownComposer || set.Contains(perf))
                        continue;
                    if (perf == self.Performer)
                        continue;

                    set.Add(perf);
                }

            // Performers reporting images go ahead of the rest, with insertion order kept inside
            // each group, and three are kept. For collected [A no image, B image, C no image, D
            // image] the result is B, D, A; fewer candidates give a shorter list.
            return new ListDataSource<PerformerLite>(set.Where(x => x.HasImagesFalseNegativesOk()).Concat(set.Where(x => !x.HasImagesFalseNegativesOk())).Take(3));
        }
    }

    [Extension(typeof(OneBox_FeaturedCollaboration))]
    [ExposeProperty(@"tracks", @"Tracks")]
    [ExposeProperty(@"performers", @"Performers")]
    public static class brooexposure_BROKEROneBox_FeaturedCollaboration
    {
        public static int property_get_count(OneBox_FeaturedCollaboration box)
        {
            return box.Tracks.Count;
        }
    }

    [Extension(typeof(OneBox_MoreFromCollaborators))]
    [ExposeProperty(@"albums", @"Albums")]
    [ExposeProperty(@"performers", @"Performers")]
    public static class brooexposure_BROKEROneBox_MoreFromCollaborators
    {
        public static int property_get_count(OneBox_MoreFromCollaborators box)
        {
            return box.Albums.Count;
        }
    }

    [Extension(typeof(OneBox_GenreForYou))]
    [ExposeProperty(@"genre", @"Genre")]
    [ExposeProperty(@"performers", @"Performers")]
    public static class brooexposure_BROKEROneBox_GenreForYou
    {
        public static int property_get_count(OneBox_GenreForYou box)
        {
            return box.Performers.Count;
        }
    }

    [Extension(typeof(OneBox_SimilarAlbums))]
    [ExposeProperty(@"similarity_type", @"SimilarityType")]
    [ExposeProperty(@"albums", @"Albums")]
    public static class brooexposure_BROKEROneBox_SimilarAlbums
    {
        public static int property_get_count(OneBox_SimilarAlbums box)
        {
            return box.Albums.Count;
        }
    }

    [Extension(typeof(PerformerRecommendedAlbums))]
    [ExposeProperty(@"recommended_albums", @"RecommendedAlbums")]
    [ExposeProperty(@"latest_albums", @"LatestAlbums")]
    [ExposeProperty(@"appears_on_albums", @"AppearsOnAlbums")]
    [ExposeProperty(@"is_composer", @"IsComposer")]
    public static class brooexposure_BROKERPerformerRecommendedAlbums
    {
        public static int property_get_count(PerformerRecommendedAlbums box)
        {
            return box.RecommendedAlbums.Count;
        }
    }

    [Extension(typeof(AlbumMoreFromArtist))]
    [ExposeProperty(@"timeline", @"Timeline")]
    [ExposeProperty(@"in_library", @"InLibrary")]
    public static class brooexposure_BROKERAlbumMoreFromArtist
    {
        /// <summary>
        /// A box carrying a timeline counts the timeline's albums, and only when Timeline is null
        /// does it count the in-library list instead.
        /// </summary>
        public static int property_get_count(AlbumMoreFromArtist box)
        {
            if (box.Timeline != null)
            {
                return box.Timeline.Albums.Count;
            }
            return box.InLibrary.Count;
        }
    }

    [Extension(typeof(Mix))]
    [ExposeProperty(@"description_type", @"DescriptionType")]
    [ExposeProperty(@"performer_mix_description", @"PerformerMixDescription")]
    [ExposeProperty(@"genre_mix_description", @"GenreMixDescription")]
    public static class brooexposure_BROKERMix
    {
        /// <summary>
        /// Passes the status cast to a string together with the item list, and passes null for the
        /// list whenever the fetch did not succeed, so the callback has to check the list before
        /// using it.
        /// </summary>
        public static void method_get_items(Mix mix, System.Action<string, DataList<MixItem>> cb_result)
        {
            mix.GetItems(r => cb_result((string)r.Status, r.IsSuccess ? r.Value : null));
        }
    }
}
