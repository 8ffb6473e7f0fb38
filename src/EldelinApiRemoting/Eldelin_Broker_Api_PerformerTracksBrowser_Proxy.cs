/*
 * Mirrors a remote browser object on the client, where the context and object id name the target.
 * Populate decodes property updates from a byte buffer into backing fields, and the interface
 * getters return those fields through Read. After an update that is not the initial one, the
 * cached state is cleared and refilled, and the Changed handlers fire. Discard sends remote method
 * 1137 with an empty argument block.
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

public class Eldelin_Broker_Api_PerformerTracksBrowser_Proxy
  : SharedObject<Eldelin_Broker_Api_PerformerTracksBrowser_Proxy, RemotingThread>
  , IReferenceTypeProxy
  , PerformerTracksBrowser
  , GroupedBrowser<PerformerTracksBrowser, PerformerTracksGroup, TrackBrowserItem>
{
  private readonly IRemotingContext _cx;
  private readonly long _oid;
  private TrackBrowserFilterInfo _backing_filterinfo;
  private DataList<PerformerTracksGroup> _backing_groups;

  /// <summary>
  /// The field is static, so one event object is shared by every instance of this proxy class;
  /// handlers attach and detach through AddHandler and RemoveHandler.
  /// </summary>
  private static Event<Action<PerformerTracksBrowser>> ChangedEvent = new Event<Action<PerformerTracksBrowser>>();

  internal Eldelin_Broker_Api_PerformerTracksBrowser_Proxy(IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }

  protected override Eldelin_Broker_Api_PerformerTracksBrowser_Proxy Copy()
  {
    return (Eldelin_Broker_Api_PerformerTracksBrowser_Proxy)MemberwiseClone();
  }

  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /// <summary>
  /// Clears the cached properties so that any property missing from the next update reads as null.
  /// </summary>
  internal void Reset()
  {
    _backing_filterinfo = null;
    _backing_groups = null;
  }

  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    if (!initial)
    {
      WriteBarrier(false);
      Reset();
    }
    int k;
    // Entries are a key followed by its value, and key 0 ends the list; the key indexes props and
    // the mapped LocalId picks the field, e.g. key 5 mapped to LocalId 2 fills the groups list.
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      PropertyMapping p = props[k];
      switch (p.LocalId)
      {
        case 1:
          _backing_filterinfo = (TrackBrowserFilterInfo)_cx.GetObject(r, ref pos);
          break;
        case 2:
          _backing_groups = (DataList<PerformerTracksGroup>)_cx.GetObject(r, ref pos);
          break;
        // Unknown properties are skipped so that pos lands on the next key.
        default:
          p.Skip(r, ref pos);
          break;
      }
    }
    if (!initial)
      FireEvent<Action<PerformerTracksBrowser>>(ChangedEvent, h => h(this));
  }

  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    throw new MissingEventException("unknown event id: " + eid.ToString());
  }

  event Action<PerformerTracksBrowser> GroupedBrowser<PerformerTracksBrowser, PerformerTracksGroup, TrackBrowserItem>.Changed
  {
    add { AddHandler<Action<PerformerTracksBrowser>>(ChangedEvent, value); }
    remove { RemoveHandler<Action<PerformerTracksBrowser>>(ChangedEvent, value); }
  }

  void GroupedBrowser<PerformerTracksBrowser, PerformerTracksGroup, TrackBrowserItem>.Discard()
  {
    Post((ClientContext clientcx) =>
    {
      using (MemoryStream ms = new MemoryStream())
      {
        _cx.CallMethod(_oid, 1137, ms.ToArray());
      }
    });
  }

  TrackBrowserFilterInfo PerformerTracksBrowser.FilterInfo { get { return Read(s => s._backing_filterinfo); } }

  DataList<PerformerTracksGroup> GroupedBrowser<PerformerTracksBrowser, PerformerTracksGroup, TrackBrowserItem>.Groups { get { return Read(s => s._backing_groups); } }
}
