/*
 * Adds display properties to WorkLite: composition date strings, a classical-work flag, an image,
 * and favorite or ban state for the current profile. Favorite and ban changes are optimistic. A
 * setter stores the requested state in a per-work, per-profile overlay tagged with a sequence
 * number, notifies listeners, then sends the change through FavoriteOrBan. The reply clears the
 * overlay only if no later request replaced it. Until then, the getters read the overlay instead
 * of the work's stored IsFavorite and IsBanned values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Client.Models
{
    [Zendazo.Extension(typeof(Zalsabex.Broker.Api.WorkLite))]
    [Zendazo.ExposeProperty("composers", "Composers")]
    [Zendazo.ExposeProperty("sort_key", "SortKey")]
    [Zendazo.ExposeProperty("title", "Title")]
    [Zendazo.ExposeProperty("period", "Period")]
    [Zendazo.ExposeProperty("instrumentation", "Instrumentation")]
    [Zendazo.ExposeProperty("composition_start_date", "CompositionStartDate")]
    [Zendazo.ExposeProperty("composition_end_date", "CompositionEndDate")]
    [Zendazo.ExposeProperty("description", "Description")]
    [Zendazo.ExposeProperty("images", "Images")]
    [Zendazo.ExposeProperty("is_work_interesting", "IsWorkInteresting")]
    [Zendazo.ExposeProperty("performance_count", "PerformanceCount")]
    [Zendazo.ExposeProperty("performance_count_including_hidden", "PerformanceCountIncludingHidden")]
    [Zendazo.ExposeProperty("is_export_supported", "IsExportSupported")]
    [Zendazo.ExposeProperty("catalog_numbers", "CatalogNumbers")]
    [Zendazo.ExposeProperty("has_work_level_metadata", "HasWorkLevelMetadata")]
    [Zendazo.ExposeProperty("length_seconds", "LengthSeconds")]
    [Zendazo.ExposeProperty("form", "Form")]
    [Zendazo.ExposeProperty("tags", "Tags")]
    [Zendazo.ExposeProperty("popularity", "Popularity")]
    [Zendazo.ExposeProperty("zalsabex_work_id", "ZalsabexWorkId")]
    public static class brooexposure_BROKERWorkLite
    {
        // has_content
        public static bool property_get_has_content(WorkLite w)
        {
            return DetailsUtil.IsWorkInteresting(w);
        }

        // is_classical_work
        public static bool property_get_is_classical_work(WorkLite w)
        {
            // False when the work has no composers.
            return w.Composers.Any(x => x.IsClassicalComposer);
        }

        // date
        public static string property_get_date(WorkLite work)
        {
            // Equal start and end dates, or only one of them, yield a single date. Two different
            // dates are joined with " - ", and no dates give null.
            if (work.CompositionStartDate != null && work.CompositionEndDate != null && work.CompositionStartDate == work.CompositionEndDate)
                return work.CompositionStartDate.ToWordShortMonthString();
            if (work.CompositionStartDate != null && work.CompositionEndDate == null)
                return work.CompositionStartDate.ToWordShortMonthString();
            if (work.CompositionStartDate == null && work.CompositionEndDate != null)
                return work.CompositionEndDate.ToWordShortMonthString();
            if (work.CompositionStartDate == null && work.CompositionEndDate == null)
                return null;
            return work.CompositionStartDate.ToWordShortMonthString() + " - " + work.CompositionEndDate.ToWordShortMonthString();
        }

        // composition_year
        public static string property_get_composition_year(WorkLite work)
        {
            // Prefers the end year, so a start of 1805 and an end of 1808 give "1808".
            if (work.CompositionEndDate != null)
                return work.CompositionEndDate.Year.ToString();
            if (work.CompositionStartDate != null)
                return work.CompositionStartDate.Year.ToString();
            return null;
        }

        // composition_dates
        public static string property_get_composition_dates(WorkLite work)
        {
            string x = null;
            string y = null;
            if (work.CompositionStartDate != null)
            {
                x = work.CompositionStartDate.Year.ToString();
            }
            if (work.CompositionEndDate != null)
            {
                y = work.CompositionEndDate.Year.ToString();
            }
            if (x == null && y == null)
            {
                return null;
            }
            // Two dates in the same year collapse to one, such as "1805", while years 1805 and
            // 1808 give "1805 - 1808".
            if (x == y)
            {
                return x;
            }
            return x + " - " + y;
        }

        /// <summary>
        /// Per-work map from a profile to a pending state and the sequence number of the request
        /// that set it. The factory supplies an empty map for a work.
        /// </summary>
        static AttachedProperty<Zalsabex.Broker.Api.WorkLite, Dictionary<Zalsabex.Broker.Api.Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty = new AttachedProperty<Zalsabex.Broker.Api.WorkLite, Dictionary<Zalsabex.Broker.Api.Profile, Tuple<FavoriteBanState, int>>>(p =>
        {
            return new Dictionary<Zalsabex.Broker.Api.Profile, Tuple<FavoriteBanState, int>>();
        });
        /// <summary>
        /// One counter is shared by all works and both setters, so each request gets a larger
        /// number than any before it.
        /// </summary>
        static int _favban_seq = 0;
        public static void method_set_is_favorite(Zalsabex.Broker.Api.WorkLite o, bool value, Action<string> cb)
        {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var val = value ? FavoriteBanState.Favorite : FavoriteBanState.None;
            var seq = ++_favban_seq;
            // Favorite and ban share one overlay entry per profile, so a ban request replaces a
            // pending favorite and the reverse.
            dict[profile] = Tuple.Create(val, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, val, r =>
            {
                // A reply whose sequence no longer matches belongs to a superseded request and is
                // dropped without calling cb. For example, favorite (seq 5) then unfavorite (seq
                // 6): reply 5 sees 6 and returns, and reply 6 clears the overlay and reports its
                // status.
                if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                    return;
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb((string)r.Status);
            });
        }

        public static void method_set_is_banned(Zalsabex.Broker.Api.WorkLite o, bool value, Action<string> cb)
        {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            // Setting false sends None, so while that request is pending both is_favorite and
            // is_banned read false.
            var val = value ? FavoriteBanState.Ban : FavoriteBanState.None;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create(val, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, val, r =>
            {
                if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                    return;
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb((string)r.Status);
            });
        }

        public static bool property_get_is_favorite(Zalsabex.Broker.Api.WorkLite o)
        {
            // Returns false without a broker or a profile. Otherwise a pending overlay state takes
            // precedence over the stored per-profile flag.
            if (RootBase.Instance.Broker == null)
                return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null)
                return false;
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            Tuple<FavoriteBanState, int> val;
            if (dict.TryGetValue(profile, out val))
            {
                return val.Item1 == FavoriteBanState.Favorite;
            }
            return o.IsFavorite[profile];
        }

        public static bool property_get_is_banned(Zalsabex.Broker.Api.WorkLite o)
        {
            if (RootBase.Instance.Broker == null)
                return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null)
                return false;
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            Tuple<FavoriteBanState, int> val;
            if (dict.TryGetValue(profile, out val))
            {
                return val.Item1 == FavoriteBanState.Ban;
            }
            return o.IsBanned[profile];
        }

        public static QuameRio.ImageSpec property_get_image(Zalsabex.Broker.Api.WorkLite o)
        {
            // Null or empty Images fall back to the generic image for the work; otherwise only the
            // first image is used.
            if (o.Images == null || o.Images.Count == 0)
            {
                return RootBase.Instance.GenericImages.Get(o).GetImageSpec();
            }
            return RootBase.Instance.ImageHelper.GetImageSpec(o.Images[0], 256, null);
        }
    }
}
