/*
 * Holds one group of a performer's albums, with a type label and an optional joined collaborator
 * name, and loads its items page by page through the shared browser loader. Load posts its work to
 * the object's own context and reads cached album lites no older than four hours. It sends the
 * remaining albums to the library's browser album load and posts the result back to the caller's
 * context. After Discard, later Load calls report Canceled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;

namespace Zalsabex.Broker.Music
{
   public class PerformerAlbumsGroup : SharedObject<PerformerAlbumsGroup, MediaThread>, Api.PerformerAlbumsGroup
   {
      static Event<Action<Api.PerformerAlbumsGroup>> ChangedEvent = new Event<Action<Api.PerformerAlbumsGroup>>();

      private readonly Library _library;
      private readonly SharedList<Api.AlbumBrowserItem> _items = new SharedList<Api.AlbumBrowserItem>();
      private bool _isdead;
      public DataList<Api.AlbumBrowserItem> Items => _items;

      internal PerformerAlbumsGroup(
         Library library, IList<AlbumBrowserItem> albums, string type, IList<string> collaborator_names = null)
      {
         _library = library;
         _items.Replace(albums.ToDataList<AlbumBrowserItem>());
         Type = type;
         // Names are joined with a comma and a space, so ["A", "B"] gives "A, B"; a null list
         // leaves the name null.
         CollaboratorName = collaborator_names == null ? null : string.Join(", ", collaborator_names);
      }

      /// <summary>
      /// Drops albums already present in the library and returns true when the group is left empty.
      /// </summary>
      internal bool ExcludeInLibrary()
      {
         this._items.RemoveAll(x =>
                               {
                                  var albitem = (AlbumBrowserItem)x;
                                  return albitem.LibraryAlbum != null;
                               });

         return this._items.Count == 0;
      }

      public string Type { get; private set; }

      public string CollaboratorName { get; private set; }

      public void Load(int offset, int count, ResultCallback cb_result)
      {
         Post(async clientcx =>
              {
                 // Checked inside the posted work, so a Discard made before the work runs also
                 // cancels it. A load already past this check still completes.
                 if (_isdead)
                 {
                    clientcx.Post(() => cb_result(Status.Canceled));
                    return;
                 }

                 DateTime max_age = DateTime.UtcNow - TimeSpan.FromHours(4);
                 // Copy of the current items, taken before the await.
                 List<AlbumBrowserItem> albums = _items.Select(x => (AlbumBrowserItem)x).ToList();
                 BrowserHelpers.LoadFunction<AlbumLite> loader = ids => _library.LoadBrowserAlbums(ids);

                 Result result = await BrowserHelpers.Load<AlbumBrowserItem, AlbumLite>(
                    offset,
                    count,
                    albums,
                    loader,
                    albumid => _library.State.Metadata.GetCachedAlbumLite(TinySooid.TryGet(albumid), max_age));

                 clientcx.Post(() => cb_result(result));
              });
      }

      public void Discard()
      {
         _isdead = true;
      }

      public void OnChanged()
      {
         WriteBarrier();
         FireEvent(ChangedEvent, h => h(this));
      }

      public event Action<Api.PerformerAlbumsGroup> Changed
      {
         add { AddHandler(ChangedEvent, value); }
         remove { RemoveHandler(ChangedEvent, value); }
      }
   }
}
