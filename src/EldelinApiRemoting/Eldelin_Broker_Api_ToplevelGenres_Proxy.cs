/*
 * Mirrors a remote top-level genre collection that holds a single cached list. Populate decodes
 * field ids from a byte buffer, stores the field whose LocalId is 1 and skips all others, and
 * Genres hands the list out through Read. An update clears and refills the list without raising
 * any event. NotifyEvent rejects every event id, and Destroy posts a call with the number 792 and
 * an empty payload.
 */
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_ToplevelGenres_Proxy : SharedObject<Eldelin_Broker_Api_ToplevelGenres_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.ToplevelGenres
{
  readonly IRemotingContext _cx;
  readonly long _oid;

  /*----------------------------------------------------------------------------*/
  
  /*----------------------------------------------------------------------------*/
  
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> _backing__Eldelin_Broker_Api_ToplevelGenres_genres;

  /*----------------------------------------------------------------------------*/
  
  internal Eldelin_Broker_Api_ToplevelGenres_Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }
  
  /// <summary>
  /// MemberwiseClone copies only the reference to the genres list, so the original and the copy
  /// share one list.
  /// </summary>
  protected override Eldelin_Broker_Api_ToplevelGenres_Proxy Copy() {
    var copy = (Eldelin_Broker_Api_ToplevelGenres_Proxy)MemberwiseClone();
    
    
    return copy;
  }

  /*----------------------------------------------------------------------------*/
  
  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /*----------------------------------------------------------------------------*/
  
  internal void Reset() {
    
    
    
    _backing__Eldelin_Broker_Api_ToplevelGenres_genres = null;
  }
  
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    // On updates the list is set to null first, so a buffer that leaves out the field mapped to
    // LocalId 1 leaves Genres null rather than stale.
    if (!initial) {
      WriteBarrier(false);
      Reset();
    }
	
    int fid;
    // The loop stops at a 0 id. Unmapped local ids go through f.Skip, which keeps pos aligned with
    // the next id.
    while ((fid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      var f = props[fid];
      
      switch(f.LocalId) {
        
        case 1:
        _backing__Eldelin_Broker_Api_ToplevelGenres_genres = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre>)_cx.GetObject(r, ref pos);
        break;
        
        default:
        f.Skip(r, ref pos);
        break;
      }
    }
  }
  
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    
    // There is no case here, so every event id throws MissingEventException.
    switch(eid) {
    	
    default:
      throw new MissingEventException("unknown event id: " + eid);
    }
  }
  
  /*----------------------------------------------------------------------------*/
  
  
  
  void Zalsabex.Broker.Api.ToplevelGenres.Destroy() {
  
    Post((clientcx) => {
      
      using (var ms = new MemoryStream()) {
        
        
        _cx.CallMethod(_oid, 792, ms.ToArray());
      }
    });
  }
  
  Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.BrowserGenre> Zalsabex.Broker.Api.ToplevelGenres.Genres {
    get {
      return Read(self => self._backing__Eldelin_Broker_Api_ToplevelGenres_genres);
    }
  }
  
}
