/*
 * Client-side mirror of a remote work track group, with the same shape as the performer group
 * proxy apart from the interface it implements and the remote method ids. Populate fills a
 * completeness flag and an item list from a byte buffer, and the getters read them through Read.
 * Load sends offset and count to method 1138, and Discard sends empty arguments to method 1139.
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

public class Eldelin_Broker_Api_WorkTracksGroup_Proxy
  : SharedObject<Eldelin_Broker_Api_WorkTracksGroup_Proxy, RemotingThread>
  , IReferenceTypeProxy
  , WorkTracksGroup
  , Browser<WorkTracksGroup, TrackBrowserItem>
{
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  private bool _backing_iscompleteperformance;
  private DataList<TrackBrowserItem> _backing_items;

  /// <summary>
  /// Because it is static, this single event instance backs the Changed event of every
  /// WorkTracksGroup proxy.
  /// </summary>
  private static Event<Action<WorkTracksGroup>> ChangedEvent = new Event<Action<WorkTracksGroup>>();

  internal Eldelin_Broker_Api_WorkTracksGroup_Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_WorkTracksGroup_Proxy Copy()
  {
    return (Eldelin_Broker_Api_WorkTracksGroup_Proxy)MemberwiseClone();
  }

  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  internal void Reset()
  {
    _backing_iscompleteperformance = false;
    _backing_items = null;
  }

  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    // Only later updates clear the old values and notify listeners; the first population writes
    // straight into the fresh fields.
    if (!initial)
    {
      WriteBarrier(false);
      Reset();
    }
    int k;
    // Stops at key 0; a key whose LocalId is 1 reads a boolean, 2 reads an object, and anything
    // else is skipped with its own mapping.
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
      FireEvent<Action<WorkTracksGroup>>(ChangedEvent, h => h(this));
  }

  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new MissingEventException("unknown event id: " + eid.ToString());
  }

  event Action<WorkTracksGroup> Browser<WorkTracksGroup, TrackBrowserItem>.Changed
  {
    add { AddHandler<Action<WorkTracksGroup>>(ChangedEvent, value); }
    remove { RemoveHandler<Action<WorkTracksGroup>>(ChangedEvent, value); }
  }

  void Browser<WorkTracksGroup, TrackBrowserItem>.Load(int offset, int count, ResultCallback cb_result)
  {
    // The request is built inside the delegate passed to Post, which also supplies the client
    // context used below to deliver the reply.
    Post((ClientContext clientcx) =>
    {
      using (MemoryStream ms = new MemoryStream())
      {
        RemotingUtils.WriteInteger(offset, ms);
        RemotingUtils.WriteInteger(count, ms);
        _cx.CallMethod(_oid, 1138, ms.ToArray(), new ResultCallback<byte[]>(result =>
        {
          // Skips delivery entirely when no callback was given.
          if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
        }));
      }
    });
  }

  void Browser<WorkTracksGroup, TrackBrowserItem>.Discard()
  {
    Post((ClientContext clientcx) =>
    {
      using (MemoryStream ms = new MemoryStream())
      {
        _cx.CallMethod(_oid, 1139, ms.ToArray());
      }
    });
  }

  bool WorkTracksGroup.IsCompletePerformance { get { return Read(s=>s._backing_iscompleteperformance); } }

  DataList<TrackBrowserItem> Browser<WorkTracksGroup, TrackBrowserItem>.Items { get { return Read(s=>s._backing_items); } }
}
