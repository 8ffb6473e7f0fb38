/*
 * Exposes a list of genre histogram items from a remote object as a read-only list and data
 * source. The remoting layer fills it through Populate, which reads an item count and then that
 * many objects from a byte buffer through the context. Later populations replace the whole list
 * and raise Changed. Reads pass through Read with a lambda over self, and every mutator throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using GenreItem = Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.BrowserGenre>;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre_____Proxy
   : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre_____Proxy, RemotingThread>,
     IReferenceTypeProxy,
     DataList<GenreItem>,
     IList<GenreItem>,
     ICollection<GenreItem>,
     IEnumerable<GenreItem>,
     IEnumerable,
     IDataSource
{
   /// <summary>
   /// Static, so all instances share this one event key; AddHandler, RemoveHandler and FireEvent
   /// are each passed it.
   /// </summary>
   private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

   private readonly IRemotingContext _cx;
   private readonly long _oid;
   private List<GenreItem> _backing = new List<GenreItem>();

   internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre_____Proxy( IRemotingContext cx, long oid )
   {
      _cx = cx;
      _oid = oid;
   }

   protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre_____Proxy Copy()
   {
      var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_BrowserGenre_____Proxy)MemberwiseClone();
      _backing = new List<GenreItem>( _backing );
      return copy;
   }

   IRemotingContext IReferenceTypeProxy.Context
   {
      get
      {
         return _cx;
      }
   }

   long IReferenceTypeProxy.ObjectId
   {
      get
      {
         return _oid;
      }
   }

   /// <summary>
   /// Advances pos by ref past the count and every item, so the caller can continue reading the
   /// buffer after the list.
   /// </summary>
   internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
   {
      // With a count of 3, the loop reads three objects in order; with 0, the backing list is
      // replaced by an empty one.
      int count = RemotingUtils.ReadInteger( r, ref pos );
      var items = new List<GenreItem>( count );
      for ( int i = 0; i < count; i++ )
      {
         var item = (GenreItem)_cx.GetObject( r, ref pos );
         items.Add( item );
      }
      // The first population stores the list without WriteBarrier and raises no Changed event.
      if ( initial )
      {
         _backing = items;
      }
      else
      {
         // WriteBarrier runs before the list is swapped, and Changed fires only after the new list
         // is in place.
         WriteBarrier( false );
         _backing = items;
         FireEvent<DataSourceChangedDelegate>( ChangedEvent, h => h( this ) );
      }
   }

   void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
   {
      // Every event id lands here, because Changed is raised from Populate rather than through
      // this method.
      throw new MissingEventException( "unknown event id: " + eid.ToString() );
   }

   event DataSourceChangedDelegate IDataSource.Changed
   {
      add
      {
         AddHandler<DataSourceChangedDelegate>( ChangedEvent, value );
      }
      remove
      {
         RemoveHandler<DataSourceChangedDelegate>( ChangedEvent, value );
      }
   }

   /// <summary>
   /// Always false, because Populate replaces the list in one step.
   /// </summary>
   public bool IsLoading
   {
      get
      {
         return false;
      }
   }

   /// <summary>
   /// Insert, RemoveAt, Add, Clear, Remove and the index setter all throw, which matches IsReadOnly
   /// returning true.
   /// </summary>
   public void Insert( int index, GenreItem item )
   {
      throw new NotSupportedException();
   }

   public void RemoveAt( int index )
   {
      throw new NotSupportedException();
   }

   public void Add( GenreItem item )
   {
      throw new NotSupportedException();
   }

   public void Clear()
   {
      throw new NotSupportedException();
   }

   public bool Remove( GenreItem item )
   {
      throw new NotSupportedException();
   }

   public void CopyTo( GenreItem[] array, int arrayIndex )
   {
      Read( self => self._backing ).CopyTo( array, arrayIndex );
   }

   public int Count
   {
      get
      {
         return Read( self => self._backing.Count );
      }
   }

   public bool IsReadOnly
   {
      get
      {
         return true;
      }
   }

   public int IndexOf( GenreItem item )
   {
      return Read( self => self._backing.IndexOf( item ) );
   }

   public GenreItem this[int index]
   {
      get
      {
         // An index outside the list throws from List; subscript_get returns null for the same
         // case.
         return Read( self => self._backing[index] );
      }
      set
      {
         throw new NotSupportedException();
      }
   }

   public bool Contains( GenreItem item )
   {
      return Read( self => self._backing.Contains( item ) );
   }

   public IEnumerator<GenreItem> GetEnumerator()
   {
      return Read( self => self._backing ).GetEnumerator();
   }

   IEnumerator IEnumerable.GetEnumerator()
   {
      return ( (IEnumerable)Read( self => self._backing ) ).GetEnumerator();
   }

   object IDataSource.this[int index]
   {
      get
      {
         // Only the list reference is fetched through Read; the indexing happens after the lambda
         // has returned.
         return Read( self => self._backing )[index];
      }
   }

   public int property_count
   {
      get
      {
         return Count;
      }
   }

   public object subscript_get( int idx )
   {
      return Read<object>( self =>
      {
         // With two items, idx 2 or -1 gives null, while idx 1 gives the second item.
         if ( idx < 0 || !( idx < self._backing.Count ) )
            return null;
         else
            return self._backing[idx];
      } );
   }
}
