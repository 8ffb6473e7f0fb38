/*
 * Groups a set of credits for display in three ways: by performer, by musical role and by
 * production role. It also keeps the raw list, which is used to judge whether the credits add
 * anything beyond what a given track already shows. Each grouping deduplicates the input, sorts it
 * and walks it once. It opens a new entry the first time a key is seen and appends to that entry's
 * list afterwards.
 */
using Base;
using Zendazo;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models
{
    public class Credits
    {
        public Credits(IEnumerable<Credit> v)
        {
            MusicalByRole = new();
            ProductionByRole = new();
            AllByPerformer = new();

            // Maps each performer to the same Roles list stored in its AllByPerformer entry, so
            // roles appended here also show up in that entry. Lookups depend on PerformerLite
            // equality.
            var d = new Dictionary<PerformerLite, List<string>>();

            // Sorted by the sort key of the localised performer name, then by type, then by role.
            // AllByPerformer therefore comes out in name order, with each performer's roles in
            // type-then-role order.
            foreach (var c in v.Distinct().OrderBy(x => Zalsabex.KeyNameHelper.DefaultSortKey(RootBase.Instance.Localization.GetLocalizedPerformerName(x.Performer), false)).ThenBy(x => x.Type).ThenBy(x => x.Role))
            {
                if (!d.TryGetValue(c.Performer, out var l))
                {
                    l = new() { c.Role };
                    d[c.Performer] = l;
                    AllByPerformer.Add(new() { Performer = c.Performer, Roles = l });
                }
                else
                {
                    l.Add(c.Role);
                }
            }

            // Keyed by the role string alone, so the same role under two credit types shares one
            // entry. For example, Piano credits for A and B give one CreditByRole Piano holding A
            // and then B.
            var d2 = new Dictionary<string,List<PerformerLite>>();
            foreach (var c in v.Distinct().Where(c=> c.Type != CreditType.Production && c.Type != CreditType.Unknown).OrderBy(x => x.Type).ThenBy(x => x.Role).ThenBy(x => x.Performer.Name))
            {
                if (!d2.TryGetValue(c.Role, out var l))
                {
                    l = new() { c.Performer };
                    d2[c.Role] = l;
                    MusicalByRole.Add(new() { Performers = l, Role = c.Role });
                }
                else
                {
                    l.Add(c.Performer);
                }
            }

            // Clearing empties only the dictionary; the lists already handed to MusicalByRole
            // entries stay intact.
            d2.Clear();
            // Takes Production and Unknown credits, the complement of the musical filter, so each
            // distinct credit lands in exactly one of the two role groupings.
            foreach (var c in v.Distinct().Where(c => c.Type == CreditType.Production || c.Type == CreditType.Unknown).OrderBy(x => x.Type).ThenBy(x => x.Role).ThenBy(x => x.Performer.Name))
            {
                if (!d2.TryGetValue(c.Role, out var l))
                {
                    l = new() { c.Performer };
                    d2[c.Role] = l;
                    ProductionByRole.Add(new() { Performers = l, Role = c.Role });
                }
                else
                {
                    l.Add(c.Performer);
                }
            }

            _credits = v.ToList();
        }

        /// <summary>
        /// Leaves every list, and the raw credit list, null.
        /// </summary>
        public Credits()
        {
        }

        public bool IsInterestingWithRespectToTrack(TrackLite track)
        {
            if (track == null)
            {
                return false;
            }

            // True when any album genre is Classical, Vocal or Jazz; only then do ensemble credits
            // count as shown on the track.
            bool albumIsClassical = track.Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");

            // a holds every (role, name) pair not yet accounted for by the track; a2 holds every
            // credited name.
            var a = _credits.Select(x => (x.Role, x.Performer.Name)).ToSet();

            var a2 = a.Select(x => x.Item2).Distinct().ToSet();

            var b = new HashSet<string>();

            foreach (var c in track.Credits)
            {
                if (c.Type == CreditType.Performer || c.Type == CreditType.Composer || c.Type == CreditType.Arranger)
                {
                    b.Add(c.Performer.Name);
                    a.Remove((c.Role,c.Performer.Name));
                }

                if (c.Type == CreditType.Ensemble && albumIsClassical)
                {
                    b.Add(c.Performer.Name);
                    a.Remove((c.Role, c.Performer.Name));
                }
            }
            
            foreach (var c in track.Album.MainPerformers)
            {
                /* explicitly, if they're "primary artist" AND something else they're still a primary artist, not useful. */
                a.Remove(("Primary Artist", c.Name));
                a.Remove(("Main Performer", c.Name));
                b.Add(c.Name);
            }

            // If every credited name already appears on the track, the credits offer nothing new.
            // For example, credits (Producer, X) and (Piano, Y), on a track that credits Y as a
            // Piano performer, leave X outside b and (Producer, X) in a, so the result is true.
            if (!a2.Except(b).Any())
            {
                return false;
            }

            return a.Count > 0;
        }

        public List<CreditByRole> MusicalByRole { get; set; }
        public List<CreditByRole> ProductionByRole { get; set; }

        private List<Credit> _credits;        
        public List<CreditByPerformer> AllByPerformer { get; set; }
    }

    public class CreditByRole
    {
        public CreditByRole()
        {
            Performers = new();
        }

        public string Role { get; set; }
        public List<PerformerLite> Performers { get; set; }
    }

    public class CreditByPerformer
    {
        public CreditByPerformer()
        {
            Roles = new();
        }
        public PerformerLite Performer { get; set; }
        public List<string> Roles { get; set; }
    }
}
