/*
 * Base for a browser entry whose value comes either from the local library (LibraryItem) or from a
 * remote load driven through IBrowserItem, and the library value takes priority. The shared loader
 * calls BeginLoad, then EndLoad with the fetched value or null. EndLoad stores the value, clears
 * the loading flag, records a failure when it gets null, and raises Changed. Public reads of the
 * value go through Read.
 */
using System;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
   public abstract class BrowserItemBase<TSelf, TValue> : SharedObject<TSelf, MediaThread>, IBrowserItem<TValue>,
                                                          Eldelin.Broker.Mobile.IZalsabexMobileBrowserItem where TSelf : BrowserItemBase<TSelf, TValue> where TValue : class
   {
      /// <summary>
      /// Static, so there is one event object per closed generic type; it is passed to AddHandler,
      /// RemoveHandler and FireEvent.
      /// </summary>
      static Event<Action<BrowserItem>> ChangedEvent = new Event<Action<BrowserItem>>();
      bool _isloadfailed;
      bool _isloading;
      protected TValue _item;

      protected BrowserItemBase()
      {
      }

      protected abstract TValue LibraryItem { get; }
      protected abstract Sooid ItemId { get; }

      public TValue Value
      {
         get { return Read(self => self.LibraryItem ?? _item); }
      }

      public bool IsLoaded
      {
         get { return Value != null; }
      }

      public BrowserItemLoadState LoadState
      {
         get
         {
            // The checks run in priority order: a value wins over the loading flag, and loading
            // wins over an earlier failure, so a retry after a failure reports Loading.
            if (_item != null || LibraryItem != null)
               return BrowserItemLoadState.Loaded;
            if (_isloading)
               return BrowserItemLoadState.Loading;
            if (_isloadfailed)
               return BrowserItemLoadState.Failed;

            return BrowserItemLoadState.Unloaded;
         }
      }

      string Eldelin.Broker.Mobile.IZalsabexMobileBrowserItem.ItemIdForZalsabexMobileFastpath
      {
         get
         {
            // Lite values of the four known kinds give their short id form. Any other value, or no
            // value, falls back to the full ItemId.
            if (Value is AlbumLite albumlite)
               return albumlite.AlbumIdForMobile().TinySooidToApi();
            else if (Value is PerformerLite perflite)
               return perflite.PerformerId.TinySooidToApi();
            else if (Value is TrackLite tracklite)
               return tracklite.TrackIdForMobile().TinySooidToApi();
            else if (Value is WorkLite worklite)
               return worklite.WorkId.TinySooidToApi();
            else
               return ItemId.SooidToApi();
         }
      }

      Sooid IBrowserItem<TValue>.ItemId => ItemId;

      bool IBrowserItem<TValue>.IsLoaded => _item != null || LibraryItem != null;

      bool IBrowserItem<TValue>.IsLoading => _isloading;

      void IBrowserItem<TValue>.BeginLoad()
      {
         _isloading = true;
      }

      void IBrowserItem<TValue>.EndLoad(TValue item)
      {
         WriteBarrier();
         _isloading = false;
         // A null result means the load failed, and any value already held is kept.
         if (item == null)
         {
            _isloadfailed = true;
            return;
         }

         // A second successful load only logs a warning and then replaces the held value.
         if (_item != null)
            Log.WriteWarning($"[music/browser] duplicate load for {_item} in {GetType().FullName}");

         _isloadfailed = false;
         _item = item;
         OnChanged();
      }

      public void OnChanged()
      {
         WriteBarrier();
         FireEvent(ChangedEvent, h => h((BrowserItem)this));
      }

      public event Action<BrowserItem> Changed
      {
         add { AddHandler(ChangedEvent, value); }
         remove { RemoveHandler(ChangedEvent, value); }
      }
   }
}
