/*
 * Each method here is a static extension for a TagBase. Every edit method wraps its input list in
 * an EditTagParameters whose EditExplicitTag sets exactly one add or remove list, then passes it
 * to EditTag on the library reached through RootBase.Instance.Broker. That path is resolved on
 * each call, so the instance must already exist when a method runs. The completion callback passed
 * to EditTag is empty, so results and failures never reach the caller. The bookmark method needs
 * no broker and answers from the tag itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Zalsabex.FileSystem;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// The two ExposeProperty attributes pair the names "tag_id" and "broker" with the TagId and
    /// Broker properties.
    /// </summary>
    [Zendazo.Extension(typeof(TagBase))]
    [Zendazo.ExposeProperty("tag_id", "TagId")]
    [Zendazo.ExposeProperty("broker", "Broker")]
    static public class brooexposure_BROKERTagBase
    {

        static public void method_add_tags(TagBase tag, IList<TagLite> l)
        {
            // Any entry whose TagId equals the target's is dropped before the edit is sent, so a
            // tag is never added to itself; for example, [A, target, B] sends AddTags [A, B]. Each
            // TagLite is cast to TagBase to fit the AddTags list type. ToList builds a new list,
            // so later changes to the caller's list do not alter the parameters.
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddTags = l.Where(x => x.TagId != tag.TagId).Select(x => (TagBase)x).ToList() } },
                res => {});
        }

        static public void method_add_tracks(TagBase tag, IList<TrackBase> l)
        {
            // Only AddTracks is set, and the lambda ignores the result, so a failed edit is not
            // reported to the caller.
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddTracks = l.ToList() } },
                res => {});
        }

        static public void method_add_albums(TagBase tag, IList<AlbumBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddAlbums = l.ToList() } },
                res => {});
        }

        static public void method_add_performers(TagBase tag, IList<PerformerBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddPerformers = l.ToList() } },
                res => {});
        }

        /// <summary>
        /// Composers are passed as PerformerBase items, the same type used for performers, but they
        /// go into the separate AddComposers list.
        /// </summary>
        static public void method_add_composers(TagBase tag, IList<PerformerBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddComposers = l.ToList() } },
                res => {});
        }

        static public void method_add_works(TagBase tag, IList<WorkBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddWorks = l.ToList() } },
                res => {});
        }

        static public void method_add_genres(TagBase tag, IList<GenreLite> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddGenres = l.ToList() } },
                res => {});
        }
        
        static public void method_add_playlists(TagBase tag, IList<Playlist> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ AddPlaylists = l.ToList() } },
                res => {});
        }

        static public void method_remove_tags(TagBase tag, IList<TagLite> l)
        {
            // Unlike adding, removal sends every entry, including one that matches the target tag,
            // after casting each TagLite to TagBase.
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemoveTags = l.Select(x => (TagBase)x).ToList() } },
                res => {});
        }

        static public void method_remove_tracks(TagBase tag, IList<TrackBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemoveTracks = l.ToList() } },
                res => {});
        }

        static public void method_remove_albums(TagBase tag, IList<AlbumBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemoveAlbums = l.ToList() } },
                res => {});
        }

        static public void method_remove_performers(TagBase tag, IList<PerformerBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemovePerformers = l.ToList() } },
                res => {});
        }

        static public void method_remove_composers(TagBase tag, IList<PerformerBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemoveComposers = l.ToList() } },
                res => {});
        }

        static public void method_remove_works(TagBase tag, IList<WorkBase> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemoveWorks = l.ToList() } },
                res => {});
        }

        static public void method_remove_genres(TagBase tag, IList<GenreLite> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemoveGenres = l.ToList() } },
                res => {});
        }
        
        /// <summary>
        /// Only RemovePlaylists is set, and the result is again discarded.
        /// </summary>
        static public void method_remove_playlists(TagBase tag, IList<Playlist> l)
        {
            RootBase.Instance.Broker.Library.EditTag(tag, new EditTagParameters { EditExplicitTag = new EditExplicitTagParameters{ RemovePlaylists = l.ToList() } },
                res => {});
        }



        /// <summary>
        /// The callback runs at once, before the method returns, with TagId converted to a string
        /// as the bookmark id.
        /// </summary>
        static public void method_generate_bookmark_id(TagBase o, Action<string> cb)
        {
            cb(o.TagId.ToString());
        }
    }
}
