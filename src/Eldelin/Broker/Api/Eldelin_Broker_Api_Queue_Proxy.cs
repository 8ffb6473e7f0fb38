/*
 * A client-side proxy for one remote queue object, named by a remoting context and an object id.
 * Populate decodes a byte buffer of property updates into six cached fields, and the property
 * getters read those fields back through base.Read. Each queue command is posted through Post,
 * serialized into a MemoryStream and sent with CallMethod using the object id and a fixed method
 * number. Calls that return data decode the reply bytes and hand the result to the caller's
 * callback via clientcx.Post. After every non-initial update the shared Changed event fires with
 * this proxy as its argument.
 */
#pragma warning disable 414,3021
namespace Eldelin.Broker.Api 
{
public class Eldelin_Broker_Api_Queue_Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Queue_Proxy, Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    Zalsabex.Broker.Api.Queue
{
    /// <summary>
    /// Static, so every proxy instance passes this same Event object to AddHandler, RemoveHandler
    /// and FireEvent; handlers receive the proxy that changed as their argument.
    /// </summary>
    static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Queue>> Eldelin_Broker_Api_Queue_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.Queue>>();
    /// <summary>
    /// Context used for every object encode and decode and every remote call; _oid below names the
    /// remote object in each CallMethod.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Cached property values, written only by Reset and Populate and read by the getters; they
    /// hold defaults until the first Populate.
    /// </summary>
    private Zalsabex.Broker.Api.Zone _backing__Eldelin_Broker_Api_Queue_zone;
    private System.Nullable<int> _backing__Eldelin_Broker_Api_Queue_currentitemindex;
    private int _backing__Eldelin_Broker_Api_Queue_lengthseconds;
    private int _backing__Eldelin_Broker_Api_Queue_count;
    private int _backing__Eldelin_Broker_Api_Queue_lengthsecondsremaining;
    private int _backing__Eldelin_Broker_Api_Queue_trackcountremaining;
    
    internal Eldelin_Broker_Api_Queue_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares _cx, _oid and the cached zone
    /// reference with this instance.
    /// </summary>
    protected override Eldelin_Broker_Api_Queue_Proxy Copy()
    {
        var ret = (Eldelin_Broker_Api_Queue_Proxy) base.MemberwiseClone();
        return ret;
    }
    
    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }
    
    /// <summary>
    /// Puts every cached field back to its default so that a property missing from an update
    /// message ends up at its default instead of keeping a stale value.
    /// </summary>
    internal void Reset() 
    {
        _backing__Eldelin_Broker_Api_Queue_zone = null;
        _backing__Eldelin_Broker_Api_Queue_currentitemindex = default(System.Nullable<int>);
        _backing__Eldelin_Broker_Api_Queue_lengthseconds = 0;
        _backing__Eldelin_Broker_Api_Queue_count = 0;
        _backing__Eldelin_Broker_Api_Queue_lengthsecondsremaining = 0;
        _backing__Eldelin_Broker_Api_Queue_trackcountremaining = 0;
    }

    /// <summary>
    /// Reads property ids as flex integers until it reads an id of zero, maps each through props to
    /// a LocalId and decodes the value that follows into the matching field. pos is passed by ref,
    /// so the caller continues right after the zero terminator. For example, an update that carries
    /// only the id for LocalId 4 followed by the integer 7 and then 0 leaves Count at 7 and every
    /// other field at its reset default.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The initial load writes into a fresh proxy without clearing it, while later updates call
        // WriteBarrier(false) and then clear all fields before they are rewritten.
        if (!initial) 
        {
            WriteBarrier(false);
            Reset();
        }
        
        int pid;
        while((pid=Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0)
        {
            // pid indexes props directly, so each wire id must have an entry there; the entry's
            // LocalId, not pid itself, chooses the field.
            var p = props[pid];
            switch (p.LocalId)
            {
                case 1:
                    // The zone arrives as an object reference that the context decodes, so it may
                    // be a proxy object shared with other code rather than a plain value.
                    _backing__Eldelin_Broker_Api_Queue_zone = (Zalsabex.Broker.Api.Zone) _cx.GetObject(r,ref pos);
                    break;
                
                case 2:
                    // Unlike the other fields this one is optional, so after decoding it can hold
                    // no value.
                    _backing__Eldelin_Broker_Api_Queue_currentitemindex = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger (r,ref pos);
                    break;
                
                case 3:
                    _backing__Eldelin_Broker_Api_Queue_lengthseconds = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r,ref pos);
                    break;
                
                case 4:
                    _backing__Eldelin_Broker_Api_Queue_count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r,ref pos);
                    break;
                
                case 5:
                    _backing__Eldelin_Broker_Api_Queue_lengthsecondsremaining = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r,ref pos);
                    break;
                
                case 6:
                    _backing__Eldelin_Broker_Api_Queue_trackcountremaining = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger (r,ref pos);
                    break;
                

                // Unknown properties are skipped through their mapping so that pos moves past
                // their value; without this the next id would be read from the middle of the
                // value.
                default:
                    p.Skip(r,ref pos);
                    break;
            }
        }
        
        // Fires only after all fields of the update are written, so handlers see the complete new
        // state; the initial load raises no event.
        if (!initial) FireEvent<System.Action<Zalsabex.Broker.Api.Queue>>(Eldelin_Broker_Api_Queue_ChangedEvent, h => h( this ));
    }
    
    /// <summary>
    /// This type defines no remote events, so every event id reaches the default case and throws
    /// MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos)
    {
        switch(eid)
        {

            default:
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
        }
    }
    
    /**
    * Signalled when there is a change
    */
    event System.Action<Zalsabex.Broker.Api.Queue> Zalsabex.Broker.Api.Queue.Changed {
        add { base.AddHandler(Eldelin_Broker_Api_Queue_ChangedEvent,value);}
        remove { base.RemoveHandler(Eldelin_Broker_Api_Queue_ChangedEvent,value);}
    }
    
    /**
    * Play a particular item on the queue
    */
    void Zalsabex.Broker.Api.Queue.Play(Zalsabex.Broker.Api.TransportItem item)
    {
        // Serializes the item as an object reference and calls remote method 156 without a result
        // callback, so the caller gets no completion or error report.
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                _cx.PutObject(item,mo,false);
                _cx.CallMethod(_oid,156,mo.ToArray());
            }           
        });
    }
    /**
    * Play a particular track on the queue. 
    */
    void Zalsabex.Broker.Api.Queue.Play(Zalsabex.Broker.Api.TransportTrack item)
    {
        // Same wire shape as the TransportItem overload; only the method number 157 tells the two
        // apart on the remote side.
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                _cx.PutObject(item,mo,false);
                _cx.CallMethod(_oid,157,mo.ToArray());
            }           
        });
    }
    /**
    * Play a particular item on the queue, and continue to play from there to the end of the
    * queue.
    */
    void Zalsabex.Broker.Api.Queue.PlayFromHere(Zalsabex.Broker.Api.TransportItem item)
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                _cx.PutObject(item,mo,false);
                _cx.CallMethod(_oid,158,mo.ToArray());
            }           
        });
    }
    /**
    * Play a particular track on the queue, and continue to play from there to the end of the
    * queue.
    */
    void Zalsabex.Broker.Api.Queue.PlayFromHere(Zalsabex.Broker.Api.TransportTrack item)
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                _cx.PutObject(item,mo,false);
                _cx.CallMethod(_oid,159,mo.ToArray());
            }           
        });
    }
    /**
    * Play a particular item (identified by its transport item id) on the queue, and continue
    * to play from there to the end of the queue.
    */
    void Zalsabex.Broker.Api.Queue.PlayFromHere(long transpor_item_id)
    {
        // Sends the raw id with WriteLong instead of an object reference, using method 160.
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong ( transpor_item_id , mo );
                _cx.CallMethod(_oid,160,mo.ToArray());
            }           
        });
    }
    /**
    * Remove a set of items from the queue
    */
    void Zalsabex.Broker.Api.Queue.RemoveItems(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TransportItem> items)
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                // The count and the items are enclosed in a length prefix that EndLengthPrefix
                // completes. Count enumerates items once and foreach enumerates it again, so the
                // sequence must yield the same items both times or the written count will not
                // match the objects that follow.
                int len_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix ( mo );
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger ( System.Linq.Enumerable.Count ( items ), mo );
                foreach (var item in items)
                {
                    _cx.PutObject(item,mo,false);
                }

                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix ( mo , len_items );
                _cx.CallMethod(_oid,161,mo.ToArray());
            }           
        });
    }
    /**
    * Move a set of items within the queue. Pending the underlying changes to the remoting 
    * transport, cb_done will currently return a bytearray; the value passed should be ignored
    */
    void Zalsabex.Broker.Api.Queue.MoveItems(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TransportItem> items,Zalsabex.Broker.Api.InsertionPoint insertionpoint,Zalsabex.Broker.Api.TransportItem relative_to_item,Base.ResultCallback cb_done)
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                int len_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix ( mo );
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger ( System.Linq.Enumerable.Count ( items ), mo );
                foreach (var item in items)
                {
                    _cx.PutObject(item,mo,false);
                }

                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix ( mo , len_items );
                // The insertion point is written as its integer value after the item list and
                // before the relative item; the remote side decodes this order.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger ( (int)insertionpoint , mo );
                _cx.PutObject(relative_to_item,mo,false);
                
                // The reply bytes are wrapped in a Base.Result and posted to clientcx; when
                // cb_done is null the reply is discarded.
                _cx.CallMethod(_oid,162,mo.ToArray(),new Base.ResultCallback<byte[]>(result => { if (cb_done!=null) clientcx.Post(()=>cb_done(new Base.Result(result))); }));
           }        
        });
    }
    void Zalsabex.Broker.Api.Queue.ItemsQuery(Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>> cb_result)
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                // Sends an empty payload. On success one object is decoded from offset 0 of the
                // reply and cast to the query type; on failure the failed result is passed on
                // without decoding.
                _cx.CallMethod(_oid,163,mo.ToArray(),new Base.ResultCallback<byte[]>(result =>
                { 
                    if (result.IsSuccess) 
                    {
                        int pos=0;
                        var x = result.Value;
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>) _cx.GetObject(x,ref pos);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>>(ret))); 
                    }
                    else 
                    { 
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.TransportItem>>(result)));    
                    }
                }));
           }        
        });
    }
    void Zalsabex.Broker.Api.Queue.GetItems(Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem>> cb_result)
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                _cx.CallMethod(_oid,164,mo.ToArray(),new Base.ResultCallback<byte[]>(result =>
                { 
                    if (result.IsSuccess) 
                    {
                        int pos=0;
                        var x = result.Value;
                        // The first integer of the reply is read only to move pos past it; the
                        // second is the item count. For a count of 3, three objects are decoded in
                        // order into a list with capacity 3, and a count of 0 gives an empty list.
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger ( x , ref pos );
                        var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger ( x , ref pos );
                        System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem> ret = new System.Collections.Generic.List<Zalsabex.Broker.Api.TransportItem>(count);
                        for (int i = 0; i < count; i++)
                        {
                            var item = (Zalsabex.Broker.Api.TransportItem) _cx.GetObject(x,ref pos);
                            ret.Add(item);
                        }

                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem>>(ret))); 
                    }
                    else 
                    { 
                        // Failure results are converted to the list result type and forwarded, so
                        // the callback learns of remote errors as well as successes.
                        if (cb_result!=null) clientcx.Post(()=>cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TransportItem>>(result)));    
                    }
                }));
           }        
        });
    }
    /**
    * Clears the entire queue
    */
    void Zalsabex.Broker.Api.Queue.RemoveAll()
    {
        Post((clientcx) => 
        {
            using(var mo = new System.IO.MemoryStream())
            {
                // Takes no arguments, so it sends an empty payload to method 165 without a result
                // callback.
                _cx.CallMethod(_oid,165,mo.ToArray());
            }           
        });
    }
    /**
    * The zone that this queue corresponds to.
    */
    Zalsabex.Broker.Api.Zone Zalsabex.Broker.Api.Queue.Zone { 
        // Each getter returns the value stored by the last Populate, read through base.Read with a
        // lambda over the instance; no remote call is made.
        get {return base.Read(_ => _._backing__Eldelin_Broker_Api_Queue_zone);}
    }
    
    /**
    * The index of the item being played.
    */
    System.Nullable<int> Zalsabex.Broker.Api.Queue.CurrentItemIndex { 
        // No value after construction or Reset, or when the last update decoded none.
        get {return base.Read(_ => _._backing__Eldelin_Broker_Api_Queue_currentitemindex);}
    }
    
    /**
    * The total number of seconds of music in the queue
    */
    int Zalsabex.Broker.Api.Queue.LengthSeconds { 
        get {return base.Read(_ => _._backing__Eldelin_Broker_Api_Queue_lengthseconds);}
    }
    
    /**
    * The total number of items in the queue
    */
    int Zalsabex.Broker.Api.Queue.Count { 
        get {return base.Read(_ => _._backing__Eldelin_Broker_Api_Queue_count);}
    }
    
    /**
    * The total number of seconds of music remaining in the queue (i.e. from the first
    * item not yet played). This excludes the time for the currently playing track.
    */
    int Zalsabex.Broker.Api.Queue.LengthSecondsRemaining { 
        get {return base.Read(_ => _._backing__Eldelin_Broker_Api_Queue_lengthsecondsremaining);}
    }
    
    /**
    * The total number of tracks remaining in the queue (i.e. from the first item not
    * yet played). This excludes the currently playing track.
    */
    int Zalsabex.Broker.Api.Queue.TrackCountRemaining { 
        get {return base.Read(_ => _._backing__Eldelin_Broker_Api_Queue_trackcountremaining);}
    }
}
}
#pragma warning restore
