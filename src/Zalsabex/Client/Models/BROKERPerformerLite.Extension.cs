/*
 * Extends lite performers with classification flags, merged tags, display initials and per-profile
 * favourite, ban and listen-later state. The favourite and ban setters write an optimistic overlay
 * into a per-performer dictionary keyed by profile and notify the UI at once. The getters read
 * that overlay before the performer's own data, so the UI shows the requested state before the
 * broker answers. A shared sequence counter makes sure only the most recent request's reply clears
 * the overlay. Names and initials come from the localization service, so they follow the current
 * language.
 */
namespace Zalsabex.Client.Models
{
    using Base;
    using Broker.Api;
    using Zendazo;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Extension(typeof(PerformerLite))]
    [ExposeProperty("description", "Description")]
    [ExposeProperty("sort_key", "SortKey")]
    [ExposeProperty("last_first_sort_key", "LastFirstSortKey")]
    [ExposeProperty("work_count", "WorkCount")]
    [ExposeProperty("main_album_count", "MainPerformerAlbumCount")]
    [ExposeProperty("main_album_count_including_hidden", "MainPerformerAlbumCountIncludingHidden")]
    [ExposeProperty("is_unknown_composer", "IsUnknownComposer")]
    [ExposeProperty("is_name_only", "IsNameOnly")]
    [ExposeProperty("is_classical_composer", "IsClassicalComposer")]
    [ExposeProperty("is_export_supported", "IsExportSupported")]
    [ExposeProperty("is_composer_export_supported", "IsComposerExportSupported")]
    [ExposeProperty("is_performer_interesting", "IsPerformerInteresting")]
    [ExposeProperty("is_production_interesting", "IsProductionInteresting")]
    [ExposeProperty("is_composer_interesting", "IsComposerInteresting")]
    [ExposeProperty("is_various_artists", "IsVariousArtists")]
    [ExposeProperty("performer_tags", "PerformerTags")]
    [ExposeProperty("composer_tags", "ComposerTags")]
    [ExposeProperty("performer_popularity", "PerformerPopularity")]
    [ExposeProperty("composer_popularity", "ComposerPopularity")]
    [ExposeProperty("classicalness", "Classicalness")]
    [ExposeProperty("birth_place", "BirthPlace")]
    [ExposeProperty("death_place", "DeathPlace")]
    [ExposeProperty("birth_date", "BirthDate")]
    [ExposeProperty("death_date", "DeathDate")]
    [ExposeProperty("is_identified", "IsIdentified")]
    [ExposeProperty("zalsabex_performer_id", "ZalsabexPerformerId")]
    public static class brooexposure_BROKERPerformerLite
    {
        public static bool property_get_is_classical(PerformerLite o)
        {
            // True when either the performer score passes its threshold or the broker marks the
            // performer as a classical composer.
            return property_get_is_classical_performer(o) || o.IsClassicalComposer;
        }

        public static bool property_get_is_classical_performer(PerformerLite o)
        {
            // A missing Classicalness counts as 0, so only a known score of 0.65 or more
            // qualifies.
            return o.Classicalness.GetValueOrDefault() >= 0.65;
        }

        public static bool property_get_has_avatar_false_negatives_ok(PerformerLite o)
        {
            return o.AvatarCount.GetValueOrDefault() > 0;
        }

        public static bool property_get_has_photo_false_negatives_ok(PerformerLite o)
        {
            return o.PhotoCount.GetValueOrDefault() > 0;
        }

        public static bool property_get_has_image(PerformerLite o)
        {
            // Unlike the two getters above, nulls are not defaulted here. If either count is null
            // the sum is null and the comparison yields false, so PhotoCount 3 with AvatarCount
            // null reports no image.
            return o.PhotoCount + o.AvatarCount > 0;
        }

        // Merges performer tags and then composer tags, keeping the first tag seen for each name.
        // When both lists hold a tag with the same name, the performer's entry wins and the order
        // of first appearance is kept.
        public static List<TagLite> property_get_tags(PerformerLite o)
        {
            var nameset = new HashSet<string>();
            var tags = new List<TagLite>();
            foreach (var tag in o.PerformerTags)
            {
                if (nameset.Add(tag.Name))
                {
                    tags.Add(tag);
                }
            }
            foreach (var tag in o.ComposerTags)
            {
                if (nameset.Add(tag.Name))
                {
                    tags.Add(tag);
                }
            }
            return tags;
        }

        public static object property_get_avatar(PerformerLite o)
        {
            return o.Avatar;
        }

        public static object property_get_photo(PerformerLite o)
        {
            return o.Photo;
        }

        public static object property_get_imageobj(PerformerLite o)
        {
            // someone's using property_get_imageobj. Check your EDL.
            Base.Log.WriteError("someone got performerimageobj for " + o.Name + ". This is a bug in the UI.");
            return null;
        }

        public static object property_get_image(PerformerLite o)
        {
            // someone's using property_get_image. Check your EDL.
            Base.Log.WriteError("someone got performerimage for " + o.Name + ". This is a bug in the UI.");
            return null;
        }

        public static int constmethod_get_favorite_count(PerformerLite o, global::Zalsabex.Broker.Api.Profile profile)
        {
            return o.FavoriteCount[profile];
        }

        public static int constmethod_get_play_count(PerformerLite o, global::Zalsabex.Broker.Api.Profile profile)
        {
            return o.PlayInfo[profile].PlayCount;
        }

        public static string property_get_name(PerformerLite p)
        {
            return RootBase.Instance.Localization.GetLocalizedPerformerName(p);
        }

        public static string property_get_native_name(PerformerLite p)
        {
            return RootBase.Instance.Localization.GetNativePerformerName(p);
        }

        public static string property_get_filter_key(PerformerLite p)
        {
            return RootBase.Instance.Localization.GetPerformerFilterKey(p);
        }

        public static string property_get_smart_split_name(PerformerLite p)
        {
            return SmartSplitHelper.Split(RootBase.Instance.Localization.GetLocalizedPerformerName(p), SmartSplitFlavor.PerformerName);
        }

        // bab upper-cases the name before it is split, so these filler words are matched in upper
        // case.
        static readonly string[] BannedWords = { "OF", "THE", "TO", "FROM", "A" };

        static readonly char[] _space = new[] { ' ' };

        public static string property_get_initials(PerformerLite p)
        {
            // Example: "The Beatles" becomes "THE BEATLES" after bab. The split gives two words,
            // and filtering drops THE, leaving BEATLES.
            var s = RootBase.Instance.Localization.GetLocalizedPerformerName(p);
            s = bab(s);
            if (string.IsNullOrEmpty(s))
                return Finish("emptyname", "");
            var words = s.Split(_space, System.StringSplitOptions.RemoveEmptyEntries);
            var filtered = words.Where(x => !BannedWords.Contains(x)).ToArray();
            // Finish always returns its second argument as the result; the first argument only
            // labels which branch produced it.
            string Finish(string approach, string s)
            {
                return s;
            }

            // When a two-word name loses exactly one word to the filter, both words are kept, so
            // "The Beatles" yields "TB" rather than "BS". Longer names keep the filtered list, and
            // if every word is a filler word the result is empty.
            var finalwords = (filtered.Length == 1 && words.Length == 2) ? words : filtered;

            if (finalwords.Length == 0)
                return Finish("0words", "");
            if (finalwords.Length == 1)
            {
                var word = finalwords[0];
                if (word.Length == 1)
                {
                    return Finish("1wordsinglechar", $"{word.FirstOrDefault()}");
                }
                else if (word.Length > 1 && char.IsDigit(word[0]))
                {
                    // A single word that starts with a digit keeps its first two characters, so
                    // "2PAC" gives "2P".
                    return Finish("1worddigitcase", word.Substring(0, 2));
                }
                else if (word.Length > 0)
                {
                    // Other single words use their first and last characters, so "PRINCE" gives
                    // "PE".
                    return Finish("1wordfirstlastchar", $"{word.First()}{word.Last()}");
                }
                else
                {
                    return Finish("emptyword", "");
                }
            }
            else
            {
                // Uses the first letters of the first and last remaining words. For example, "BOB
                // MARLEY AND WAILERS" gives "BW", because AND is not a filler word.
                return Finish("generic", $"{finalwords.First().FirstOrDefault()}{finalwords.Last().FirstOrDefault()}");
            }

        }

        // Normalizes a name for initials. It drops apostrophes, turns punctuation into spaces
        // unless puncok is set, collapses each run of whitespace to one space and upper-cases the
        // rest with the invariant culture. Example: "Guns N' Roses!" becomes "GUNS N ROSES".
        internal static string bab(string s, bool puncok = false)
        {
            var sb = new System.Text.StringBuilder();
            bool lastwasspace = false;
            var trimmed = s.Trim();
            for (int i = 0; i < trimmed.Length; i++)
            {
                var ch = trimmed[i];
                if (ch == '\'')
                    continue;
                if (!puncok && char.IsPunctuation(ch))
                    ch = ' ';
                if (char.IsWhiteSpace(ch))
                {
                    if (!lastwasspace)
                        sb.Append(' ');
                    lastwasspace = true;
                }
                else
                {
                    sb.Append(char.ToUpperInvariant(ch));
                    lastwasspace = false;
                }
            }
            // The retry with punctuation kept runs only when nothing was appended, which means the
            // trimmed text was empty or all apostrophes. A name made only of punctuation such as
            // "!!!" appends a single space, and Trim turns that into "".
            if (sb.Length > 0)
                return sb.ToString().Trim();
            if (!puncok)
                return bab(s, true);
            return string.Empty;
        }

        public static bool property_get_is_favorite(PerformerLite o)
        {
            // A pending overlay entry for the current profile overrides the broker's value. An
            // overlay of Ban or None therefore reads as not favourite even if the broker still
            // says favourite.
            if (RootBase.Instance.Broker == null) return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) return false;
            System.Tuple<FavoriteBanState, int> overlay;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out overlay))
                return overlay.Item1 == FavoriteBanState.Favorite;
            return o.IsFavorite[profile];
        }

        public static bool property_get_is_banned(PerformerLite o)
        {
            if (RootBase.Instance.Broker == null) return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) return false;
            System.Tuple<FavoriteBanState, int> overlay;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out overlay))
                return overlay.Item1 == FavoriteBanState.Ban;
            return o.IsBanned[profile];
        }

        public static bool property_get_is_listen_later(PerformerLite o)
        {
            if (RootBase.Instance.Broker == null) return false;
            if (!RootBase.Instance.Broker.Library.SupportsListenLater) return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) return false;
            return o.IsListenLater[profile];
        }

        public static bool property_get_is_discovery_strip_hidden(PerformerLite o)
        {
            if (RootBase.Instance.Broker == null) return false;
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            if (profile == null) return false;
            // A null IsDiscoveryStripHidden collection reads as not hidden.
            return o.IsDiscoveryStripHidden?[profile] ?? false;
        }

        public static bool property_get_is_classical_composer_only(PerformerLite o)
        {
            if (!o.IsClassicalComposer)
                return false;
            // Missing scores count as 0. A classical composer qualifies only if the highest of the
            // four other roles is below 0.2, so a Conductorness of 0.3 rules the performer out.
            if (new[] { o.Ensembleness.GetValueOrDefault(), o.Conductorness.GetValueOrDefault(), o.Performerness.GetValueOrDefault(), o.AlbumArtistness.GetValueOrDefault() }.Max() < 0.2)
                return true;
            return false;
        }

        public static bool property_get_is_basically_composer_only(PerformerLite o)
        {
            // Any classical composer counts here regardless of other roles. Otherwise a
            // Composerness above 0.85 is required.
            if (o.IsClassicalComposer)
                return true;
            if (o.Composerness.GetValueOrDefault() > 0.85)
                return true;
            return false;
        }

        // Holds pending favourite and ban requests for each performer, keyed by profile. Each
        // entry pairs the requested state with a sequence number, and the factory gives each
        // performer an empty dictionary. Favourite and ban share one entry per profile, so a later
        // ban request replaces a pending favourite request.
        static AttachedProperty<PerformerLite, Dictionary<global::Zalsabex.Broker.Api.Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty = new AttachedProperty<PerformerLite, Dictionary<global::Zalsabex.Broker.Api.Profile, Tuple<FavoriteBanState, int>>>(p => new Dictionary<global::Zalsabex.Broker.Api.Profile, Tuple<FavoriteBanState, int>>());

        // A single counter shared by every performer and both setters; each request takes the next
        // value as its stamp.
        static int _favban_seq;

        // Records the requested state in the overlay, notifies the UI so the getters show it at
        // once, then asks the broker. Setting false sends FavoriteBanState.None, which also clears
        // any ban.
        public static void method_set_is_favorite(PerformerLite o, bool value, Action<string> cb)
        {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var state = value ? FavoriteBanState.Favorite : FavoriteBanState.None;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create(state, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, (res) =>
            {
                // Only the reply to the latest request for this profile clears the overlay and
                // calls cb. Example: favourite on with stamp 5, then off with stamp 6. Reply 5
                // sees stamp 6 and returns without calling its cb, and reply 6 removes the entry,
                // notifies the UI and reports its status.
                if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                    return;
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }

        // Mirrors the favourite setter, with false also sending None, which clears a favourite as
        // well as a ban.
        public static void method_set_is_banned(PerformerLite o, bool value, Action<string> cb)
        {
            var profile = RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile();
            var dict = FavoriteOrBanOverlayProperty.Get(o);
            var state = value ? FavoriteBanState.Ban : FavoriteBanState.None;
            var seq = ++_favban_seq;
            dict[profile] = Tuple.Create(state, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, state, (res) =>
            {
                if (!dict.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                    return;
                dict.Remove(profile);
                RootBase.Instance.NotifyChanged(o);
                cb(res.Status);
            });
        }
    }
}
