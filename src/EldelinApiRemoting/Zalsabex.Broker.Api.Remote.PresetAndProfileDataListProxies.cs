using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

#pragma warning disable 168, 219, 472, 642, 693

/// <summary>
/// Client-side proxy for a list of AudezePreset items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AudezePreset>, System.Collections.Generic.IList<Zalsabex.Broker.Api.AudezePreset>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.AudezePreset>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AudezePreset>, System.Collections.IEnumerable, System.IDataSource
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    private List<Zalsabex.Broker.Api.AudezePreset> _backing = new List<Zalsabex.Broker.Api.AudezePreset> ();

    /// <summary>
    /// Constructor for proxy type.
    /// </summary>
    /// <param name="cx">RemotingContext for communicating with server.</param>
    /// <param name="oid">Handle for the corresponding object instance on server.</param>
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy (Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
        : base ()
    {
        _cx = cx;
        _oid = oid;
    }
    /// <summary>
    /// Create a copy of this Proxy; this instance gets a fresh backing list.
    /// </summary>
    /// <returns>A copy of this Proxy</returns>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy Copy ()
    {
        // MemberwiseClone copies the field references, so the copy shares the current _backing
        // list object, _cx and _oid.
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy)this.MemberwiseClone();
        // This instance, not the copy, gets a new List holding the same items in the same order.
        // The copy keeps the list that existed before the call.
        _backing = new List<Zalsabex.Broker.Api.AudezePreset>(_backing);
        return copy;
    }
    /// <summary>
    /// Gets the RemotingContext for this proxy object.
    /// </summary>
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }
    /// <summary>
    /// Gets the object handle for this object.
    /// </summary>
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }
    /// <summary>
    /// Reads data from a packet to initialize this proxy.
    /// </summary>
    /// <param name="props">The properties in the following packet data</param>
    /// <param name="initial">Indicates if this is the initial packet or properties following a change packet.</param>
    /// <param name="r">The packet data</param>
    /// <param name="pos">Cursor to indicate read position in packet.</param>
    internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int c1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
        // The whole list is decoded into a new list before anything is swapped in. If a GetObject
        // call throws partway, _backing still holds the previous complete list, and pos is left
        // wherever reading stopped. A count of zero yields an empty list, which still replaces the
        // old contents. A negative count makes the List constructor throw before any element is
        // read.
        var tmp1 = new List<Zalsabex.Broker.Api.AudezePreset> (c1);
        for (int i1 = 0; i1 < c1; i1++) {
            // Each element is read from the packet in turn and advances pos. The cast assumes the
            // context returns an AudezePreset or null for every slot. Any other type throws
            // InvalidCastException and leaves _backing unchanged.
            var tmp2 = (Zalsabex.Broker.Api.AudezePreset)_cx.GetObject (r, ref pos);
            tmp1.Add (tmp2);
        }
        // An initial packet fills the proxy before it is handed out, so no barrier or Changed
        // event is needed. A later update must go through WriteBarrier and must notify listeners.
        if (initial) {
            _backing = tmp1;
        } else {
            // WriteBarrier comes before the assignment so the write to _backing goes through the
            // SharedObject write path rather than being a bare store. Moving the assignment above
            // it would bypass that path.
            WriteBarrier (false);
            // _backing is replaced, never edited in place. Lists already returned by Read
            // therefore keep their old contents, and an enumerator taken before this update stays
            // valid instead of failing with a modified-collection error.
            _backing = tmp1;
            // The event fires only after the new list is in place, so a handler that reads Count
            // or items sees the updated contents.
            FireEvent<DataSourceChangedDelegate> (ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// Handles a received event notification for this object.
    /// </summary>
    /// <param name="eid">The event ID</param>
    /// <param name="r">A byte array containing data for this event notification</param>
    /// <param name="pos">Read position in byte array.</param>
    /// <exception cref="Eldelin.Broker.Remoting.MissingEventException">thrown if the event ID doesn't correspond to any known event for this object.</exception>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        // No server event ids are defined for this list. Every id, including zero, throws, and pos
        // is not advanced.
        throw new Zalsabex.Broker.Remoting.MissingEventException ("unknown event id: " + eid.ToString ());
    }
    /// <summary>
    /// Event notifying of the Changed event.
    /// </summary>
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add
        {
            // ChangedEvent is static, so handlers are registered against the shared Event object
            // and passed through the SharedObject helpers rather than stored in a field of this
            // instance.
            AddHandler<DataSourceChangedDelegate> (ChangedEvent, value);
        }
        remove
        {
            RemoveHandler<DataSourceChangedDelegate> (ChangedEvent, value);
        }
    }
    /// <summary>
    /// Gets a flag indicating if the data source is loading.
    /// </summary>
    public bool IsLoading
    {
        get
        {
            // The proxy is filled from a packet before use and later updates swap the list in one
            // step, so it never reports a loading state.
            return false;
        }
    }

    // *** I-Collection Methods

    /// <summary>
    /// Insert an item at a position in the list.
    /// </summary>
    /// <param name="index">The item index.</param>
    /// <param name="item">The item to insert.</param>
    public void Insert (int index, Zalsabex.Broker.Api.AudezePreset item)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Remove the item at the specified index.
    /// </summary>
    /// <param name="index">The item index.</param>
    public void RemoveAt (int index)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Add an item to the list.
    /// </summary>
    /// <param name="item">The item to add.</param>
    public void Add (Zalsabex.Broker.Api.AudezePreset item)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Clear the list.
    /// </summary>
    public void Clear ()
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Remove a item from the list.
    /// </summary>
    /// <param name="item">The item to remove.</param>
    /// <returns>True if found.</returns>
    public bool Remove (Zalsabex.Broker.Api.AudezePreset item)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Copy the collection to the target Array.
    /// </summary>
    /// <param name="array">The target array to receive the items.</param>
    /// <param name="arrayIndex">The insertion point.</param>
    public void CopyTo (Zalsabex.Broker.Api.AudezePreset[] array, int arrayIndex)
    {
        // Read hands back the current list reference and the copy runs outside the read lambda. A
        // later Populate swaps in a new list and leaves this one untouched, so the copy comes from
        // one consistent snapshot. An array that is null or too small throws from List.CopyTo.
        Read ((self) => self._backing).CopyTo (array, arrayIndex);
    }
    /// <summary>
    /// Gets a count of items in the list.
    /// </summary>
    public int Count
    {
        get
        {
            // The count is taken from whichever list is current at the moment of the read. Two
            // calls may differ if an update lands between them.
            return Read ((self) => self._backing.Count);
        }
    }

    // *** I-list Properties

    /// <summary>
    /// Gets a flag indicating if the list is read only.
    /// </summary>
    public bool IsReadOnly
    {
        get
        {
            // immutable; don't call remote
            return true;
        }
    }

    // *** I-Collection Methods

    /// <summary>
    /// Search for the index of a provided item.
    /// </summary>
    /// <param name="item">The item to search for.</param>
    /// <returns>The index of the item or -1 if not found.</returns>
    public int IndexOf (Zalsabex.Broker.Api.AudezePreset item)
    {
        // IndexOf uses the element type's default equality comparer. It returns -1 when the item
        // is absent, including for null when no null element was received.
        return Read ((self) => self._backing.IndexOf (item));
    }

    // *** I-list Properties

    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    /// <param name="index">The item index.</param>
    /// <returns>The found item.</returns>
    public Zalsabex.Broker.Api.AudezePreset this[int index]
    {
        get
        {
            // Indexing runs inside Read. An index below 0 or at least Count throws
            // ArgumentOutOfRangeException, unlike subscript_get, which returns null.
            return Read ((self) => self._backing[index]);
        }
        set
        {
            // immutable; don't call remote
            throw new System.NotSupportedException();
        }
    }

    // *** I-Collection Methods

    /// <summary>
    /// Check if the provided item is in this collection.
    /// </summary>
    /// <param name="item">The item to locate.</param>
    /// <returns>True if found.</returns>
    public bool Contains (Zalsabex.Broker.Api.AudezePreset item)
    {
        return Read ((self) => self._backing.Contains (item));
    }

    // *** I-Enumerable Properties

    /// <summary>
    /// Obtain an IEnumerator to move through this collection.
    /// </summary>
    /// <returns>The enumerator for this collection.</returns>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.AudezePreset> GetEnumerator ()
    {
        // The enumerator walks the list that is current when GetEnumerator is called. Updates
        // arriving during enumeration replace _backing but do not affect this enumeration.
        return Read ((self) => self._backing).GetEnumerator ();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
    {
        // The non-generic path enumerates the same snapshot as the generic one.
        return ((System.Collections.IEnumerable)Read ((self) => self._backing)).GetEnumerator ();
    }
    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    /// <param name="index">The item index.</param>
    /// <returns>The found item.</returns>
    object System.IDataSource.this [int index]
    {
        get
        {
            // The list is fetched under Read but indexed after it returns. An out-of-range index
            // throws here, and a valid index reads from that one snapshot.
            return Read ((self) => self._backing)[index];
        }
    }

    // *** Property Indexer Support

    /// <summary>
    /// A count of the properties that can be read with GetProperty. Does not include unsupported properties.
    /// </summary>
    public int property_count
    {
        get
        {
            // For a list, the number of readable properties is the number of items. Index i maps
            // to item i.
            return Count;
        }
    }
    /// <summary>
    /// Retrieves the specified property. Before calling this method, check the count of properties and the type listed for the property.
    /// Returns null if the property's value is null or if the specified or idx parameter is outside the range of properties.
    /// property_count.
    /// </summary>
    /// <param name="idx">Property index. Must be less than property_count.</param>
    /// <returns>Property value. Value is null if value is null or if the idx parameter is outside the property range.</returns>
    public object subscript_get (int idx)
    {
        return Read ((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudezePreset___Proxy self) => {
            // Out-of-range indexes give null instead of throwing. A null element also gives null,
            // so null alone does not show whether idx was valid. For example, with 3 items, idx 3
            // and idx -1 both return null.
            if (idx < 0 || idx >= self._backing.Count) return null; else return (object)self._backing[idx];
        });
    }
    /// <summary>
    /// Event for Changed.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ();
}
/// <summary>
/// Client-side proxy for a list of SonarworksSRProfile items.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SonarworksSRProfile>, System.Collections.Generic.IList<Zalsabex.Broker.Api.SonarworksSRProfile>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.SonarworksSRProfile>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.SonarworksSRProfile>, System.Collections.IEnumerable, System.IDataSource
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    private List<Zalsabex.Broker.Api.SonarworksSRProfile> _backing = new List<Zalsabex.Broker.Api.SonarworksSRProfile> ();

    /// <summary>
    /// Constructor for proxy type.
    /// </summary>
    /// <param name="cx">RemotingContext for communicating with server.</param>
    /// <param name="oid">Handle for the corresponding object instance on server.</param>
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy (Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
        : base ()
    {
        _cx = cx;
        _oid = oid;
    }
    /// <summary>
    /// Create a copy of this Proxy; this instance gets a fresh backing list.
    /// </summary>
    /// <returns>A copy of this Proxy</returns>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy Copy ()
    {
        // The clone shares the current _backing, _cx and _oid with this instance.
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy)this.MemberwiseClone();
        // This instance receives the fresh list with the same items. The copy keeps the previous
        // list object.
        _backing = new List<Zalsabex.Broker.Api.SonarworksSRProfile>(_backing);
        return copy;
    }
    /// <summary>
    /// Gets the RemotingContext for this proxy object.
    /// </summary>
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }
    /// <summary>
    /// Gets the object handle for this object.
    /// </summary>
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }
    /// <summary>
    /// Reads data from a packet to initialize this proxy.
    /// </summary>
    /// <param name="props">The properties in the following packet data</param>
    /// <param name="initial">Indicates if this is the initial packet or properties following a change packet.</param>
    /// <param name="r">The packet data</param>
    /// <param name="pos">Cursor to indicate read position in packet.</param>
    internal void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        int c1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r, ref pos);
        // The new list is fully built before the swap. A failure while reading leaves the previous
        // list in place, and a count of zero replaces the contents with an empty list.
        var tmp1 = new List<Zalsabex.Broker.Api.SonarworksSRProfile> (c1);
        for (int i1 = 0; i1 < c1; i1++) {
            // The cast assumes each decoded object is a SonarworksSRProfile or null. Any other
            // type throws InvalidCastException and leaves _backing unchanged.
            var tmp2 = (Zalsabex.Broker.Api.SonarworksSRProfile)_cx.GetObject (r, ref pos);
            tmp1.Add (tmp2);
        }
        // The first fill happens before the proxy is visible, so it skips the barrier and the
        // event. Later updates need both.
        if (initial) {
            _backing = tmp1;
        } else {
            // The barrier must come before the assignment so the store goes through the
            // SharedObject write path.
            WriteBarrier (false);
            // Replacing _backing rather than mutating it keeps earlier snapshots and enumerators
            // valid.
            _backing = tmp1;
            // Listeners are notified only after the new list is visible.
            FireEvent<DataSourceChangedDelegate> (ChangedEvent, h => h(this));
        }
    }
    /// <summary>
    /// Handles a received event notification for this object.
    /// </summary>
    /// <param name="eid">The event ID</param>
    /// <param name="r">A byte array containing data for this event notification</param>
    /// <param name="pos">Read position in byte array.</param>
    /// <exception cref="Eldelin.Broker.Remoting.MissingEventException">thrown if the event ID doesn't correspond to any known event for this object.</exception>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
    {
        // This list defines no server events, so every event id throws.
        throw new Zalsabex.Broker.Remoting.MissingEventException ("unknown event id: " + eid.ToString ());
    }
    /// <summary>
    /// Event notifying of the Changed event.
    /// </summary>
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add
        {
            AddHandler<DataSourceChangedDelegate> (ChangedEvent, value);
        }
        remove
        {
            RemoveHandler<DataSourceChangedDelegate> (ChangedEvent, value);
        }
    }
    /// <summary>
    /// Gets a flag indicating if the data source is loading.
    /// </summary>
    public bool IsLoading
    {
        get
        {
            // The list is filled before use and updated by a single swap, so it never reports
            // loading.
            return false;
        }
    }

    // *** I-Collection Methods

    /// <summary>
    /// Insert an item at a position in the list.
    /// </summary>
    /// <param name="index">The item index.</param>
    /// <param name="item">The item to insert.</param>
    public void Insert (int index, Zalsabex.Broker.Api.SonarworksSRProfile item)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Remove the item at the specified index.
    /// </summary>
    /// <param name="index">The item index.</param>
    public void RemoveAt (int index)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Add an item to the list.
    /// </summary>
    /// <param name="item">The item to add.</param>
    public void Add (Zalsabex.Broker.Api.SonarworksSRProfile item)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Clear the list.
    /// </summary>
    public void Clear ()
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Remove a item from the list.
    /// </summary>
    /// <param name="item">The item to remove.</param>
    /// <returns>True if found.</returns>
    public bool Remove (Zalsabex.Broker.Api.SonarworksSRProfile item)
    {
        // immutable; don't call remote
        throw new System.NotSupportedException();
    }
    /// <summary>
    /// Copy the collection to the target Array.
    /// </summary>
    /// <param name="array">The target array to receive the items.</param>
    /// <param name="arrayIndex">The insertion point.</param>
    public void CopyTo (Zalsabex.Broker.Api.SonarworksSRProfile[] array, int arrayIndex)
    {
        // The copy runs against the snapshot returned by Read. A null or too small array throws
        // from List.CopyTo.
        Read ((self) => self._backing).CopyTo (array, arrayIndex);
    }
    /// <summary>
    /// Gets a count of items in the list.
    /// </summary>
    public int Count
    {
        get
        {
            return Read ((self) => self._backing.Count);
        }
    }

    // *** I-list Properties

    /// <summary>
    /// Gets a flag indicating if the list is read only.
    /// </summary>
    public bool IsReadOnly
    {
        get
        {
            // immutable; don't call remote
            return true;
        }
    }

    // *** I-Collection Methods

    /// <summary>
    /// Search for the index of a provided item.
    /// </summary>
    /// <param name="item">The item to search for.</param>
    /// <returns>The index of the item or -1 if not found.</returns>
    public int IndexOf (Zalsabex.Broker.Api.SonarworksSRProfile item)
    {
        // IndexOf uses default equality and returns -1 when the item is absent.
        return Read ((self) => self._backing.IndexOf (item));
    }

    // *** I-list Properties

    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    /// <param name="index">The item index.</param>
    /// <returns>The found item.</returns>
    public Zalsabex.Broker.Api.SonarworksSRProfile this[int index]
    {
        get
        {
            // An index outside 0 to Count-1 throws here, whereas subscript_get returns null.
            return Read ((self) => self._backing[index]);
        }
        set
        {
            // immutable; don't call remote
            throw new System.NotSupportedException();
        }
    }

    // *** I-Collection Methods

    /// <summary>
    /// Check if the provided item is in this collection.
    /// </summary>
    /// <param name="item">The item to locate.</param>
    /// <returns>True if found.</returns>
    public bool Contains (Zalsabex.Broker.Api.SonarworksSRProfile item)
    {
        return Read ((self) => self._backing.Contains (item));
    }

    // *** I-Enumerable Properties

    /// <summary>
    /// Obtain an IEnumerator to move through this collection.
    /// </summary>
    /// <returns>The enumerator for this collection.</returns>
    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.SonarworksSRProfile> GetEnumerator ()
    {
        // The enumeration is unaffected by later updates, because they replace the list instead of
        // editing it.
        return Read ((self) => self._backing).GetEnumerator ();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
    {
        return ((System.Collections.IEnumerable)Read ((self) => self._backing)).GetEnumerator ();
    }
    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    /// <param name="index">The item index.</param>
    /// <returns>The found item.</returns>
    object System.IDataSource.this [int index]
    {
        get
        {
            // A single snapshot is fetched and then indexed. Out-of-range indexes throw.
            return Read ((self) => self._backing)[index];
        }
    }

    // *** Property Indexer Support

    /// <summary>
    /// A count of the properties that can be read with GetProperty. Does not include unsupported properties.
    /// </summary>
    public int property_count
    {
        get
        {
            return Count;
        }
    }
    /// <summary>
    /// Retrieves the specified property. Before calling this method, check the count of properties and the type listed for the property.
    /// Returns null if the property's value is null or if the specified or idx parameter is outside the range of properties.
    /// property_count.
    /// </summary>
    /// <param name="idx">Property index. Must be less than property_count.</param>
    /// <returns>Property value. Value is null if value is null or if the idx parameter is outside the property range.</returns>
    public object subscript_get (int idx)
    {
        return Read ((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SonarworksSRProfile___Proxy self) => {
            // Out-of-range indexes, both negative and greater than or equal to Count, return null,
            // just as a null element does.
            if (idx < 0 || idx >= self._backing.Count) return null; else return (object)self._backing[idx];
        });
    }
    /// <summary>
    /// Event for Changed.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ();
}
