/*
 * Defines the model for a navigable browse interface. A UItem's Load callback produces a
 * ULoadResult, which either carries a UList of further items or tells the caller to pop, reload,
 * remove the item, or show an error or message. UContext holds per-request browse settings and
 * round-trips them through JSON. UArgs carries the input text and zone passed to a load.
 */
using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;
using Base;
using Eldelin.Broker.Api.Sharing;
using Eldelin.Media;
using Zalsabex.Browse;
using Eldelin;
using Zalsabex.JSONExtensions;
using Zalsabex.Audio;
using Eldelin.Broker.Metadata;

namespace Eldelin.Broker
{
    public class UItem
    {
        public UItem()
        {
            // By default Load reports None, so an item with no action is inert.
            Load = delegate(UContext cx, UItem item, UArgs args, ResultCallback<ULoadResult> cb_result)
            {
                cb_result(ULoadResult.None);
            };
        }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Image Image { get; set; }
        public UItemHint? Hint { get; set; }
        internal ULoadAction Load { get; set; }
        public UInputPrompt InputPrompt { get; set; }

        public override string ToString() { return string.Format("UItem[Title='{0}' Subtitle='{1}']", Title, Subtitle); }
    }

    public class UInputPrompt
    {
        public string Prompt { get; set; }
        public string Action { get; set; }
    }

    public class UArgs
    {
        public string InputText;
        public Sooid? ZoneId;

        /// <summary>
        /// Null fields hash like empty ones, while Equals compares them exactly, so null and empty
        /// count as different arguments that share a hash.
        /// </summary>
        public override int GetHashCode() { return (InputText ?? "").GetHashCode() ^ (ZoneId ?? Sooid.Empty).GetHashCode(); }

        override public bool Equals(object o) { var o2 = o as UArgs; if (o2 == null) return false; if (o2.InputText == InputText && o2.ZoneId == ZoneId) return true; else return false; }
    }

    public class UContext
    {
        /// <summary>
        /// Defaults: no profile, artists not sorted by last name, composers sorted by last name.
        /// </summary>
        public UContext()
        {
            ProfileId = Sooid.Empty;
            ArtistsSortByLastFirst = false;
            ComposersSortByLastFirst = true;
        }

        public Sooid ProfileId { get; set; }

        public bool IncludeHidden { get; set; }

        public bool ArtistsSortByLastFirst { get; set; }

        public bool ComposersSortByLastFirst { get; set; }

        /// <summary>
        /// Reads the four fields by the same names Serialize writes.
        /// </summary>
        public static UContext Deserialize(string s)
        {
            var o = JSON.JsonDecode(s);
            return new UContext
            {
                ProfileId = Sooid.Decode(o.GetString("ProfileId")),
                IncludeHidden = o.GetBool("IncludeHidden"),
                ArtistsSortByLastFirst = o.GetBool("ArtistsSortByLastFirst"),
                ComposersSortByLastFirst = o.GetBool("ComposersSortByLastFirst"),
            };
        }

        public string Serialize()
        {
            var o = new JDictionary();
            o["ProfileId"] = ProfileId.Encode();
            o["IncludeHidden"] = IncludeHidden;
            o["ArtistsSortByLastFirst"] = ArtistsSortByLastFirst;
            o["ComposersSortByLastFirst"] = ComposersSortByLastFirst;
            return JSON.JsonEncode(o);
        }
    }

    public class ULoadResult
    {
        /// <summary>
        /// Each getter builds a new instance, so a caller may set UpdatedContext on the result
        /// without affecting others.
        /// </summary>
        public static ULoadResult None { get { return new ULoadResult { Type = ULoadType.None }; } }
        public static ULoadResult Pop { get { return new ULoadResult { Type = ULoadType.Pop }; } }
        public static ULoadResult Reload { get { return new ULoadResult { Type = ULoadType.Reload }; } }
        public static ULoadResult PopReload { get { return new ULoadResult { Type = ULoadType.PopReload }; } }
        public static ULoadResult RemoveItem { get { return new ULoadResult { Type = ULoadType.RemoveItem }; } }

        public static ULoadResult Error(string text) { return new ULoadResult { Type = ULoadType.Error, Text = text }; }
        public static ULoadResult Message(string text) { return new ULoadResult { Type = ULoadType.Message, Text = text }; }

        /// <summary>
        /// Lets a load callback return a UList directly, which becomes a List result.
        /// </summary>
        public static implicit operator ULoadResult(UList list) { return new ULoadResult { List = list, Type = ULoadType.List }; }

        public ULoadType Type { get; set; }
        public UList List { get; set; }
        public string Text { get; set; }
        public UContext UpdatedContext { get; set; }
    }

    public class UList
    {
        /// <summary>
        /// Copies the item's title, subtitle and image, so a list opened from an item carries its
        /// heading.
        /// </summary>
        public UList(UItem item) : this() { Title = item.Title; Subtitle = item.Subtitle; Image = item.Image; }
        /// <summary>
        /// Discard defaults to a no-op so it can be called without a null check.
        /// </summary>
        public UList() { Items = new List<UItem>(); Discard = delegate () { }; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Image Image { get; set; }
        public UListHint? Hint { get; set; }

        public IList<UItem> Items { get; set; }

        internal Action Discard { get; set; }

        public ULoadResult ToResult() { return this; }
    }
}
