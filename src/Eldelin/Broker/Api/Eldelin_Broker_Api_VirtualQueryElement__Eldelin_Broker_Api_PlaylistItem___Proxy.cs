/*
 * Client-side proxy for a VirtualQueryElement of PlaylistItem, identified by a remoting context
 * and an object id, that keeps a local copy of the element's selection flag and data item.
 * Populate decodes property values from a byte buffer into the backing fields. On a non-initial
 * update it first calls WriteBarrier and clears the fields, then raises Changed. The interface
 * getters read the stored fields through Read.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;

using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api {
	public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy,RemotingThread>, IReferenceTypeProxy ,  VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> {
	  private readonly IRemotingContext _cx;
	  private readonly long _oid;
	  internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy(IRemotingContext cx, long oid) { _cx=cx; _oid=oid; }
	  /// <summary>
	  /// MemberwiseClone is shallow, so the copy shares the context, the object id and the same
	  /// PlaylistItem reference.
	  /// </summary>
	  protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy Copy() { var h=(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___Proxy)MemberwiseClone();
		return h;
	  }
      IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } } long IReferenceTypeProxy.ObjectId { get { return _oid; } }
	  bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___isselected;
	  Zalsabex.Broker.Api.PlaylistItem _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___data;
      
      /// <summary>
      /// Clearing before an update makes properties absent from that update read as false and null
      /// instead of keeping earlier values.
      /// </summary>
      internal void Reset() {
		_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___isselected=false;
		_backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___data=null;
      }
      internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref Int32 pos) {
        if (!initial) { WriteBarrier(); Reset(); }
        Int32 k;
        // A zero index ends the property list. Each other index selects a mapping in props, and
        // its LocalId picks the field; for example, a mapping with LocalId 1 reads a boolean into
        // the selection flag.
        while((k=RemotingUtils.ReadFlexInt(r, ref pos))!=0) {
          var p=props[k];
          switch(p.LocalId) {
		  case 1:
            _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___isselected=RemotingUtils.ReadBoolean(r, ref pos);
            break;
		  case 2:
            _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___data=(Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
            break;
		  default:
            // Unknown properties are still consumed through their mapping, so pos stays aligned
            // for the next index.
            p.Skip(r, ref pos);
            break;
		  }
		}
		// Subscribers are notified only after every property in the update has been decoded, and
		// never on the initial population.
		if (!initial) FireEvent(_ChangedEvent, h => h(this));
      }
      void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref Int32 pos) {
		switch(eid) {
		default:
		  // This proxy handles no event ids, so every id reaching here throws.
		  throw new MissingEventException("unknown event id: "+eid);
		}
      }
      static Event<Action<VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>>> _ChangedEvent=new Event<Action<VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>>>();
	  event Action<VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>> VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>.Changed {
		add { AddHandler(_ChangedEvent, value); }
		remove { RemoveHandler(_ChangedEvent, value); }
      }
	  bool VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>.IsSelected { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___isselected); } }
	  Zalsabex.Broker.Api.PlaylistItem VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>.Data { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PlaylistItem___data); } }
	}
}
