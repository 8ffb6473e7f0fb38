/*
 * Extends PerformerLite with derived display properties and per-profile user actions.
 * Classification flags compare the broker's scores, such as Classicalness or Composerness, against
 * fixed thresholds. Names come from the localization service, and initials are built by
 * normalizing the localized name with avn and then picking letters. Favorite and ban changes show
 * at once through an optimistic overlay: the setters write the pending state into a per-performer
 * dictionary keyed by profile. The getters read that overlay before the broker's stored flags,
 * until the reply to the latest request removes the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Zalsabex.Broker.Api;
using Base;

namespace Eldelin.Client.Models
{
    [Zendazo.Extension(typeof(PerformerLite))]
    [Zendazo.ExposeProperty("description", "Description")]
    [Zendazo.ExposeProperty("sort_key", "SortKey")]
    [Zendazo.ExposeProperty("last_first_sort_key", "LastFirstSortKey")]
    [Zendazo.ExposeProperty("work_count", "WorkCount")]
    [Zendazo.ExposeProperty("main_album_count", "MainPerformerAlbumCount")]
    [Zendazo.ExposeProperty("main_album_count_including_hidden", "MainPerformerAlbumCountIncludingHidden")]
    [Zendazo.ExposeProperty("is_unknown_composer", "IsUnknownComposer")]
    [Zendazo.ExposeProperty("is_name_only", "IsNameOnly")]
    [Zendazo.ExposeProperty("is_classical_composer", "IsClassicalComposer")]
    [Zendazo.ExposeProperty("is_export_supported", "IsExportSupported")]
    [Zendazo.ExposeProperty("is_composer_export_supported", "IsComposerExportSupported")]
    [Zendazo.ExposeProperty("is_performer_interesting", "IsPerformerInteresting")]
    [Zendazo.ExposeProperty("is_production_interesting", "IsProductionInteresting")]
    [Zendazo.ExposeProperty("is_composer_interesting", "IsComposerInteresting")]
    [Zendazo.ExposeProperty("is_various_artists", "IsVariousArtists")]
    [Zendazo.ExposeProperty("performer_tags", "PerformerTags")]
    [Zendazo.ExposeProperty("composer_tags", "ComposerTags")]
    [Zendazo.ExposeProperty("performer_popularity", "PerformerPopularity")]
    [Zendazo.ExposeProperty("composer_popularity", "ComposerPopularity")]
    [Zendazo.ExposeProperty("classicalness", "Classicalness")]
    [Zendazo.ExposeProperty("birth_place", "BirthPlace")]
    [Zendazo.ExposeProperty("death_place", "DeathPlace")]
    [Zendazo.ExposeProperty("birth_date", "BirthDate")]
    [Zendazo.ExposeProperty("death_date", "DeathDate")]
    [Zendazo.ExposeProperty("is_identified", "IsIdentified")]

    public static class brooexposure_BROKERPerformerLite
    {
        // These words are dropped before picking initials. They are matched against avn's
        // upper-cased output, so they must stay upper case.
        static readonly string[] BannedWords = new string[] { "OF", "THE", "TO", "FROM", "A" };

        public static bool property_get_is_classical(PerformerLite o)
        {
            return property_get_is_classical_performer(o) || o.IsClassicalComposer;
        }

        public static bool property_get_is_classical_performer(PerformerLite o)
        {
            // A Classicalness of 0.65 or more counts as classical; is_classical also accepts
            // classical composers.
            return o.Classicalness >= 0.65;
        }

        public static bool property_get_has_avatar_false_negatives_ok(PerformerLite o)
        {
            return o.AvatarCount > 0;
        }

        public static bool property_get_has_photo_false_negatives_ok(PerformerLite o)
        {
            return o.PhotoCount > 0;
        }

        public static bool property_get_has_image(PerformerLite o)
        {
            return o.PhotoCount + o.AvatarCount > 0;
        }

        // Performer tags come first and then composer tags, keeping only the first tag seen for
        // each name. A composer tag whose name already appeared among the performer tags is
        // dropped, and the order is otherwise kept.
        public static List<TagLite> property_get_tags(PerformerLite o)
        {
            // trim the tags list for display
            var tagSet = new HashSet<string>();
            var tags = new List<TagLite>();
            foreach (var tag in o.PerformerTags)
            {
                if (tagSet.Add(tag.Name))
                {
                    tags.Add(tag);
                }
            }
            foreach (var tag in o.ComposerTags)
            {
                if (tagSet.Add(tag.Name))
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
            Log.WriteError("someone got performerimageobj for " + o.Name + ". This is a bug in the UI.");
            return null;
        }

        public static object property_get_image(PerformerLite o)
        {
            Log.WriteError("someone got performerimage for " + o.Name + ". This is a bug in the UI.");
            return null;
        }

        public static int constmethod_get_favorite_count(PerformerLite o, Profile profile)
        {
            return o.FavoriteCount[profile];
        }

        public static int constmethod_get_play_count(PerformerLite o, Profile profile)
        {
            return o.PlayInfo[profile].PlayCount;
        }

        public static void method_set_is_favorite(PerformerLite o, bool value, Action<string> cb)
        {
            var acct = RootBase.Instance.Broker.Accounts.Account;
            var profile = acct.GetCurrentProfile();

            // The pending state is stored with a new sequence number, and the UI is notified
            // before the broker call, so the change shows immediately.
            var ov = FavoriteOrBanOverlayProperty.Get(o);
            var v = value ? FavoriteBanState.Favorite : FavoriteBanState.Neither;
            // The counter is shared by favorite and ban, so a later ban supersedes a pending
            // favorite for the same performer and profile, and the reverse.
            int seq = ++_favban_seq;
            ov[profile] = Tuple.Create(v, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, v,
                new ResultCallback(res =>
                {
                    // Only the reply to the latest request for this profile clears the overlay and
                    // reaches cb. Replies to superseded requests return early, and their callbacks
                    // never run. For example, favorite (seq 5) then unfavorite (seq 6): the reply
                    // for 5 sees 6 and is ignored, while the reply for 6 removes the entry.
                    if (!ov.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                    {
                        return;
                    }
                    ov.Remove(profile);
                    RootBase.Instance.NotifyChanged(o);
                    cb(res.Status);
                }));
        }

        public static void method_set_is_banned(PerformerLite o, bool value, Action<string> cb)
        {
            var acct = RootBase.Instance.Broker.Accounts.Account;
            var profile = acct.GetCurrentProfile();

            var ov = FavoriteOrBanOverlayProperty.Get(o);
            // Unbanning writes Neither, which also reads as not favorite while the request is
            // pending.
            var v = value ? FavoriteBanState.Banned : FavoriteBanState.Neither;
            int seq = ++_favban_seq;
            ov[profile] = Tuple.Create(v, seq);
            RootBase.Instance.NotifyChanged(o);
            RootBase.Instance.Broker.Library.FavoriteOrBan(profile.ProfileId, o, v,
                new ResultCallback(res =>
                {
                    if (!ov.TryGetValue(profile, out var cur) || cur.Item2 != seq)
                    {
                        return;
                    }
                    ov.Remove(profile);
                    RootBase.Instance.NotifyChanged(o);
                    cb(res.Status);
                }));
        }

        public static bool property_get_is_favorite(PerformerLite o)
        {
            // Without a broker or a current profile the answer is false rather than an error.
            if (RootBase.Instance.Broker == null)
                return false;
            var acct = RootBase.Instance.Broker.Accounts.Account;

            var profile = acct.GetCurrentProfile();
            if (profile == null)
                return false;

            Tuple<FavoriteBanState, int> res;
            // A pending overlay entry wins over the broker's stored flag, so a pending ban or
            // Neither reads as not favorite until its reply arrives.
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out res))
            {
                return res.Item1 == FavoriteBanState.Favorite;
            }
            else
            {
                return o.IsFavorite[profile];
            }
        }

        public static bool property_get_is_banned(PerformerLite o)
        {
            if (RootBase.Instance.Broker == null)
                return false;
            var acct = RootBase.Instance.Broker.Accounts.Account;

            var profile = acct.GetCurrentProfile();
            if (profile == null)
                return false;

            Tuple<FavoriteBanState, int> res;
            if (FavoriteOrBanOverlayProperty.Get(o).TryGetValue(profile, out res))
            {
                return res.Item1 == FavoriteBanState.Banned;
            }
            else
            {
                return o.IsBanned[profile];
            }
        }

        public static bool property_get_is_listen_later(PerformerLite o)
        {
            if (RootBase.Instance.Broker == null)
                return false;
            // Listen-later reads false when the library lacks support, checked before any profile
            // lookup.
            if (!RootBase.Instance.Broker.Library.SupportsListenLater)
            {
                return false;
            }
            var acct = RootBase.Instance.Broker.Accounts.Account;

            var profile = acct.GetCurrentProfile();
            if (profile == null)
                return false;

            return o.IsListenLater[profile];
        }

        public static bool property_get_is_classical_composer_only(PerformerLite o)
        {
            if (!o.IsClassicalComposer)
            {
                return false;
            }

            // Null scores count as 0. The performer qualifies only if the ensemble, conductor,
            // performer and album-artist scores are all below 0.2, so a Conductorness of 0.3 alone
            // disqualifies.
            return Math.Max(o.Ensembleness ?? 0,
                            Math.Max(o.Conductorness ?? 0,
                                     Math.Max(o.Performerness ?? 0,
                                              o.AlbumArtistness ?? 0))) < 0.2;
        }

        public static bool property_get_is_basically_composer_only(PerformerLite o)
        {
            // Classical composers qualify outright; others need a Composerness above 0.85, with
            // null counting as 0.
            if (o.IsClassicalComposer)
            {
                return true;
            }
            return (o.Composerness ?? 0) > 0.85;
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

        // Holds one dictionary per performer, mapping each profile to its pending state and the
        // sequence number of the request that set it; the lambda supplies the empty dictionary.
        private static AttachedProperty<PerformerLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>> FavoriteOrBanOverlayProperty =
            new AttachedProperty<PerformerLite, Dictionary<Profile, Tuple<FavoriteBanState, int>>>
                (p => new Dictionary<Profile, Tuple<FavoriteBanState, int>>());

        // Each favorite or ban request on any performer takes the next value, giving each request
        // an id that its reply can recognize.
        private static int _favban_seq = 0;

        // Normalizes a name: it trims it, drops apostrophes, turns punctuation into spaces unless
        // puncok is set, collapses whitespace runs into one space and upper-cases the rest
        // invariantly. For example, "Guns N' Roses!" becomes "GUNS N ROSES". An empty second pass
        // yields the empty string.
        internal static string avn(string s, bool puncok = false)
        {
            // build normalized values by appending non-whitespace chars, changing multiple whitespace into 
            // single space, and ending up with trimmed non-whitespace
            // allow punctuation if we don't end up with any characters
            var sb = new StringBuilder();
            bool gotWhitespace = false;
            var trimmed = s.Trim();
            for (int c = 0; c < trimmed.Length; ++c)
            {
                char nc = trimmed[c];

                // apostrophes should be removed completely rather than turning into spaces
                if (nc == '\'')
                    continue;

                if (!puncok && char.IsPunctuation(nc))
                {
                    nc = ' ';
                }
                // gotWhitespace suppresses repeats, so "A  -  B" yields "A B".
                if (char.IsWhiteSpace(nc))
                {
                    if (!gotWhitespace)
                    {
                        sb.Append(' ');
                    }
                    gotWhitespace = true;
                }
                else
                {
                    sb.Append(char.ToUpperInvariant(nc));
                    gotWhitespace = false;
                }
            }
            if (sb.Length > 0)
            {
                // This trim removes the trailing space that a final punctuation mark leaves
                // behind.
                return sb.ToString().Trim();
            }
            else if (!puncok)
            {
                // try again: did not work
                // allow punctuation
                return avn(s, true);
            }
            else
            {
                // no joy
                return string.Empty;
            }
        }

        public static string property_get_initials(PerformerLite p)
        {
            var s = RootBase.Instance.Localization.GetLocalizedPerformerName(p);

            s = avn(s);

            if (string.IsNullOrEmpty(s))
            {
                return Finish("emptyname", "");
            }
            // The split runs on the single spaces avn leaves, and the banned words are then
            // removed.
            var words = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var cleanedWords = words.Where(x => !BannedWords.Contains(x)).ToArray();

            string Finish(string approach, string result)
            {
                return result;
            }

            // When exactly one of two words survives the banned list, both words are kept, so "The
            // Who" gives "TW" rather than letters of "WHO" alone. Otherwise the cleaned list is
            // used, so "Bank of England" gives "BE".
            var weirdWords = cleanedWords.Length == 1 && words.Length == 2 ? words : cleanedWords;
            if (weirdWords.Length == 0)
            {
                // If every word is banned, as in "OF THE A", the result is empty.
                return Finish("0words", "");
            }
            else if (weirdWords.Length == 1)
            {
                var lone = weirdWords[0];
                // A lone word gives its only character if it is one character long. If it starts
                // with a digit it gives its first two characters ("2PAC" gives "2P"). Otherwise it
                // gives its first and last letters ("MADONNA" gives "MA").
                if (lone.Length == 1)
                {
                    return Finish("1wordsinglechar", $"{lone.FirstOrDefault()}");
                }
                else if (lone.Length > 1 && char.IsDigit(lone[0]))
                {
                    return Finish("1worddigitcase", lone.Substring(0, 2));
                }
                else if (lone.Length > 0)
                {
                    return Finish("1wordfirstlastchar", $"{lone.First()}{lone.Last()}");
                }
                else
                {
                    return Finish("emptyword", "");
                }
            }
            else
            {
                // Two or more words give the first letters of the first and last words, so "GUNS N
                // ROSES" gives "GR".
                return Finish("generic", $"{weirdWords.First().FirstOrDefault()}{weirdWords.Last().FirstOrDefault()}");
            }
        }
    }
}
