/*
 * Mirrors a remote track group on the client: Populate decodes updates from a byte buffer into a
 * completeness flag and an item list, which the interface getters return through Read. Load
 * serialises offset and count and calls remote method 1135, handing the result bytes back through
 * the client context. Discard calls method 1136 with no arguments. Changed fires only after
 * non-initial updates.
 */
using System;
using System.IO;

using Base;

using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_PerformerTracksGroup_Proxy
  : SharedObject<Eldelin_Broker_Api_PerformerTracksGroup_Proxy, RemotingThread>
  , IReferenceTypeProxy
  , PerformerTracksGroup
  , Browser<PerformerTracksGroup, TrackBrowserItem>
{
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  private bool _backing_iscompleteperformance;
  private DataList<TrackBrowserItem> _backing_items;

  private static Event<Action<PerformerTracksGroup>> ChangedEvent = new Event<Action<PerformerTracksGroup>>();

  internal Eldelin_Broker_Api_PerformerTracksGroup_Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_PerformerTracksGroup_Proxy Copy()
  {
    return (Eldelin_Broker_Api_PerformerTracksGroup_Proxy)MemberwiseClone();
  }

  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /// <summary>
  /// Restores the values an update reads as when it omits a property: false for the flag and null
  /// for the list.
  /// </summary>
  internal void Reset()
  {
    _backing_iscompleteperformance = false;
    _backing_items = null;
  }

  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    if (!initial)
    {
      WriteBarrier(false);
      Reset();
    }
    int k;
    // Reads key/value pairs until a key of 0; the key indexes props, and LocalId 1 is read as a
    // boolean, 2 as an object, and any other is skipped to keep pos aligned.
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      PropertyMapping p = props[k];
      switch (p.LocalId)
      {
        case 1:
          _backing_iscompleteperformance = RemotingUtils.ReadBoolean(r, ref pos);
          break;
        case 2:
          _backing_items = (DataList<TrackBrowserItem>)_cx.GetObject(r, ref pos);
          break;
        default:
          p.Skip(r, ref pos);
          break;
      }
    }
    if (!initial)
      FireEvent<Action<PerformerTracksGroup>>(ChangedEvent, h => h(this));
  }

  /// <summary>
  /// No remote events are handled, so any event id throws.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new MissingEventException("unknown event id: " + eid.ToString());
  }

  event Action<PerformerTracksGroup> Browser<PerformerTracksGroup, TrackBrowserItem>.Changed
  {
    add { AddHandler<Action<PerformerTracksGroup>>(ChangedEvent, value); }
    remove { RemoveHandler<Action<PerformerTracksGroup>>(ChangedEvent, value); }
  }

  void Browser<PerformerTracksGroup, TrackBrowserItem>.Load(int offset, int count, ResultCallback cb_result)
  {
    Post((ClientContext clientcx) =>
    {
      using (MemoryStream ms = new MemoryStream())
      {
        // Arguments go into one buffer as offset then count, each via WriteInteger.
        RemotingUtils.WriteInteger(offset, ms);
        RemotingUtils.WriteInteger(count, ms);
        _cx.CallMethod(_oid, 1135, ms.ToArray(), new ResultCallback<byte[]>(result =>
        {
          // The reply is wrapped in a Result and posted to the client context; a null callback
          // drops the reply.
          if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
        }));
      }
    });
  }

  void Browser<PerformerTracksGroup, TrackBrowserItem>.Discard()
  {
    Post((ClientContext clientcx) =>
    {
      using (MemoryStream ms = new MemoryStream())
      {
        // ms is never written, so the call carries a zero-length argument array.
        _cx.CallMethod(_oid, 1136, ms.ToArray());
      }
    });
  }

  bool PerformerTracksGroup.IsCompletePerformance { get { return Read(s=>s._backing_iscompleteperformance); } }

  DataList<TrackBrowserItem> Browser<PerformerTracksGroup, TrackBrowserItem>.Items { get { return Read(s=>s._backing_items); } }
}
