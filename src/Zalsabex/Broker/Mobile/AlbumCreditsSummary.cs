/*
 * Builds four per-performer credit lists for one album: credited-on, also-performs-on, composers
 * and production. Construction does all the work. Compute classifies the album by genre,
 * compilation flags and whether a main performer is a group. It then runs that type's credited-on
 * pass, followed by the also-performs-on, composer and production passes. Every pass reads
 * album-level and track-level credits through GetCredits and merges them into CreditSummary
 * entries through Accumulate, so a performer gets at most one entry per list. Thresholds use
 * popularity normalised against the album's own range, and a final pass strips generic role labels
 * and sorts three of the lists with pictured performers first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MusicDb;
using Base;
using CalriRio;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin;
using CreditSummary = Zalsabex.Client.Models.CreditSummary;
using static Zalsabex.Broker.Transport.Extensions;

//
// Usage:
//     var credits = new AlbumCreditsSummary(album);
//
//       credits.CreditedOn:      roles where performer is a primary/featured artist on this album.
//
//       credits.AlsoPerformsOn:  roles where performer appears on album elsewhere than as a main performer.
//
//       credits.Composers:       artists who compose any part of this album.
//
//       credits.Production:      roles where performer is involved in production.
//


namespace Zalsabex.Broker.Mobile
    {
    #region AlbumCreditsSummary

    #region CreditsSummary

    public class AlbumCreditsSummary
        {
        #region INTERNALS

        /// <summary>
        /// Internal classification that picks which credited-on rules apply; it hides the Api enum
        /// of the same name inside this class.
        /// </summary>
        enum AlbumType
            {
            Jazz,
            Classical,
            Compilation,
            Group,
            Individual
            }

        #endregion

        Album _album;
        /// <summary>
        /// Context and settings are only handed to the sort-key call in CreditSortOrder; the
        /// single-argument constructor leaves both null.
        /// </summary>
        Context _cx;
        BrowseSettings _settings;
        
        /// <summary>
        /// The body is empty, so every diagnostic string passed here is discarded, though callers
        /// still build those strings.
        /// </summary>
        void WriteDebug(string s)
            {
            }

        #region PROPERTIES

        /// <summary>
        /// Rebuilt on each enumeration from the four lists in their current order, then reduced
        /// with Distinct's default equality. A performer who appears in several sections is
        /// therefore yielded once, at its first position.
        /// </summary>
        public IEnumerable<PerformerLite> AllCreditedPerformers
            {
            get
                {
                return CreditedOn.Select(x => x.Performer).Concat(AlsoPerformsOn.Select(x => x.Performer)).Concat(Composers.Select(x => x.Performer)).Concat(Production.Select(x => x.Performer)).Distinct ();
                }
            }

        /// <summary>
        /// Each list holds one CreditSummary per performer. This class fills them only inside
        /// Compute, which the constructors call.
        /// </summary>
        public List<CreditSummary> CreditedOn { get; } = new List<CreditSummary>();
        public List<CreditSummary> AlsoPerformsOn { get; } = new List<CreditSummary>();
        public List<CreditSummary> Composers { get; } = new List<CreditSummary>();
        public List<CreditSummary> Production { get; } = new List<CreditSummary>();

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// The summary is complete once the constructor returns, because Compute runs here.
        /// </summary>
        public AlbumCreditsSummary(Album album)
            {
            _album = album;
            Compute();
            }

        public AlbumCreditsSummary(Album album, Context cx, BrowseSettings settings)
            {
            _album = album;
            _cx = cx;
            _settings = settings;
            Compute();
            }

        #endregion

        #region INTERNALS

        /// <summary>
        /// Merges one credit into the list's entry for that performer, appending a new entry when
        /// none matches by ==. The credit type name is added to Types once. The role goes into
        /// exactly one role list, chosen by credit type, and only if it is in none of the three. A
        /// role first seen as a performance role is therefore not added again as a production role.
        /// Types the switch does not handle record their name but no role.
        /// </summary>
        void Accumulate(List<CreditSummary> list, Credit credit, TrackLite track = null)
            {
            var entry = list.Where(x => x.Performer == credit.Performer).FirstOrDefault();

            if (entry == null)
                {
                entry = new CreditSummary(credit.Performer);
                list.Add(entry);
                }
            var role = credit.Type.ToString();
            if (!entry.Types.Contains(role))
                entry.Types.Add(role);


            if (!entry.ComposerRoles.Contains(credit.Role) && !entry.ProductionRoles.Contains(credit.Role) && !entry.PerformanceRoles.Contains(credit.Role))
                {
                switch (credit.Type)

                    {
                case CreditType.MainPerformer:
                    entry.PerformanceRoles.Add(credit.Role);
                    break;

                case CreditType.Production:
                    entry.ProductionRoles.Add(credit.Role);
                    break;

                case CreditType.Ensemble:
                    entry.PerformanceRoles.Add(credit.Role);
                    break;

                case CreditType.Composer:
                    entry.ComposerRoles.Add(credit.Role);
                    break;

                case CreditType.Performer:
                    entry.PerformanceRoles.Add(credit.Role);
                    break;

                case CreditType.Conductor:
                    entry.PerformanceRoles.Add(credit.Role);
                    break;
                    }
                }

            // Album-level credits and the synthetic Primary Artist credits pass no track, so they
            // never add to Tracks.
            if (track != null && !entry.Tracks.Contains(track))
                entry.Tracks.Add(track);
            }


        /// <summary>
        /// Lazy iterator over the album's credits. Album-level credits come first, each paired with
        /// a null track, then each track's credits paired with that track. An empty filter yields
        /// every type. Name-only and various-artists performers are skipped at both levels. Each
        /// call walks every credit again.
        /// </summary>
        IEnumerable<(Credit, TrackLite)> GetCredits(params CreditType[] typefilters)
            {
            foreach (var c in _album.Credits.Where(x => typefilters.Length == 0 || typefilters.Contains(x.Type)))
                {
                if (!c.Performer.IsNameOnly && !c.Performer.IsVariousArtists)
                    yield return (c, null);
                }
            foreach (var track in _album.Tracks)
                {
                foreach (var c in track.Credits.Where(x => typefilters.Length == 0 || typefilters.Contains(x.Type)))
                    {
                    if (!c.Performer.IsNameOnly && !c.Performer.IsVariousArtists)
                        yield return (c, track);
                    }
                }
            }


        /// <summary>
        /// The checks run in a fixed order and the first match wins. A Jazz or Vocal genre beats
        /// Classical, any genre match beats the compilation flags, and a group main performer
        /// decides Group only for non-compilations. For example, an album tagged both Classical and
        /// Vocal is treated as Jazz.
        /// </summary>
        AlbumType ComputeAlbumType()
            {
            if (_album.Genres.Contains("Jazz") || _album.Genres.Contains("Vocal"))
                return AlbumType.Jazz;

            if (_album.Genres.Contains("Classical"))
                return AlbumType.Classical;

            // The Api enum is named in full because the nested AlbumType hides it; any one of the
            // three flags makes a compilation.
            if (_album.IsCompilation || _album.Type == Zalsabex.Broker.Api.AlbumType.Compilation || _album.IsVariousArtists)
                return AlbumType.Compilation;

            if (_album.MainPerformers.Any(x => x.Type == PerformerType.Group))
                return AlbumType.Group;

            return AlbumType.Individual;
            }


        void Compute()
            {
            // Clearing first means every list is built from scratch by the passes below.
            CreditedOn.Clear();
            AlsoPerformsOn.Clear();
            Composers.Clear();
            Production.Clear();

            var albumtype = ComputeAlbumType();

            // Main performers that are groups. The group passes keep these out of CreditedOn and
            // route them to AlsoPerformsOn.
            var groups = _album.MainPerformers.Where(x => x.Type == PerformerType.Group).ToSet();

            WriteDebug("[client/albumcredits] computing credits summary for " + _album.PerformedBy + " - " + _album.Title);
            WriteDebug($"[client/albumcredits]     albumtype={albumtype} groups=" + string.Join(",", groups.Select(x => x.Name)));

            
            #region Compute popularity norms
            // Both thresholds apply to the normalised ranks computed below.
            const double NotabilityThreshold = 0.3;
            const double HighNotabilityThreshold = 0.7;

            // Both bounds start at zero, so min only drops below zero for negative popularity, and
            // max stays zero if nobody has a positive value. A null popularity compares false
            // against any number and leaves the bounds unchanged.
            double min_performer_popularity = 0;
            double max_performer_popularity = 0;
            double min_composer_popularity = 0;
            double max_composer_popularity = 0;

            foreach (var (credit, track) in GetCredits())
                {
                if (credit.Performer.PerformerPopularity < min_performer_popularity)
                    min_performer_popularity = credit.Performer.PerformerPopularity.GetValueOrDefault();
                if (credit.Performer.PerformerPopularity > max_performer_popularity)
                    max_performer_popularity = credit.Performer.PerformerPopularity.GetValueOrDefault();
                if (credit.Performer.ComposerPopularity < min_composer_popularity)
                    min_composer_popularity = credit.Performer.ComposerPopularity.GetValueOrDefault();
                if (credit.Performer.ComposerPopularity > max_composer_popularity)
                    max_composer_popularity = credit.Performer.ComposerPopularity.GetValueOrDefault();
                }

            // Min-max normalisation over every credited performer. Example: with bounds 0 and 80,
            // popularity 40 gives 0.5, which clears NotabilityThreshold but not
            // HighNotabilityThreshold. If every credited performer's popularity is zero or null,
            // both bounds stay zero and every rank is 0/0, which is NaN. NaN fails every >= test,
            // so no threshold admits anyone.
            double PerformerPowerRank(PerformerLite perf)
                {
                return (perf.PerformerPopularity.GetValueOrDefault() - min_performer_popularity) / (max_performer_popularity - min_performer_popularity);
                }

            // Same normalisation, applied to composer popularity and its own bounds.
            double ComposerPowerRank(PerformerLite perf)
                {
                return (perf.ComposerPopularity.GetValueOrDefault() - min_composer_popularity) / (max_composer_popularity - min_composer_popularity);
                }

            WriteDebug($"[client/albumcredits] performer popularity norms: {min_performer_popularity} - {max_performer_popularity}");
            WriteDebug($"[client/albumcredits] composer popularity norms:  {min_composer_popularity} - {max_composer_popularity}");
            #endregion

            #region Debug - Dump Credits
            // Diagnostic listing only; it changes no state.
            WriteDebug("[client/albumcredits] Credits:");
            foreach (var (credit, track) in GetCredits())
                {
                if (track != null)
                    WriteDebug($"[client/albumcredits]     {credit.Performer.Name} [performerpop={PerformerPowerRank(credit.Performer)}, composerpop={ComposerPowerRank(credit.Performer)}] on {track.Title}");
                else
                    WriteDebug($"[client/albumcredits]     {credit.Performer.Name} [performerpop={PerformerPowerRank(credit.Performer)}, composerpop={ComposerPowerRank(credit.Performer)}]");
                }
            #endregion

            // Collects the composers added to CreditedOn by the classical pass.
            var creditedon_composers = new HashSet<PerformerLite>();

            #region Jazz - Credited On
            // The order of steps sets display order. Only the Primary Artist entries are sorted.
            // Featured main-performer credits, the remaining main-performer credits, performers
            // ranked at least 0.3 and producers ranked at least 0.7 are appended after them, and
            // CreditedOn is not sorted again. A later credit for a performer already present only
            // merges roles and tracks into that entry.
            void ComputeJazzCreditedOn()
                {
                WriteDebug("[client/albumcredits] computing credited-on for Jazz Album");

                // Accumulate Main performers

                foreach (var performer in _album.MainPerformers)
                    {
                    if (!performer.IsNameOnly && !performer.IsVariousArtists)
                        Accumulate(CreditedOn, new Credit() { Performer = performer, Role = "Primary Artist", Type = CreditType.MainPerformer }); // Primary Artist
                    }

                // At this point the list holds only the Primary Artist entries, so only they are
                // ordered by images and popularity.
                CreditedOn.Sort(CreditSortOrderWithImages);


                // Accumulate featured artists from main performers.

                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
                    {
                    // This is a case-sensitive substring test. Taking featured credits first
                    // appends those performers ahead of the other main-performer credits.
                    if (credit.Role.Contains("Featured"))
                        Accumulate(CreditedOn, credit, track);
                    }

                // Accumulate remainder of main performers
                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
                    {
                    Accumulate(CreditedOn, credit, track);
                    }

                // Accumulate performers > notability threshold
                foreach (var (credit, track) in GetCredits(CreditType.Performer))
                    {
                    if (PerformerPowerRank(credit.Performer) >= NotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }


                // Accumulate production credits with notability >= HighNotabilityThreshold

                foreach (var (credit, track) in GetCredits(CreditType.Production))
                    {
                    if (PerformerPowerRank(credit.Performer) >= HighNotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }
                }
            #endregion


            #region Classical - Credited On
            // Nothing is sorted in this pass. Composers come first, then conductors, ensembles and
            // main performers, then performers and producers ranked at least 0.7, each performer
            // placed where first added.
            void ComputeClassicalCreditedOn()
                {
                WriteDebug("[client/albumcredits] computing credited-on for Classical Album");

                // Accumulate composers
                foreach (var (credit, track) in GetCredits(CreditType.Composer))
                    {
                    Accumulate(CreditedOn, credit, track);
                    creditedon_composers.Add(credit.Performer);
                    }

                // Accumulate conductors
                foreach (var (credit, track) in GetCredits(CreditType.Conductor))
                    {
                    Accumulate(CreditedOn, credit, track);
                    }

                // Accumulate members of attributed artists
                foreach (var (credit, track) in GetCredits(CreditType.Ensemble))
                    {
                    Accumulate(CreditedOn, credit, track);
                    }


                // Accumulate main performers
                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
                    {
                    Accumulate(CreditedOn, credit, track);
                    }


                // Accumulate performers with high notability

                foreach (var (credit, track) in GetCredits(CreditType.Performer))
                    {
                    if (PerformerPowerRank(credit.Performer) >= HighNotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }

                // Accumulate production credits with high notability

                foreach (var (credit, track) in GetCredits(CreditType.Production))
                    {
                    if (PerformerPowerRank(credit.Performer) >= HighNotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }
                }
            #endregion


            #region Compilations - Credited On
            // Album-level main-performer credits have a null track and are skipped, so only
            // per-track artists are credited, plus producers ranked at least 0.3.
            void ComputeCompilationCreditedOn()
                {
                WriteDebug("[client/albumcredits] computing credited-on for Compilation");

                // Accumulate Main Performers of tracks
                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
                    {
                    if (track != null)
                        Accumulate(CreditedOn, credit, track);
                    }

                // Accumulate production credits >= notability
                foreach (var (credit, track) in GetCredits(CreditType.Production))
                    {
                    if (PerformerPowerRank(credit.Performer) >= NotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }
                }
            #endregion

            #region Group Album - Credited On
            // Group main performers are excluded throughout; ComputeGroupAlsoPerformsOn places
            // them. The sorted head holds the individual main performers and the credits whose
            // role contains Member or Primary. Performers ranked at least 0.3 or with a Member
            // role, then producers ranked at least 0.7, are appended after it.
            void ComputeGroupCreditedOn()
                {
                WriteDebug("[client/albumcredits] computing credited-on for Group Album");


                // Accumulate Main Performers
                foreach (var performer in _album.MainPerformers)
                    {
                    if (!performer.IsNameOnly && !performer.IsVariousArtists && !groups.Contains(performer))
                        Accumulate(CreditedOn, new Credit() { Performer = performer, Role = "Primary Artist", Type = CreditType.MainPerformer }); // Primary Artist
                    }

                // Accumulate Main Performers + Performers roles with "Member of" or "Primary"
                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer, CreditType.Performer))
                    {
                    if (!groups.Contains(credit.Performer))
                        {
                        if (credit.Role.Contains("Member") || credit.Role.Contains("Primary"))
                            Accumulate(CreditedOn, credit, track);
                        }
                    }

                CreditedOn.Sort(CreditSortOrderWithImages);

                // Accumulate Performers + Main Performers with PowerRank >= notability or a member
                foreach (var (credit, track) in GetCredits(CreditType.Performer, CreditType.MainPerformer))
                    {
                    if (!groups.Contains(credit.Performer))
                        {
                        if (PerformerPowerRank(credit.Performer) >= NotabilityThreshold || credit.Role.Contains("Member"))
                            Accumulate(CreditedOn, credit, track);
                        }
                    }


                // Accumulate production credits with high notability
                foreach (var (credit, track) in GetCredits(CreditType.Production))
                    {
                    if (!groups.Contains(credit.Performer) && PerformerPowerRank(credit.Performer) >= HighNotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }
                }
            #endregion


            #region Individual
            // The sorted head holds the main performers plus main-performer credits ranked at
            // least 0.3. Performers ranked at least 0.3 and producers ranked at least 0.7 are
            // appended after it.
            void ComputeIndividualCreditedOn()
                {
                WriteDebug("[client/albumcredits] computing credited-on for Individual Album");

                // Accumulate Main Performers
                foreach (var performer in _album.MainPerformers)
                    {
                    if (!performer.IsNameOnly && !performer.IsVariousArtists)
                        Accumulate(CreditedOn, new Credit() { Performer = performer, Role = "Primary Artist", Type = CreditType.MainPerformer }); // Primary Artist
                    }

                // Accumulate main performers with popularity >= notability
                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
                    {
                    if (PerformerPowerRank(credit.Performer) >= NotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }

                CreditedOn.Sort(CreditSortOrderWithImages);

                // Accumulate any performers with popularity >= notability
                foreach (var (credit, track) in GetCredits(CreditType.Performer))
                    {
                    if (PerformerPowerRank(credit.Performer) >= NotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }

                // Accumulate production credits with high notability
                foreach (var (credit, track) in GetCredits(CreditType.Production))
                    {
                    if (PerformerPowerRank(credit.Performer) >= HighNotabilityThreshold)
                        Accumulate(CreditedOn, credit, track);
                    }
                }
            #endregion

            #region Also Performs On
            // Puts group main performers and their main-performer credits into AlsoPerformsOn. It
            // then runs the general pass; groups are never in CreditedOn, so their other
            // performance credits land in AlsoPerformsOn as well.
            void ComputeGroupAlsoPerformsOn()
                {
                WriteDebug("[client/albumcredits] computing also-performs-on for Group");

                // Groups among the main performers
                foreach (var performer in _album.MainPerformers)
                    {
                    if (!performer.IsNameOnly && !performer.IsVariousArtists && groups.Contains(performer))
                        Accumulate(AlsoPerformsOn, new Credit() { Performer = performer, Role = "Primary Artist", Type = CreditType.MainPerformer }); // Primary Artist
                    }

                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
                    {
                    if (groups.Contains(credit.Performer))
                        Accumulate(AlsoPerformsOn, credit, track);
                    }

                ComputeAlsoPerformsOn();
                }

            // Routes every performance-type credit. Performers already in CreditedOn get the extra
            // roles and tracks merged there, and everyone else goes to AlsoPerformsOn. No new
            // CreditedOn entries are made here, so CreditedOn membership cannot change during the
            // loop and all of one performer's credits go to the same list. This pass must run
            // after a credited-on pass.
            void ComputeAlsoPerformsOn()
                {
                WriteDebug("[client/albumcredits] computing also-performs-on");
                foreach (var (credit, track) in GetCredits(CreditType.MainPerformer, CreditType.Ensemble, CreditType.Conductor, CreditType.Performer))
                    {
                    if (CreditedOn.Any(x => x.Performer == credit.Performer))
                        Accumulate(CreditedOn, credit, track);
                    else
                        Accumulate(AlsoPerformsOn, credit, track);
                    }
                }
            #endregion


            #region Composers
            // Keeps the composer list only when at least one composer ranks below 0.3. Example:
            // ranks 0.9 and 0.1 keep both entries, while ranks 0.9 and 0.6 leave the list empty.
            // NaN ranks do not count as below, and an album without composer credits ends empty.
            void ComputeClassicalComposers()
                {
                WriteDebug("[client/albumcredits] computing composers for Classical album");

                bool details_missing = false;
                foreach (var (credit, track) in GetCredits(CreditType.Composer))
                    {
                    if (ComposerPowerRank(credit.Performer) < NotabilityThreshold)
                        details_missing = true;

                    Accumulate(Composers, credit, track);
                    }

                if (!details_missing)
                    Composers.Clear();
                }

            // Non-classical albums list every composer credit, unfiltered.
            void ComputeComposers()
                {
                WriteDebug("[client/albumcredits] computing composers for non-Classical album");
                foreach (var (credit, track) in GetCredits(CreditType.Composer))
                    Accumulate(Composers, credit, track);
                }
            #endregion

            #region Production

            // Every production credit, unfiltered. These entries are separate objects from any in
            // CreditedOn, so the cleanup after the switch leaves them intact.
            void ComputeProduction()
                {
                WriteDebug("[client/albumcredits] computing production credits");
                foreach (var (credit, track) in GetCredits(CreditType.Production))
                        Accumulate(Production, credit, track);
                }
            #endregion

            // Each branch runs its credited-on pass first, because the also-performs-on pass
            // checks CreditedOn membership.
            switch(albumtype)
                {
                case AlbumType.Jazz:
                    ComputeJazzCreditedOn();
                    ComputeAlsoPerformsOn();
                    ComputeComposers();
                    ComputeProduction();
                    break;

                case AlbumType.Classical:
                    ComputeClassicalCreditedOn();
                    ComputeAlsoPerformsOn();
                    ComputeClassicalComposers();
                    ComputeProduction();
                    break;

                case AlbumType.Compilation:
                    ComputeCompilationCreditedOn();
                    ComputeAlsoPerformsOn();
                    ComputeComposers();
                    ComputeProduction();
                    break;

                case AlbumType.Group:
                    ComputeGroupCreditedOn();
                    ComputeGroupAlsoPerformsOn();
                    ComputeComposers();
                    ComputeProduction();
                    break;

                case AlbumType.Individual:
                    ComputeIndividualCreditedOn();
                    ComputeAlsoPerformsOn();
                    ComputeComposers();
                    ComputeProduction();
                    break;
                }
            
            // Producers admitted to CreditedOn by notability lose the Production type and their
            // production roles there, but keep their own entry in Production.
            foreach (var entry in CreditedOn)
                {
                if (entry.Types.Count > 0 && entry.Types.Contains("Production"))
                    {
                    entry.Types.Remove("Production");
                    entry.ProductionRoles.Clear();
                    }
                }

            #region Post Dedupe

            // Generic labels that are dropped when an entry also has a more specific performance
            // role.
            string[] GenericPrimaryArtistStrings = new string[] { "Primary Artist", "Guest Artist", "Featured Artist", "Main Personnel", "Member of Main Personnel", "Member of Attributed Artist", "Group Member" };

            // Example: PerformanceRoles of Primary Artist and Saxophone becomes just Saxophone,
            // while Primary Artist alone is kept because nothing more specific remains. Matches
            // are exact and case-sensitive.
            foreach (var i in CreditedOn.Concat(AlsoPerformsOn).Concat(Composers).Concat(Production))
                {
                var count = i.PerformanceRoles.Where(x => GenericPrimaryArtistStrings.Contains(x)).Count();
                var count2 = i.PerformanceRoles.Where(x => !GenericPrimaryArtistStrings.Contains(x)).Count();
                if (count2 > 0 && count > 0)
                    i.PerformanceRoles.RemoveAll(x => GenericPrimaryArtistStrings.Contains(x));
                }

            // Roles receives the performance roles first, then composer roles, then production
            // roles, after the generic labels were removed.
            foreach (var i in CreditedOn.Concat(AlsoPerformsOn).Concat(Composers).Concat(Production))
                i.Roles.Replace(i.PerformanceRoles.Concat(i.ComposerRoles).Concat(i.ProductionRoles));
            #endregion


            // CreditedOn is not sorted here; it keeps the order its pass built.
            AlsoPerformsOn.Sort(CreditSortOrderWithImages);
            Composers.Sort(CreditSortOrderWithImages);
            Production.Sort(CreditSortOrderWithImages);
            }

        /// <summary>
        /// Sorts by popularity descending with null treated as zero, then by the mobile sort key
        /// ascending, then by PerformerId as the final tie-break. Example: popularity 50 against 20
        /// compares as 1, negated to -1, so the 50 entry sorts first.
        /// </summary>
        int CreditSortOrder(CreditSummary x, CreditSummary y)
            {
            int rv = x.Performer.PerformerPopularity.GetValueOrDefault().CompareTo(y.Performer.PerformerPopularity.GetValueOrDefault()) * -1;
            if (rv != 0)
                return rv;

            var xname = x.Performer.PerformerSortKeyForMobile(_cx, _settings);
            var yname = y.Performer.PerformerSortKeyForMobile(_cx, _settings);

            rv = xname.CompareTo(yname);

            if (rv != 0)
                return rv;

            rv = x.Performer.PerformerId.CompareTo(y.Performer.PerformerId);
            return rv;
            }

        //
        // Sort with images first even if they have lower popularity.
        //
        int CreditSortOrderWithImages(CreditSummary x, CreditSummary y)
            {
            // An entry whose performer reports images sorts before one whose performer does not.
            // When both or neither do, CreditSortOrder decides.
            if (x.Performer.HasImagesFalseNegativesOk() && !y.Performer.HasImagesFalseNegativesOk())
                return -1;
            if (!x.Performer.HasImagesFalseNegativesOk() && y.Performer.HasImagesFalseNegativesOk())
                return 1;
            return CreditSortOrder(x, y);
            }

        #endregion
        };

    #endregion

    #endregion
    }
