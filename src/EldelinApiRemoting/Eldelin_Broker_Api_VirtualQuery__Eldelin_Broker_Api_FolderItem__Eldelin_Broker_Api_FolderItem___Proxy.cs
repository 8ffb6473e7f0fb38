using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

/// <summary>
/// Every member reaches the remote object only through _cx and _oid, so two proxies built with the
/// same pair address the same object.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy, RemotingThread>, IReferenceTypeProxy, VirtualQuery<FolderItem,FolderItem>, IDisposable {
  /// <summary>
  /// Context used for every outgoing call and for turning encoded object references back into
  /// proxies (GetObject) or writing them (PutObject).
  /// </summary>
  readonly IRemotingContext _cx;
  /// <summary>
  /// Sent as the first argument of every CallMethod so the other side knows which object a call
  /// targets.
  /// </summary>
  readonly long _oid;
  internal Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy(IRemotingContext cx, long oid) {
    _cx = cx;
    _oid = oid;
  }

  /// <summary>
  /// MemberwiseClone is shallow: the clone shares _cx, _oid and the same sections list reference,
  /// and copies the two counts by value.
  /// </summary>
  protected override Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy Copy() {
    var rv = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___Proxy)MemberwiseClone();
return rv;
  }
  IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
  long IReferenceTypeProxy.ObjectId { get { return _oid; } }

  /// <summary>
  /// These backing fields are written only by Reset and Populate; callers see them only through the
  /// Read-based getters below.
  /// </summary>
  int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count;
  int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount;
  DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections;
  /// <summary>
  /// The lambda is static, so it captures nothing and reads the field from whatever instance Read
  /// passes in as self.
  /// </summary>
  int VirtualQuery<FolderItem,FolderItem>.Count { get { return Read<int>(static self => (self)._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count); } }
  int VirtualQuery<FolderItem,FolderItem>.SelectedCount { get { return Read<int>(static self => (self)._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount); } }
  DataList<VirtualQuerySection> VirtualQuery<FolderItem,FolderItem>.Sections { get { return Read<DataList<VirtualQuerySection>>(static self => (self)._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections); } }

  /// <summary>
  /// Puts count and selectedcount back to 0 and sections to null, so a property missing from an
  /// update message reads as its default rather than keeping the old value.
  /// </summary>
  internal void Reset() {
    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count = default(int);
    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount = default(int);
    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections = default(DataList<VirtualQuerySection>);
  }

  /// <summary>
  /// Reads (key, value) pairs from r starting at pos until a key of 0; each key indexes props, and
  /// the mapping's LocalId picks the field. For example, bytes giving key 4, integer 7, key 0,
  /// where props[4].LocalId is 1, set count to 7 and stop. Since 0 ends the loop, props[0] is never
  /// used. pos is left just past the terminator so the caller can keep reading.
  /// </summary>
  internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
    // On an update rather than the first fill, WriteBarrier runs before any field is cleared, and
    // all fields are reset so only the properties in this message survive.
    if (!initial) {
      WriteBarrier(false);
      Reset();
    }
    int k;
    while ((k = r.ReadFlexInt(ref pos)) != 0) {
      var p = props[k];
      switch (p.LocalId) {
      case 1/*count*/:
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count = r.ReadInteger(ref pos);
        break;
      case 2/*selectedCount*/:
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount = r.ReadInteger(ref pos);
        break;
      case 3/*sections*/:
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
        break;
      // An unknown LocalId is skipped through its mapping rather than read, which keeps pos
      // aligned so the properties after it still decode.
      default:
        p.Skip(r, ref pos);
        break;
      }
    }
    // Changed fires only for updates, after every field has been written, so handlers see the
    // complete new state; the initial fill raises nothing.
    if (!initial) {
      FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent, h => h((VirtualQuery<FolderItem,FolderItem>)this));
    }
  }

  /// <summary>
  /// The Event objects are static, so one object per event kind is shared by every instance of this
  /// class, and AddHandler, RemoveHandler and FireEvent are given it on each use.
  /// </summary>
  static Event<global::System.Action<VirtualQuery<FolderItem,FolderItem>, int, IList<VirtualQueryElement<FolderItem>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent = new Event<global::System.Action<VirtualQuery<FolderItem,FolderItem>, int, IList<VirtualQueryElement<FolderItem>>>>();
  static Event<global::System.Action<VirtualQuery<FolderItem,FolderItem>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent = new Event<global::System.Action<VirtualQuery<FolderItem,FolderItem>>>();
  static Event<global::System.Action<VirtualQuery<FolderItem,FolderItem>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent = new Event<global::System.Action<VirtualQuery<FolderItem,FolderItem>>>();

  /// <summary>
  /// Dispatches a pushed event by id; any id other than Page or DataChanged throws
  /// MissingEventException, so an unexpected event is never silently dropped.
  /// </summary>
  void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
    switch (eid) {
    case 230/*Page*/:
      {
        // The Page payload holds the page number, one integer that is read only to move pos
        // forward, and the element count followed by that many encoded elements.
        var arg_arg2 = r.ReadInteger(ref pos);
        int flag__skip__arg_arg3__ = r.ReadInteger(ref pos);
        var skip__arg_arg3__ = (int)r.ReadInteger(ref pos);
        // Capacity is the decoded count; a negative count would make the List constructor throw
        // ArgumentOutOfRangeException before any element is read.
        var arg_arg3 = new global::System.Collections.Generic.List<VirtualQueryElement<FolderItem>>(skip__arg_arg3__);
        for (int i = 0; i < skip__arg_arg3__; i++) {
          var item = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos);
          arg_arg3.Add(item);
        }
        FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent, h => h((VirtualQuery<FolderItem,FolderItem>)this, (int)arg_arg2, (IList<VirtualQueryElement<FolderItem>>)arg_arg3));
      }
      break;
    // DataChanged carries no payload, so nothing is read from r before firing.
    case 232/*DataChanged*/:
      FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent, h => h((VirtualQuery<FolderItem,FolderItem>)this));
      break;
    default:
      throw new MissingEventException("unknown event id: " + eid);
    }
  }

  /// <summary>
  /// Subscribing or unsubscribing only touches the shared Event object; nothing is sent to the
  /// remote side here.
  /// </summary>
  event global::System.Action<VirtualQuery<FolderItem, FolderItem>, int, IList<VirtualQueryElement<FolderItem>>> VirtualQuery<FolderItem,FolderItem>.Page {
    add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent, value); }
  }
  event global::System.Action<VirtualQuery<FolderItem, FolderItem>> VirtualQuery<FolderItem,FolderItem>.Changed {
    add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent, value); }
  }
  event global::System.Action<VirtualQuery<FolderItem, FolderItem>> VirtualQuery<FolderItem,FolderItem>.DataChanged {
    add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent, value); }
    remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent, value); }
  }

  /// <summary>
  /// Returns at once; the encoding and call happen later inside the posted work. The reply, success
  /// or failure, is wrapped in Base.Result and posted back through clientcx, and with a null
  /// callback the reply is dropped.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.RetainPage(int pagen, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        RemotingUtils.WriteInteger((int)pagen, mem);
        _cx.CallMethod(_oid, 1195/*RetainPage*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Same shape as RetainPage, but with method id 1196 and the page number as its only argument.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.ReleasePage(int pagen, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        RemotingUtils.WriteInteger((int)pagen, mem);
        _cx.CallMethod(_oid, 1196/*ReleasePage*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Sends an empty argument buffer. On success the reply holds one integer read only to move pos,
  /// then a count and that many FolderItem objects. On failure the failed result is passed to
  /// Base.Result so the callback still runs.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.GetSelected(Base.ResultCallback<IList<FolderItem>> cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        _cx.CallMethod(_oid, 1197/*GetSelected*/, mem.ToArray(), result => {
          if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            r.ReadInteger(ref pos);
            var arg__ret = (int)r.ReadInteger(ref pos);
            IList<FolderItem> ret = new global::System.Collections.Generic.List<FolderItem>(arg__ret);
            for (int i = 0; i < arg__ret; i++) {
              var item = (FolderItem)_cx.GetObject(r, ref pos);
              ret.Add(item);
            }
            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<FolderItem>>((IList<FolderItem>)ret)));
          } else {
            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<FolderItem>>(result)));
          }
        });
      }
    });
  }

  /// <summary>
  /// Takes no arguments; only the success or failure of the call reaches the callback.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.SelectAll(Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        _cx.CallMethod(_oid, 1198/*SelectAll*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Same as SelectAll except for method id 1199.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.SelectNone(Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        _cx.CallMethod(_oid, 1199/*SelectNone*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Writes a length-prefixed block holding the element count and each element. The sequence is
  /// enumerated twice, once by Enumerable.Count and once by foreach, and both happen when the
  /// posted work runs, not when Select is called.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.Select(IEnumerable<VirtualQueryElement<FolderItem>> elements, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        var skip__elements__ = mem.BeginLengthPrefix();
        RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(elements), mem);
        foreach (var item in elements) {
          _cx.PutObject(item, mem, false);
        }
        // Closes the prefix opened above so the block's length covers the count and every element
        // written after it.
        mem.EndLengthPrefix(skip__elements__);
        _cx.CallMethod(_oid, 1200/*Select*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Encodes its elements exactly as Select does; only the method id differs.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.Deselect(IEnumerable<VirtualQueryElement<FolderItem>> elements, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        var skip__elements__ = mem.BeginLengthPrefix();
        RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(elements), mem);
        foreach (var item in elements) {
          _cx.PutObject(item, mem, false);
        }
        mem.EndLengthPrefix(skip__elements__);
        _cx.CallMethod(_oid, 1201/*Deselect*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// The result is a single integer at the start of the reply, read without the leading integer
  /// that list results carry.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.NumericIndexOf(int value, Base.ResultCallback<int> index) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        RemotingUtils.WriteInteger((int)value, mem);
        _cx.CallMethod(_oid, 1202/*NumericIndexOf*/, mem.ToArray(), result => {
          if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            var ret = (int)r.ReadInteger(ref pos);
            if (index != null) clientcx.Post(() => index(new Base.Result<int>((int)ret)));
          } else {
            if (index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
          }
        });
      }
    });
  }

  /// <summary>
  /// Sends the string first and then the mode cast to int, so the remote side must read them in
  /// that order.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.AlphaIndexOf(string value, AlphaIndexOfMode mode, Base.ResultCallback<int> index) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        RemotingUtils.WriteString((string)value, mem);
        RemotingUtils.WriteInteger((int)mode, mem);
        _cx.CallMethod(_oid, 1203/*AlphaIndexOf*/, mem.ToArray(), result => {
          if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            var ret = (int)r.ReadInteger(ref pos);
            if (index != null) clientcx.Post(() => index(new Base.Result<int>((int)ret)));
          } else {
            if (index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
          }
        });
      }
    });
  }

  /// <summary>
  /// Encodes the list of char lists as nested length-prefixed blocks. For prefix [[a,b],[c]] the
  /// output is an outer block holding 2, then an inner block holding 2, a, b, then an inner block
  /// holding 1, c. The reply is a list of histogram items decoded the same way as GetSelected.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<HistogramItem<char>>> chars) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        var skip__prefix__ = mem.BeginLengthPrefix();
        RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(prefix), mem);
        foreach (var item in prefix) {
          var skip__item__ = mem.BeginLengthPrefix();
          RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(item), mem);
          foreach (var item2 in item) {
            RemotingUtils.WriteChar((char)item2, mem);
          }
          mem.EndLengthPrefix(skip__item__);
        }
        mem.EndLengthPrefix(skip__prefix__);
        _cx.CallMethod(_oid, 1204/*AlphaNavNextChars*/, mem.ToArray(), result => {
          if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            r.ReadInteger(ref pos);
            var arg__ret = (int)r.ReadInteger(ref pos);
            IList<HistogramItem<char>> ret = new global::System.Collections.Generic.List<HistogramItem<char>>(arg__ret);
            for (int i = 0; i < arg__ret; i++) {
              var item = (HistogramItem<char>)_cx.GetObject(r, ref pos);
              ret.Add(item);
            }
            if (chars != null) clientcx.Post(() => chars(new Base.Result<IList<HistogramItem<char>>>((IList<HistogramItem<char>>)ret)));
          } else {
            if (chars != null) clientcx.Post(() => chars(new Base.Result<IList<HistogramItem<char>>>(result)));
          }
        });
      }
    });
  }

  /// <summary>
  /// Sends the same nested prefix encoding as AlphaNavNextChars but expects a single integer back
  /// instead of a list.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> index) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        var skip__prefix__ = mem.BeginLengthPrefix();
        RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(prefix), mem);
        foreach (var item in prefix) {
          var skip__item__ = mem.BeginLengthPrefix();
          RemotingUtils.WriteInteger(global::System.Linq.Enumerable.Count(item), mem);
          foreach (var item2 in item) {
            RemotingUtils.WriteChar((char)item2, mem);
          }
          mem.EndLengthPrefix(skip__item__);
        }
        mem.EndLengthPrefix(skip__prefix__);
        _cx.CallMethod(_oid, 1205/*AlphaNavIndexOf*/, mem.ToArray(), result => {
          if (result.IsSuccess) {
            int pos = 0; var r = result.Value;
            var ret = (int)r.ReadInteger(ref pos);
            if (index != null) clientcx.Post(() => index(new Base.Result<int>((int)ret)));
          } else {
            if (index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
          }
        });
      }
    });
  }

  /// <summary>
  /// Writes the element and then the isrange flag, in that order.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.SelectToggle(VirtualQueryElement<FolderItem> api_e, bool isrange, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        _cx.PutObject(api_e, mem, false);
        RemotingUtils.WriteBoolean((bool)isrange, mem);
        _cx.CallMethod(_oid, 1206/*SelectToggle*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Writes the first element, then the second, then the flag; changing this order changes which
  /// value the remote side reads for each parameter.
  /// </summary>
  void VirtualQuery<FolderItem,FolderItem>.SelectRange(VirtualQueryElement<FolderItem> api_e1, VirtualQueryElement<FolderItem> api_e2, bool val, Base.ResultCallback cb_result) {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        _cx.PutObject(api_e1, mem, false);
        _cx.PutObject(api_e2, mem, false);
        RemotingUtils.WriteBoolean((bool)val, mem);
        _cx.CallMethod(_oid, 1207/*SelectRange*/, mem.ToArray(), result => {
          if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
        });
      }
    });
  }

  /// <summary>
  /// Queues a call with method id 1208 that has no reply callback and does not touch any local
  /// field, so cached properties and event handlers stay as they were.
  /// </summary>
  void IDisposable.Dispose() {
    Post(clientcx => {
      using (var mem = new MemoryStream(128)) {
        _cx.CallMethod(_oid, 1208/*Dispose*/, mem.ToArray());
      }
    });
  }
}
