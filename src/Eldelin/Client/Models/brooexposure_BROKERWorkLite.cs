/*
 * Exposes a work's fields as named properties and adds derived ones: content and classical flags,
 * formatted composition dates, an image spec, and per-profile favorite and ban state. Setting
 * favorite or ban writes an optimistic overlay entry for the current profile and notifies the root
 * so views update at once. It then asks the broker to store the change. While an overlay entry
 * exists it wins over the work's own flags. A shared sequence counter lets only the latest request
 * for a profile clear that entry and report back.
 */
using QuameRio;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Eldelin.Client.Models
{
    [Extension(typeof(WorkLite))]
    [ExposeProperty(name: "composers", field: nameof(WorkLite.Composers))]
    [ExposeProperty(name: "sort_key", field: nameof(WorkLite.SortKey))]
    [ExposeProperty(name: "title", field: nameof(WorkLite.Title))]
    [ExposeProperty(name: "period", field: nameof(WorkLite.Period))]
    [ExposeProperty(name: "instrumentation", field: nameof(WorkLite.Instrumentation))]
    [ExposeProperty(name: "composition_start_date", field: nameof(WorkLite.CompositionStartDate))]
    [ExposeProperty(name: "composition_end_date", field: nameof(WorkLite.CompositionEndDate))]
    [ExposeProperty(name: "description", field: nameof(WorkLite.Description))]
    [ExposeProperty(name: "images", field: nameof(WorkLite.Images))]
    [ExposeProperty(name: "is_work_interesting", field: nameof(WorkLite.IsWorkInteresting))]
    [ExposeProperty(name: "performance_count", field: nameof(WorkLite.PerformanceCount))]
    [ExposeProperty(name: "performance_count_including_hidden", field: nameof(WorkLite.PerformanceCountIncludingHidden))]
    [ExposeProperty(name: "is_export_supported", field: nameof(WorkLite.IsExportSupported))]
    [ExposeProperty(name: "catalog_numbers", field: nameof(WorkLite.CatalogNumbers))]
    [ExposeProperty(name: "has_work_level_metadata", field: nameof(WorkLite.HasWorkLevelMetadata))]
    [ExposeProperty(name: "length_seconds", field: nameof(WorkLite.LengthSeconds))]
    [ExposeProperty(name: "form", field: nameof(WorkLite.Form))]
    [ExposeProperty(name: "tags", field: nameof(WorkLite.Tags))]
    [ExposeProperty(name: "popularity", field: nameof(WorkLite.Popularity))]
    public static class brooexposure_BROKERWorkLite
    {
        // Shared by every work and by both setters. Each request takes the next value so a reply
        // can tell whether it is still the newest request.
        static int _favban_seq;
        // Each work gets its own dictionary, created on first access, that maps a profile to its
        // pending state and the sequence number of that request.
        static AttachedProperty<WorkLite,Dictionary<Profile,Tuple<FavoriteBanState,int>>> FavoriteOrBanOverlayProperty = new AttachedProperty<WorkLite,Dictionary<Profile,Tuple<FavoriteBanState,int>>>(p => new Dictionary<Profile, Tuple<FavoriteBanState, int>>());

        public static bool property_get_has_content(WorkLite w)
        {
            return DetailsUtil.IsWorkInteresting(w);
        }
        public static bool property_get_is_classical_work(WorkLite w)
        {
            // A work with no composers gives false.
            return w.Composers.Any(x => x.IsClassicalComposer);
        }
        public static string property_get_date(WorkLite work)
        {
            // If the two dates compare equal, or only one date is present, the result is a single
            // date. If both are null the result is null. Otherwise the two dates are joined with "
            // - ".
            if (work.CompositionStartDate != null
                && work.CompositionEndDate != null
                && work.CompositionStartDate == work.CompositionEndDate)
            {
                return work.CompositionStartDate.ToWordShortMonthString();
            } else if (work.CompositionStartDate != null && work.CompositionEndDate == null) {
                return work.CompositionStartDate.ToWordShortMonthString();
            } else if (work.CompositionStartDate == null && work.CompositionEndDate != null) {
                return work.CompositionEndDate.ToWordShortMonthString();
            } else if (work.CompositionStartDate == null && work.CompositionEndDate == null) {
                return null;
            }

            return work.CompositionStartDate.ToWordShortMonthString() + " - " + work.CompositionEndDate.ToWordShortMonthString();
        }

        public static string property_get_composition_year(WorkLite work)
        {
            // The end year is preferred: start 1804 with end 1808 gives "1808".
            if (work.CompositionEndDate != null)
            {
                return work.CompositionEndDate.Year.ToString();
            }
            else if (work.CompositionStartDate != null)
            {
                return work.CompositionStartDate.Year.ToString();
            }

            return null;
        }
        public static string property_get_composition_dates(WorkLite work)
        {
            string from = null;
            string to = null;
            if (work.CompositionStartDate != null)
            {
                from = work.CompositionStartDate.Year.ToString();
            }
            if (work.CompositionEndDate != null)
            {
                to = work.CompositionEndDate.Year.ToString();
            }

            // With start 1804 and end 1808 the result is "1804 - 1808". Equal years give "1808".
            // Start only gives "1804 - ", because to is null. End only gives " - 1808".
            if (from == null && to == null)
            return null;

            if (from == to)
                return from;
            
            return from + " - " + to;
        }

public static void method_set_is_favorite(WorkLite o, bool value, System.Action<string> cb)
{
    var root = RootBase.Instance;
    Profile profile = root.Broker.Accounts.Account.GetCurrentProfile();
    var dict = FavoriteOrBanOverlayProperty.Get(o);
    // True stores Loved and false stores None. The overlay is written and NotifyChanged raised
    // before the broker call, so the getters show the new state immediately.
    FavoriteBanState state = value ? FavoriteBanState.Loved : FavoriteBanState.None;
    int seq = ++_favban_seq;
    dict[profile] = new Tuple<FavoriteBanState, int>(state, seq);
    root.NotifyChanged(o);
    root.Broker.Library.FavoriteOrBan (profile.ProfileId, o, state, res => {
        // A newer set for this profile changes the stored sequence number, so this reply returns
        // without clearing the overlay or calling cb. A failed reply still removes the overlay,
        // and the work's own flag shows again.
        Tuple<FavoriteBanState,int> cur; if (!dict.TryGetValue (profile, out cur) || cur.Item2 != seq) return;
        dict.Remove (profile);
        root.NotifyChanged (o);
        cb (res.Status);
    });
}

public static void method_set_is_banned(WorkLite o, bool value, System.Action<string> cb)
{
    var root = RootBase.Instance;
    Profile profile = root.Broker.Accounts.Account.GetCurrentProfile();
    var dict = FavoriteOrBanOverlayProperty.Get(o);
    // Uses the same dictionary and the same counter as the favorite setter, so a ban request
    // replaces a pending favorite request for that profile, and the reverse.
    FavoriteBanState state = value ? FavoriteBanState.Hated : FavoriteBanState.None;
    int seq = ++_favban_seq;
    dict[profile] = new Tuple<FavoriteBanState, int>(state, seq);
    root.NotifyChanged(o);
    root.Broker.Library.FavoriteOrBan (profile.ProfileId, o, state, res => {
        Tuple<FavoriteBanState,int> cur; if (!dict.TryGetValue (profile, out cur) || cur.Item2 != seq) return;
        dict.Remove (profile);
        root.NotifyChanged (o);
        cb (res.Status);
    });
}

public static bool property_get_is_favorite(WorkLite o)
{
    // Returns false when there is no broker or no current profile. A pending entry wins over the
    // work's flag, so a pending ban reads as not favorite.
    if (RootBase.Instance.Broker == null) return false;
    var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
    if (profile == null) return false;
    Tuple<FavoriteBanState,int> state;
    if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue (profile,out state))
        return state.Item1 == FavoriteBanState.Loved;
    return o.IsFavorite[profile];
}

public static bool property_get_is_banned(WorkLite o)
{
    // Mirrors the favorite getter: a pending Loved entry reads as not banned.
    if (RootBase.Instance.Broker == null) return false;
    var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
    if (profile == null) return false;
    Tuple<FavoriteBanState,int> state;
    if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue (profile,out state))
        return state.Item1 == FavoriteBanState.Hated;
    return o.IsBanned[profile];
}

        public static ImageSpec property_get_image(WorkLite o)
        {
            // A work with no images falls back to a generic image. Otherwise the first image is
            // passed to the image helper with 256.
            if (o.Images == null || o.Images.Count == 0)
                return RootBase.Instance.GenericImages.Get (o).GetImageSpec();

            return RootBase.Instance.ImageHelper.GetImageSpec(o.Images[0], 256);
        }

    }
}
