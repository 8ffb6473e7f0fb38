/*
 * Mirrors a remote list of RecentItem objects as a read-only local snapshot, keyed by a remoting
 * context and an object id. Populate reads an element count and then each object from the byte
 * buffer, and replaces the whole list. Refills after the first raise Changed. Reads are wrapped in
 * Read on the shared object, and Add, Insert, Remove, RemoveAt, Clear and the indexer setter all
 * throw NotSupportedException.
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

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RecentItem___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RecentItem___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<RecentItem>, IList<RecentItem>, ICollection<RecentItem>, IEnumerable<RecentItem>, IEnumerable, IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Populate always assigns a fresh list here rather than changing the existing one.
    /// </summary>
    private List<RecentItem> _backing = new List<RecentItem>();

    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RecentItem___Proxy( IRemotingContext cx, long oid )
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// The clone made by MemberwiseClone shares _cx and _oid with the source.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RecentItem___Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RecentItem___Proxy)MemberwiseClone();
        _backing = new List<RecentItem>( _backing );
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context => _cx;

    long IReferenceTypeProxy.ObjectId => _oid;

    /// <summary>
    /// Decodes an integer count and then calls GetObject count times, each call moving pos forward.
    /// A count of 0 yields an empty list and leaves pos just past the integer.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
    {
        int count = RemotingUtils.ReadInteger( r, ref pos );
        var list = new List<RecentItem>( count );
        for( int i = 0; i < count; i++ )
        {
            var item = (RecentItem)_cx.GetObject( r, ref pos );
            list.Add( item );
        }
        // An initial fill only stores the list. An update first calls WriteBarrier(false), then
        // swaps the list, then fires Changed with this proxy as the argument.
        if( initial )
        {
            _backing = list;
        }
        else
        {
            WriteBarrier( false );
            _backing = list;
            FireEvent<DataSourceChangedDelegate>( ChangedEvent, h => h( this ) );
        }
    }

    /// <summary>
    /// No event id is recognised here; every call throws MissingEventException carrying the id.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
    {
        throw new MissingEventException( "unknown event id: " + eid.ToString() );
    }

    event DataSourceChangedDelegate IDataSource.Changed
    {
        add { AddHandler<DataSourceChangedDelegate>( ChangedEvent, value ); }
        remove { RemoveHandler<DataSourceChangedDelegate>( ChangedEvent, value ); }
    }

    public bool IsLoading => false;

    /// <summary>
    /// Writes are rejected; only Populate changes what this list holds.
    /// </summary>
    public void Insert( int index, RecentItem item )
    {
        throw new NotSupportedException();
    }
    public void RemoveAt( int index )
    {
        throw new NotSupportedException();
    }
    public void Add( RecentItem item )
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove( RecentItem item )
    {
        throw new NotSupportedException();
    }

    //
    // List fill operations
    //
    public void CopyTo( RecentItem[] array, int arrayIndex )
    {
        Read( self => self._backing ).CopyTo( array, arrayIndex );
    }
    public int Count => Read( self => self._backing.Count );
    public bool IsReadOnly => true;
    public int IndexOf( RecentItem item )
    {
        return Read( self => self._backing.IndexOf( item ) );
    }
    public RecentItem this[ int index ]
    {
        get { return Read( self => self._backing[ index ] ); }
        set => throw new NotSupportedException();
    }
    public bool Contains( RecentItem item )
    {
        return Read( self => self._backing.Contains( item ) );
    }
    /// <summary>
    /// The enumerator is taken from the list that Read returned, so a later Populate does not
    /// disturb an enumeration already in progress.
    /// </summary>
    public IEnumerator<RecentItem> GetEnumerator()
    {
        return Read( self => self._backing ).GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return ( (IEnumerable)Read( self => self._backing ) ).GetEnumerator();
    }

    object IDataSource.this[ int index ] => Read( self => self._backing )[ index ];

    public int property_count => Count;

    /// <summary>
    /// Returns null for an out-of-range idx instead of throwing. For example, idx -1, or idx 3 on a
    /// three-item list, both give null.
    /// </summary>
    public object subscript_get( int idx )
    {
        return Read<object>( self =>
        {
            if( idx < 0 || idx >= self._backing.Count )
                return null;
            return self._backing[ idx ];
        } );
    }
}
