/// <summary>
/// Forwards the VirtualQuery interface over a remoting context: each interface method queues work
/// through Post, serializes its arguments into a byte payload, and sends it with _cx.CallMethod
/// using _oid and a fixed method id. Replies are decoded and handed to the caller's callback
/// through clientcx.Post. Property values arrive separately through Populate, which fills three
/// backing fields that the Count, SelectedCount and Sections getters read through Read. Events
/// pushed from the other side come in through NotifyEvent and reach handlers registered via the
/// Page, Changed and DataChanged accessors. Populate also raises Changed, but only on non-initial
/// updates.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy : global::Eldelin.Concurrency.SharedObject<global::Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy, global::Zalsabex.Broker.RemotingThread>, global::Zalsabex.Broker.Remoting.IReferenceTypeProxy, global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>, global::System.IDisposable
{
    /// <summary>
    /// Remoting context used for every outgoing call, for decoding objects in payloads, and for
    /// serializing element arguments; it is also exposed as IReferenceTypeProxy.Context.
    /// </summary>
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Identifier passed as the first argument of every CallMethod here and exposed as
    /// IReferenceTypeProxy.ObjectId, so each call is addressed to the same object on the other
    /// side.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Cached value of Count, written only by Populate and Reset; it stays 0 until a mapping with
    /// LocalId 1 is read.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count;

    private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount;

    /// <summary>
    /// Cached Sections list, decoded by _cx.GetObject in Populate; it is null before the first
    /// mapping with LocalId 3 arrives and again after any Reset.
    /// </summary>
    private global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections;

    /// <summary>
    /// Static, so a single Event instance serves as the key for Page handlers across all instances
    /// of this class; FireEvent passes this, which lets handlers tell which query raised it.
    /// </summary>
    private static global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>, int, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent = new global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>, int, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>>>();

    /// <summary>
    /// Key for Changed handlers, fired at the end of every non-initial Populate after the backing
    /// fields have been rewritten.
    /// </summary>
    private static global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent = new global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>>>();

    /// <summary>
    /// Key for DataChanged handlers, fired when NotifyEvent receives event id 224; that event
    /// carries no payload.
    /// </summary>
    private static global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent = new global::Eldelin.Concurrency.Event<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>>>();

    /// <summary>
    /// Only stores its inputs; the backing fields start at 0, 0 and null until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy(global::Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// The copy is a MemberwiseClone, so the copy and the original share the same _cx, the same
    /// _oid and the same Sections list reference, while count and selected count are copied by
    /// value.
    /// </summary>
    protected override global::Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy Copy()
    {
        var copy = (global::Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy)this.MemberwiseClone();
        return copy;
    }

    global::Zalsabex.Broker.Remoting.IRemotingContext global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }

    long global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }

    /// <summary>
    /// Clears every cached property to its default so that a later Populate only keeps the values
    /// present in its own message.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections = null;
    }

    /// <summary>
    /// Reads property mappings from r starting at pos and leaves pos just past the terminating zero
    /// key, so the caller can continue reading after this object. When initial is true the fields
    /// are filled without a barrier, without a reset and without an event.
    /// </summary>
    internal void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On an update, WriteBarrier(false) comes before Reset so the clearing and the refill go
        // through the barrier together. Without Reset, a property missing from the message would
        // keep its old value.
        if (!initial)
        {
            this.WriteBarrier(false);
            this.Reset();
        }
        int k;
        // Each key is a flex int that indexes props; a key of 0 ends the list. For example, keys 5
        // then 0, where props[5].LocalId is 1, read one integer into count and then stop. A
        // nonzero key must be a valid index into props.
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire key is translated through props, so the cases below switch on LocalId
            // rather than on the key itself.
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    // Sections is decoded as an object through _cx.GetObject and cast. A decoded
                    // value of another type makes the cast throw InvalidCastException.
                    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.VirtualQuerySection>)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // Unknown mappings are still consumed through Skip so that pos stays aligned
                    // with the next key; without it the next flex int would be read from inside
                    // this value.
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Changed is raised only after the whole loop, so handlers see all fields from this
        // message rather than a partly updated set.
        if (!initial)
        {
            this.FireEvent<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>>>(
                Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent,
                h => h(this));
        }
    }

    /// <summary>
    /// Decodes the payload of a pushed event from r at pos and raises the matching local event; ids
    /// other than 222 and 224 throw MissingEventException.
    /// </summary>
    void global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            // Page event: reads an integer passed to handlers as the second argument, then a
            // second integer that is discarded, then an element count followed by that many
            // objects.
            case 222:
            {
                int arg2 = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // This value is read only to advance pos; dropping the read would shift the count
                // and every element that follows.
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // The count sizes the list and bounds the loop. For example, 3 gives a list with
                // capacity 3 and three GetObject reads. A negative count makes the List
                // constructor throw ArgumentOutOfRangeException.
                int count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>> arg3 =
                    new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>(count);
                for (int i = 0; i < count; i++)
                {
                    var element = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                    arg3.Add(element);
                }
                // arg2 and arg3 are captured locals, so each handler receives the same list
                // instance.
                this.FireEvent<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>, int, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>>>(
                    Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent,
                    h => h(this, arg2, arg3));
                break;
            }
            case 224:
                this.FireEvent<global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>>>(
                    Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent,
                    h => h(this));
                break;
            default:
                // The message includes the id, for example "unknown event id: 7". Nothing further
                // is read from r, so pos is left where it was.
                throw new global::Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
        }
    }

    /// <summary>
    /// Page, Changed and DataChanged all forward add and remove to AddHandler and RemoveHandler,
    /// keyed by the matching static Event field.
    /// </summary>
    event global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>, int, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>> global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.Page
    {
        add
        {
            this.AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent, value);
        }
        remove
        {
            this.RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent, value);
        }
    }

    event global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>> global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.Changed
    {
        add
        {
            this.AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent, value);
        }
        remove
        {
            this.RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent, value);
        }
    }

    event global::System.Action<global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>> global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.DataChanged
    {
        add
        {
            this.AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent, value);
        }
        remove
        {
            this.RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent, value);
        }
    }

    /// <summary>
    /// Sends pagen under method id 1167. When cb_result is null the call is still made and the
    /// outcome is dropped. Otherwise the byte result is wrapped in a Base.Result and delivered
    /// through clientcx.Post.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.RetainPage(int pagen, global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            // stream.ToArray returns a separate array, so the stream can be disposed when the
            // using block ends without affecting the payload CallMethod received.
            using (var stream = new global::System.IO.MemoryStream())
            {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(pagen, stream);
                _cx.CallMethod(_oid, 1167, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Same shape as RetainPage, sending pagen under method id 1168.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.ReleasePage(int pagen, global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(pagen, stream);
                _cx.CallMethod(_oid, 1168, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Sends an empty payload under method id 1169. On success the reply is decoded into TrackBase
    /// objects; on failure the result is converted to Base.Result and passed on unchanged in a
    /// typed wrapper.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.GetSelected(global::Base.ResultCallback<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase>> cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                _cx.CallMethod(_oid, 1169, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (result.IsSuccess)
                    {
                        int offset = 0;
                        byte[] data = result.Value;
                        // The first integer of the reply is read only to advance offset; the
                        // element count follows it.
                        global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        int count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase> ret =
                            new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.TrackBase>(count);
                        // Decoding runs on success even when cb_result is null, so a malformed
                        // reply can throw here even when nobody is waiting for the list.
                        for (int i = 0; i < count; i++)
                        {
                            var track = (global::Zalsabex.Broker.Api.TrackBase)_cx.GetObject(data, ref offset);
                            ret.Add(track);
                        }
                        if (cb_result != null)
                        {
                            clientcx.Post(() => cb_result(new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase>>(ret)));
                        }
                    }
                    else
                    {
                        if (cb_result != null)
                        {
                            clientcx.Post(() => cb_result(new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase>>((global::Base.Result)result)));
                        }
                    }
                }));
            }
        });
    }

    /// <summary>
    /// SelectAll (id 1170) and SelectNone (id 1171) send empty payloads and report only success or
    /// failure through cb_result.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.SelectAll(global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                _cx.CallMethod(_oid, 1170, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.SelectNone(global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                _cx.CallMethod(_oid, 1171, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Sends the elements under method id 1172 as a length-prefixed block that holds a count
    /// followed by each element written by _cx.PutObject.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.Select(global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>> elements, global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                // The position returned by BeginLengthPrefix must be handed to EndLengthPrefix
                // after the last element, so that the block covers the count and every element.
                int prefixPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                // Enumerable.Count and the foreach each enumerate elements, so the sequence must
                // yield the same items both times; otherwise the count written will not match the
                // number of elements that follow.
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(elements), stream);
                foreach (var element in elements)
                {
                    _cx.PutObject(element, stream, false);
                }
                global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, prefixPos);
                _cx.CallMethod(_oid, 1172, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Same encoding as Select, sent under method id 1173.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.Deselect(global::System.Collections.Generic.IEnumerable<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>> elements, global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                int prefixPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(elements), stream);
                foreach (var element in elements)
                {
                    _cx.PutObject(element, stream, false);
                }
                global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, prefixPos);
                _cx.CallMethod(_oid, 1173, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Sends value under method id 1174 and returns the single integer read from the start of a
    /// successful reply.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.NumericIndexOf(int value, global::Base.ResultCallback<int> index)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(value, stream);
                _cx.CallMethod(_oid, 1174, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (result.IsSuccess)
                    {
                        int offset = 0;
                        byte[] data = result.Value;
                        // Only the first integer of the reply is read; any further bytes are
                        // ignored.
                        int ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        if (index != null)
                        {
                            clientcx.Post(() => index(new global::Base.Result<int>(ret)));
                        }
                    }
                    else
                    {
                        if (index != null)
                        {
                            clientcx.Post(() => index(new global::Base.Result<int>((global::Base.Result)result)));
                        }
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Sends the string first and then mode cast to int under method id 1175; the reply is decoded
    /// the same way as in NumericIndexOf.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.AlphaIndexOf(string value, global::Zalsabex.Broker.Api.AlphaIndexOfMode mode, global::Base.ResultCallback<int> index)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(value, stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, stream);
                _cx.CallMethod(_oid, 1175, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (result.IsSuccess)
                    {
                        int offset = 0;
                        byte[] data = result.Value;
                        int ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        if (index != null)
                        {
                            clientcx.Post(() => index(new global::Base.Result<int>(ret)));
                        }
                    }
                    else
                    {
                        if (index != null)
                        {
                            clientcx.Post(() => index(new global::Base.Result<int>((global::Base.Result)result)));
                        }
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Encodes prefix as nested length-prefixed lists under method id 1176. For example,
    /// [[a,b],[c]] is written as an outer prefix, count 2, an inner prefix, count 2, a, b, end, an
    /// inner prefix, count 1, c, end, then the outer end.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.AlphaNavNextChars(global::System.Collections.Generic.IList<global::System.Collections.Generic.IList<char>> prefix, global::Base.ResultCallback<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.HistogramItem<char>>> chars)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                // prefix.Count is read before any element, so a null prefix throws inside the
                // posted work before anything is sent.
                int outerPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(prefix.Count, stream);
                foreach (global::System.Collections.Generic.IList<char> group in prefix)
                {
                    int innerPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                    global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(group.Count, stream);
                    foreach (char c in group)
                    {
                        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteChar(c, stream);
                    }
                    global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, innerPos);
                }
                global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, outerPos);
                _cx.CallMethod(_oid, 1176, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (result.IsSuccess)
                    {
                        int offset = 0;
                        byte[] data = result.Value;
                        // As in GetSelected, the first integer is read only to advance offset
                        // before the item count.
                        global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        int count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.HistogramItem<char>> ret =
                            new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.HistogramItem<char>>(count);
                        for (int i = 0; i < count; i++)
                        {
                            var item = (global::Zalsabex.Broker.Api.HistogramItem<char>)_cx.GetObject(data, ref offset);
                            ret.Add(item);
                        }
                        if (chars != null)
                        {
                            clientcx.Post(() => chars(new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.HistogramItem<char>>>(ret)));
                        }
                    }
                    else
                    {
                        if (chars != null)
                        {
                            clientcx.Post(() => chars(new global::Base.Result<global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.HistogramItem<char>>>((global::Base.Result)result)));
                        }
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Uses the same nested encoding of prefix as AlphaNavNextChars, sent under method id 1177, and
    /// returns a single integer read from the start of the reply.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.AlphaNavIndexOf(global::System.Collections.Generic.IList<global::System.Collections.Generic.IList<char>> prefix, global::Base.ResultCallback<int> index)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                int outerPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(prefix.Count, stream);
                foreach (global::System.Collections.Generic.IList<char> group in prefix)
                {
                    int innerPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
                    global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(group.Count, stream);
                    foreach (char c in group)
                    {
                        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteChar(c, stream);
                    }
                    global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, innerPos);
                }
                global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, outerPos);
                _cx.CallMethod(_oid, 1177, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (result.IsSuccess)
                    {
                        int offset = 0;
                        byte[] data = result.Value;
                        int ret = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(data, ref offset);
                        if (index != null)
                        {
                            clientcx.Post(() => index(new global::Base.Result<int>(ret)));
                        }
                    }
                    else
                    {
                        if (index != null)
                        {
                            clientcx.Post(() => index(new global::Base.Result<int>((global::Base.Result)result)));
                        }
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Writes one element through _cx.PutObject followed by the isrange flag, under method id 1178;
    /// the order of the two must match what the receiver reads.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.SelectToggle(global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite> api_e, bool isrange, global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                _cx.PutObject(api_e, stream, false);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(isrange, stream);
                _cx.CallMethod(_oid, 1178, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Writes both elements in argument order and then the val flag, under method id 1179; swapping
    /// api_e1 and api_e2 changes what is sent.
    /// </summary>
    void global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.SelectRange(global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite> api_e1, global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite> api_e2, bool val, global::Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                _cx.PutObject(api_e1, stream, false);
                _cx.PutObject(api_e2, stream, false);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val, stream);
                _cx.CallMethod(_oid, 1179, stream.ToArray(), new global::Base.ResultCallback<byte[]>(result =>
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new global::Base.Result(result)));
                    }
                }));
            }
        });
    }

    /// <summary>
    /// Posts an empty call under method id 1180 and passes no callback, so nothing observes its
    /// outcome. The cached fields and registered handlers are left as they are.
    /// </summary>
    void global::System.IDisposable.Dispose()
    {
        Post(clientcx =>
        {
            using (var stream = new global::System.IO.MemoryStream())
            {
                _cx.CallMethod(_oid, 1180, stream.ToArray());
            }
        });
    }

    /// <summary>
    /// Count, SelectedCount and Sections are read through Read with a selector on self, and they
    /// return whatever the last Populate stored: 0, 0 and null before any mapping arrives or after
    /// a Reset.
    /// </summary>
    int global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.Count
    {
        get
        {
            return this.Read<int>(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count);
        }
    }

    int global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.SelectedCount
    {
        get
        {
            return this.Read<int>(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount);
        }
    }

    /// <summary>
    /// The list returned is the instance decoded in Populate; a later update that replaces it does
    /// not change a reference a caller already holds.
    /// </summary>
    global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.VirtualQuerySection> global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>.Sections
    {
        get
        {
            return this.Read<global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.VirtualQuerySection>>(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections);
        }
    }
}
