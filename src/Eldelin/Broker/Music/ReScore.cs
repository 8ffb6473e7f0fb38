/*
 * Builds flat search documents for albums, performers and works by copying identifiers, names,
 * catalogue numbers and numeric signals out of catalogue or library objects. Each constructor does
 * all of its derivation up front, so a document is a snapshot of its source at construction time.
 * Library items get a LibraryBoost of 2 and can get favourite and recency boosts, while other
 * items keep lower values or the double default of 0. When a classical composer is involved, the
 * shared CatalogNumberParser instance is run on the title with composer names as context.
 * Properties tagged with PetitSearch.Feature carry the numeric signals, and the string properties
 * carry the text to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RccData = Zalsabex.Search.CatalogNumberData;
using Eldelin.Broker.Api;
using Zalsabex.Search;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;
using CatalogNumberParser = Zalsabex.Broker.Music.CatalogNumberParser;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Represents a group of album editions as one document, built from the first album in the
    /// list.
    /// </summary>
    public class RescoreAlbumsDocument
    {
        public RescoreAlbumsDocument (IList<AlbumLite> albums)
        {
            // First() throws on an empty list, so callers must pass at least one album; apart from
            // Popularity, only this first album is read.
            var first = albums.First ();
            Albums = albums.ToArray ();
            AlbumId = first.AlbumId.ToString ();
            Title = first.Title;

            // Starts with the main performer names plus PerformedBy; duplicates are removed only
            // at the end of the constructor.
            var performers = first.MainPerformers.Select (x => x.Name).ToList ();
            performers.Add (first.PerformedBy);
            if (first is LibraryAlbum)
            {
                var first2 = (first as LibraryAlbum);
                LibraryBoost = 2;
                // FavoriteBoost becomes 1 when the album is a favourite in any profile;
                // otherwise it stays at its default.
                FavoriteBoost = first2.GetIsFavoriteAnyProfile () ? 1 : FavoriteBoost;
                // Decays from 2 toward 1 with a 14-day time constant: imported today gives 2, 14
                // days ago gives about 1.37, 70 days ago gives about 1.007. Non-library albums
                // keep 0.
                RecencyBoost = 1 + Math.Exp (-(DateTime.Now - first2.ImportDate).TotalDays / 14);

                // Collects composers across every track; the classical branch runs if any one of
                // them is classical.
                var authors = first2.Tracks.SelectMany (x => x.Composers).Distinct ().ToArray ();
                if (authors.Any (x => x.IsClassicalComposer))
                {
                    var authorNames = authors.Select (x => x.Name).Distinct ().ToArray ();
                    // Composer names are passed as parse context so that catalogue numbers in the
                    // title can be read against those composers.
                    var catalogNumberData = CatalogNumberParser.Instance.Parse (first.Title,
                        new CatalogNumberParseContext { ComposerNames = authorNames })
                        .ToList ();
                    CatalogNumbers = catalogNumberData.Select (x => x.NormalizedForm);
                    ClassicalComposers = authorNames;

                    // Arranger and producer names from each track, which are then merged with the
                    // album-level ones below.
                    var credits = first2.Tracks
                        .SelectMany (t => t.Credits.Where (x => x.Type == CreditType.Arranger || x.Type == CreditType.Producer)
                            .Select (c => c.Performer.Name));
                    Credits = first2.Credits.Where (x => x.Type == CreditType.Arranger || x.Type == CreditType.Producer)
                        .Select (x => x.Performer.Name)
                        .Union (credits)
                        .Distinct ()
                        .ToList ();

                    // Adds every track performer name to the performer list, so classical albums
                    // match on track-level performers too.
                    var trackComposers = first2.Tracks.SelectMany (x => x.Performers.Select (y => y.Name)).ToList ();
                    performers.AddRange (trackComposers);
                }
                else
                {
                    // Non-classical library albums get an empty list here, but ClassicalComposers
                    // and Credits stay null.
                    CatalogNumbers = new string[0];
                }

                Tracks = first2.Tracks.Select (x => x.Title);

            }
            else
            {
                // Non-library albums are parsed with a null context and leave Tracks,
                // ClassicalComposers and Credits null.
                CatalogNumbers = CatalogNumberParser.Instance.Parse (first.Title, null).Select (x => x.NormalizedForm);
                LibraryBoost = 1;
            }

            AllPerformers = performers.Distinct ().ToList ();
            // Takes the highest popularity over every album in the group, with null counted as 0;
            // for example 0.2, null and 0.7 give 0.7.
            Popularity = albums.Max (x => x.Popularity ?? 0);
        }

        public IList<AlbumLite> Albums { get; set; }

        public String AlbumId { get; set; }

        public String Title { get; set; }

        public IEnumerable<String> AllPerformers { get; set; }

        public IEnumerable<String> CatalogNumbers { get; set; }

        public IEnumerable<String> Tracks { get; set; }

        public IEnumerable<String> ClassicalComposers { get; set; }

        public IEnumerable<String> Credits { get; set; }

        [PetitSearch.Feature (.1, false)]
        public double Popularity { get; set; }

        [PetitSearch.Feature]
        public double LibraryBoost { get; set; }

        [PetitSearch.Feature]
        public double FavoriteBoost { get; set; }

        [PetitSearch.Feature]
        public double RecencyBoost { get; set; }

    }

    /// <summary>
    /// Search document for one performer; library performers also carry listening time and boost
    /// values.
    /// </summary>
    public class RescorePerformerDocument
    {
        public RescorePerformerDocument (PerformerLite performer, double? popularity, bool isComposer)
        {
            PerformerId = performer.PerformerId.ToString ();
            Name = performer.Name;
            // Stores both the name as given and its lowercase form for exact-match analysis; if
            // the name is already lowercase the same string appears twice.
            ExactFullNames = new[] { Name, Name.ToLowerInvariant () };
            // Must run after Name is assigned, because the alias filtering tokenises Name.
            InitSuperSanitizedAlsoKnownAs (performer);
            var library = performer as LibraryPerformer;
            if (library != null)
            {
                // Composer searches use seconds played as composer; otherwise total seconds played
                // is used.
                ListeningTimeInSeconds = isComposer ? library.GetComposerSecondsPlayedTotal () : library.GetSecondsPlayedTotal ();
                // Same rule as for albums: a favourite in any profile gets FavoriteBoost 1,
                // otherwise it keeps the default.
                FavoriteBoost = library.GetIsFavoriteAnyProfile () ? 1 : FavoriteBoost;
                LibraryBoost = 2;
            }
            Performer = performer;
            // Adds 0.3 so that a performer with no popularity still scores 0.3 instead of 0.
            Popularity = (popularity ?? 0) + .3;
        }

        /// <summary>
        /// Reads aliases only from metadata or library performers, tokenises them with the shared
        /// analyser, and keeps only the distinct, non-blank tokens that do not appear among the
        /// tokens of Name. For example, if the name yields {a, b} and the aliases yield a, c, c,
        /// the result is {c}.
        /// </summary>
        private void InitSuperSanitizedAlsoKnownAs (PerformerLite performer)
        {
            var alsoKnownAs = new string[0];

            var metadataPerformer = performer as MetadataPerformerLite;
            if (metadataPerformer != null)
                alsoKnownAs = metadataPerformer.AlsoKnownAs.ToArray ();
            else
            {
                var libPerformer = performer as LibraryPerformer;
                if (libPerformer != null)
                    alsoKnownAs = libPerformer.AlsoKnownAs.ToArray ();
            }

            var nameTokens = new HashSet<string> (analyser.Analyze (Name).Select (x => x.TransformedToken));
            // Joining all aliases with spaces means the result is a set of single tokens, not
            // whole alias strings.
            alsoKnownAs = analyser.Analyze (string.Join (" ", alsoKnownAs))
                .Select (x => x.TransformedToken)
                .Where (x => !String.IsNullOrWhiteSpace (x) && !nameTokens.Contains (x))
                .Distinct ()
                .ToArray ();

            AlsoKnownAs = alsoKnownAs;
        }

        public string PerformerId { get; set; }

        public PerformerLite Performer { get; set; }

        public string Name { get; set; }

        [PetitSearch.Analysis.Analyzers ("ExactMatch")]
        public IEnumerable<string> ExactFullNames { get; set; }

        public IEnumerable<string> AlsoKnownAs { get; set; }

        [PetitSearch.Feature (.3, false)]
        public double Popularity { get; set; }

        [PetitSearch.Feature (1, true)]
        public double ListeningTimeInSeconds { get; set; }

        [PetitSearch.Feature]
        public double LibraryBoost { get; set; }

        [PetitSearch.Feature]
        public double FavoriteBoost { get; set; }

        /// <summary>
        /// One analyser instance is shared by every document through this static field.
        /// </summary>
        static PetitSearch.Analysis.DefaultAnalyser analyser = new PetitSearch.Analysis.DefaultAnalyser ();
    }

    /// <summary>
    /// Search document for a musical work; its popularity is scaled by a composer factor.
    /// </summary>
    public class RescoreWorkDocument
    {
        public RescoreWorkDocument (WorkLite work, bool isClassicalSearch)
        {
            var id = work.WorkId;
            var title = work.Title;
            var composers = work.Composers.Select (x => x.Name).ToArray ();

            WorkId = id.ToString ();
            Title = title;
            Composers = composers;

            if (work.Composers.Any (x => x.IsClassicalComposer))
            {
                var combo = CatalogNumberParser.Instance.Parse (Title, new CatalogNumberParseContext { ComposerNames = composers });
                // Merges numbers parsed from the title with the work's own catalogue numbers,
                // written as SystemName directly followed by Number, then removes duplicates.
                CatalogNumbers = combo.Select (x => x.NormalizedForm)
                    .Concat (work.CatalogNumbers.Select (x => x.SystemName + x.Number))
                    .Distinct ().ToList ();
            }
            else
            {
                CatalogNumbers = new string[0];
            }

            Work = work;

            // Stays at 0.1 when a classical search meets a work that has at least one
            // non-classical composer.
            var largestComposerBumpIn0To1 = 0.1;

            // The composer factor is taken for non-classical searches, or when every composer is
            // classical.
            if (!isClassicalSearch || !work.Composers.Any (x => !x.IsClassicalComposer))
            {
                // Min over nullable values skips nulls and returns null when there are no values,
                // which falls back to 0.1 on the next line. For example, composer popularities 0.8
                // and 0.4 give 0.4.
                var popularComposer = work.Composers.Min (x => x.ComposerPopularity);
                largestComposerBumpIn0To1 = popularComposer ?? .1;
            }

            // A missing work popularity counts as 0.001; for example, 0.5 with factor 0.4 gives
            // 0.2.
            Popularity = (work.Popularity ?? .001) * largestComposerBumpIn0To1;
        }

        public WorkLite Work { get; set; }

        public String WorkId { get; set; }

        public String Title { get; set; }

        public IEnumerable<String> Composers { get; set; }

        public IEnumerable<String> CatalogNumbers { get; set; }

        [PetitSearch.Feature (.1, false)]
        public double Popularity { get; set; }
    }
}
