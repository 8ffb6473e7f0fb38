using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

/// <summary>
/// Implements the query interface, IReferenceTypeProxy so the remoting layer can get its context
/// and object id, and IDisposable, whose Dispose sends method id 1250 with an empty payload.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>, IDisposable{
      /// <summary>
      /// Remoting context used for every outgoing call, for decoding object references in replies
      /// and events, and for encoding objects passed as arguments.
      /// </summary>
      private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
      /// <summary>
      /// Remote object id, passed as the first argument of every CallMethod so each call targets
      /// this query object.
      /// </summary>
      private readonly long _oid;
      /// <summary>
      /// Cached values written only by Populate and cleared by Reset; the interface getters read
      /// them through Read.
      /// </summary>
      private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count;
      private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount;
      private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections;
      /// <summary>
      /// Only code in the same assembly can create it; the cached fields keep their defaults (0, 0,
      /// null) until the first Populate.
      /// </summary>
      internal Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        this._cx = cx;
        this._oid = oid;
      }
      /// <summary>
      /// Shallow copy via MemberwiseClone: the clone shares the same context, object id and
      /// sections list reference, while the two counts are copied by value.
      /// </summary>
      protected override Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy Copy() {
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy h = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy) this.MemberwiseClone();
        return (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy) h;
      }
      /// <summary>
      /// Explicit interface members, so the context and id are visible only through an
      /// IReferenceTypeProxy reference, not on the class itself.
      /// </summary>
      Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
        get {
          return this._cx;
        }
      }
      long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get {
          return this._oid;
        }
      }
      /// <summary>
      /// Returns the cache to its constructor state. Populate calls this before applying a later
      /// record, so a property missing from that record reads as 0 or null afterwards instead of
      /// keeping its old value. For example, a record that carries only the count leaves
      /// selectedcount at 0 and sections null.
      /// </summary>
      internal void Reset() {
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections = null;
      }
      /// <summary>
      /// Decodes one property record from r starting at pos and leaves pos just past it. The record
      /// is a run of flex-int keys, each followed by its value, and ends with a key of 0. props
      /// maps a wire key to a PropertyMapping whose LocalId picks the field: 1 is count, 2 is
      /// selectedcount and 3 is sections. With initial true the fields are filled with no barrier,
      /// reset or event. Otherwise the old values are cleared first and Changed fires once after
      /// the whole record is read.
      /// </summary>
      internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        if (!initial) {
          // Called ahead of Reset, and only for later records, so it runs before any cached field
          // is touched.
          this.WriteBarrier(false);
          Reset();
        }
        
        int k;
        // Key 0 ends the loop before props is indexed, so props[0] is never read. A key beyond the
        // array length throws IndexOutOfRangeException.
        while (( k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
          Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
          switch (p.LocalId) {
            case 1:
              this._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
              break;
            case 2:
              this._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
              break;
            
            case 3:
              this._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection>)_cx.GetObject(r, ref pos); 
              break;
            // Unknown local ids still consume their value through Skip, which keeps pos on the
            // next key. Without it, the value's bytes would be read as the next key.
            default:
              p.Skip(r, ref pos);
              break;
          }
        }
        // Raised after the loop, so handlers see every field of the record already applied. It
        // fires even when the record held no keys, in which case all fields were just reset.
        if (!initial) {
          FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent, h => h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>) this));
        }
      }
      /// <summary>
      /// Dispatches a pushed event by id and decodes its arguments from r at pos in the order they
      /// were written. Only ids 242 and 244 are handled. Any other id throws MissingEventException
      /// and no handler runs.
      /// </summary>
      void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
          // Page event. The payload is an integer passed to handlers as the second argument, then
          // an integer that is read and dropped, then a count v followed by v element objects
          // decoded through the context. For example, an integer 5, the dropped integer, v = 2 and
          // two objects give handlers (this, 5, a list of two elements).
          case 242: {
              var arg_arg2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
              Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
              var v = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
              // The list is sized to v up front. When v is 0 the list is empty and the loop does
              // not run.
              var arg_arg3 = new List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>(v);
              for (int i = 0; i < v; i++) {
                var t = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>) _cx.GetObject(r, ref pos);
                arg_arg3.Add(t);
              }
              FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent, h => h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>) this, arg_arg2, arg_arg3)); 
              break;
            }
          
          // DataChanged carries no payload, so pos is not moved.
          case 244: {
              FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent, h => h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>) this));
              break;
            }
          default:
            throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
      }
      /// <summary>
      /// Handlers are added and removed under the static Page key through AddHandler and
      /// RemoveHandler. FireEvent uses the same key when NotifyEvent raises the event.
      /// </summary>
      event Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>,int,IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.Page {
        add {
          AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent, value); 
        }
        
        remove {
          RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent, value);
        }
      }
      
      /// <summary>
      /// Changed is raised only by Populate, and only for records that are not the initial one.
      /// </summary>
      event Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.Changed {
        add {
          AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent, value); 
        }
        
        remove {
          RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent, value);
        }
      }
      
      /// <summary>
      /// DataChanged is raised only when NotifyEvent receives event id 244.
      /// </summary>
      event Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.DataChanged {
        add {
          AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent, value); 
        }
        
        remove {
          RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent, value);
        }
      }
      
      /// <summary>
      /// Writes pagen and sends method id 1237. The reply callback posts the wrapped result back on
      /// the ClientContext that Post supplied. A null cb_result still sends the call; only the
      /// report is skipped.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.RetainPage(int pagen, ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   RemotingUtils.WriteInteger(pagen, os);
                   // The reply bytes are not decoded here; the callback receives a Base.Result
                   // built from the whole result.
                   _cx.CallMethod(_oid, 1237, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Same shape as RetainPage, with method id 1238 and pagen as the only argument.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.ReleasePage(int pagen, ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   RemotingUtils.WriteInteger(pagen, os);
                   _cx.CallMethod(_oid, 1238, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Sends method id 1239 with an empty payload and decodes a successful reply into a list of
      /// PerformerBase objects.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.GetSelected(ResultCallback<IList<Zalsabex.Broker.Api.PerformerBase>> cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   _cx.CallMethod(_oid, 1239, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if (result.IsSuccess) {
                                                                var stream = result.Value;
                                                                var pos=0;
                                                                // The reply starts with an integer that is read
                                                                // first so pos reaches the element count n, followed
                                                                // by n objects decoded through the context. For
                                                                // example, the leading integer, n = 3 and three
                                                                // objects yield a list of three. n = 0 yields an
                                                                // empty list, not null.
                                                                var ret = RemotingUtils.ReadInteger(stream, ref pos);
                                                                var n = RemotingUtils.ReadInteger(stream, ref pos);
                                                                IList<Zalsabex.Broker.Api.PerformerBase> ret_entries = new List<Zalsabex.Broker.Api.PerformerBase>(n);
                                                                for (var i = 0; i < n; i++) {
                                                                  
                                                                  var obj = (Zalsabex.Broker.Api.PerformerBase) _cx.GetObject(stream, ref pos);
                                                                  ret_entries.Add(obj);
                                                                }
                                                                if(cb_result != null) clientcx.Post(delegate{cb_result(new Result<IList<Zalsabex.Broker.Api.PerformerBase>>(ret_entries));});
                                                              } else {
                                                                  // On failure nothing is decoded, and the failed
                                                                  // result is wrapped so the callback gets the failure
                                                                  // instead of a list.
                                                                  if(cb_result != null) clientcx.Post(delegate{cb_result(new Result<IList<Zalsabex.Broker.Api.PerformerBase>>(result));});
                                                              } }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Sends method id 1240 with an empty payload and reports only the wrapped result.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.SelectAll(ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   _cx.CallMethod(_oid, 1240, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Same shape as SelectAll, with method id 1241.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.SelectNone(ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   _cx.CallMethod(_oid, 1241, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Puts the element count and the elements inside one length prefix, then sends method id
      /// 1242. The count comes from Count() and the items from a second enumeration, so elements
      /// must yield the same items both times or the count will not match the objects written.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.Select(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>> elements, ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   // The lpos returned here must go to the matching EndLengthPrefix after the
                   // count and every element are written.
                   var lpos = RemotingUtils.BeginLengthPrefix(os);
                   RemotingUtils.WriteInteger(elements.Count(), os);
                   foreach (var o in elements) {
                     _cx.PutObject(o, os);
                   }
                   RemotingUtils.EndLengthPrefix(os, lpos);
                   _cx.CallMethod(_oid, 1242, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Encodes its payload exactly as Select does; only the method id differs (1243).
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.Deselect(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>> elements, ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   var lpos = RemotingUtils.BeginLengthPrefix(os);
                   RemotingUtils.WriteInteger(elements.Count(), os);
                   foreach (var o in elements) {
                     _cx.PutObject(o, os);
                   }
                   RemotingUtils.EndLengthPrefix(os, lpos);
                   _cx.CallMethod(_oid, 1243, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Writes value and sends method id 1244. On success the single integer in the reply goes to
      /// index; on failure index gets the failed result instead.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.NumericIndexOf(int value, Base.ResultCallback<int> index) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   RemotingUtils.WriteInteger(value, os);
                   _cx.CallMethod(_oid, 1244, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if (result.IsSuccess) {
                                                                var stream = result.Value;
                                                                var pos=0;
                                                                var ret = RemotingUtils.ReadInteger(stream, ref pos);
                                                                if(index != null) clientcx.Post(delegate{index(new Result<int>(ret));});
                                                              } else {
                                                                  if(index != null) clientcx.Post(delegate{index(new Result<int>(result));});
                                                              } }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// The string goes first and the mode's integer value second, and this order is part of the
      /// call's payload format. Sends method id 1245 and returns one integer, as NumericIndexOf
      /// does.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.AlphaIndexOf(string value, Zalsabex.Broker.Api.AlphaIndexOfMode mode, Base.ResultCallback<int> index) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   RemotingUtils.WriteString(value, os);
                   RemotingUtils.WriteInteger((int) mode, os);
                   _cx.CallMethod(_oid, 1245, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if (result.IsSuccess) {
                                                                var stream = result.Value;
                                                                var pos=0;
                                                                var ret = RemotingUtils.ReadInteger(stream, ref pos);
                                                                if(index != null) clientcx.Post(delegate{index(new Result<int>(ret));});
                                                              } else {
                                                                  if(index != null) clientcx.Post(delegate{index(new Result<int>(result));});
                                                              } }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Encodes prefix as nested length-prefixed lists: an outer count, then each inner list with
      /// its own count and chars. For prefix [[a, b], [c]] the writes are outer count 2, then inner
      /// count 2 with a and b, then inner count 1 with c. Each inner list sits inside its own
      /// prefix pair, and all of them sit inside the outer one. Sent as method id 1246.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<Zalsabex.Broker.Api.HistogramItem<char>>> chars) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   var lpos = RemotingUtils.BeginLengthPrefix(os);
                   RemotingUtils.WriteInteger(prefix.Count, os);
                   foreach (var o in prefix) {
                     // lpos0 is separate from lpos, so each inner prefix is closed before the next
                     // inner list starts while the outer prefix stays open until all are written.
                     var lpos0 = RemotingUtils.BeginLengthPrefix(os);
                     RemotingUtils.WriteInteger(o.Count, os);
                     foreach (var o1 in o) {
                       RemotingUtils.WriteChar(o1, os);
                     }
                     RemotingUtils.EndLengthPrefix(os, lpos0);
                   }
                   RemotingUtils.EndLengthPrefix(os, lpos);
                   _cx.CallMethod(_oid, 1246, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if (result.IsSuccess) {
                                                                var stream = result.Value;
                                                                var pos=0;
                                                                // As in GetSelected, the leading integer is read
                                                                // first so pos reaches the count n of
                                                                // HistogramItem<char> entries that follow.
                                                                var ret = RemotingUtils.ReadInteger(stream, ref pos);
                                                                var n = RemotingUtils.ReadInteger(stream, ref pos);
                                                                IList<Zalsabex.Broker.Api.HistogramItem<char>> ret_entries = new List<Zalsabex.Broker.Api.HistogramItem<char>>(n);
                                                                for (var i = 0; i < n; i++) {
                                                                  
                                                                  var obj = (Zalsabex.Broker.Api.HistogramItem<char>) _cx.GetObject(stream, ref pos);
                                                                  ret_entries.Add(obj);
                                                                }
                                                                if(chars != null) clientcx.Post(delegate{chars(new Result<IList<Zalsabex.Broker.Api.HistogramItem<char>>>(ret_entries));});
                                                              } else {
                                                                  if(chars != null) clientcx.Post(delegate{chars(new Result<IList<Zalsabex.Broker.Api.HistogramItem<char>>>(result));});
                                                              } }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Encodes prefix exactly as AlphaNavNextChars does, but sends method id 1247 and expects a
      /// single integer back.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> index) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   var lpos = RemotingUtils.BeginLengthPrefix(os);
                   RemotingUtils.WriteInteger(prefix.Count, os);
                   foreach (var o in prefix) {
                     var lpos0 = RemotingUtils.BeginLengthPrefix(os);
                     RemotingUtils.WriteInteger(o.Count, os);
                     foreach (var o1 in o) {
                       RemotingUtils.WriteChar(o1, os);
                     }
                     RemotingUtils.EndLengthPrefix(os, lpos0);
                   }
                   RemotingUtils.EndLengthPrefix(os, lpos);
                   _cx.CallMethod(_oid, 1247, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if (result.IsSuccess) {
                                                                var stream = result.Value;
                                                                var pos=0;
                                                                // Only one integer is decoded; a failure skips
                                                                // decoding and passes the failed result to index.
                                                                var ret = RemotingUtils.ReadInteger(stream, ref pos);
                                                                if(index != null) clientcx.Post(delegate{index(new Result<int>(ret));});
                                                              } else {
                                                                  if(index != null) clientcx.Post(delegate{index(new Result<int>(result));});
                                                              } }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// The payload is the element encoded through PutObject followed by isrange as a boolean;
      /// sent as method id 1248.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.SelectToggle(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> api_e, bool isrange, ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   _cx.PutObject(api_e, os);
                   RemotingUtils.WriteBoolean(isrange, os);
                   _cx.CallMethod(_oid, 1248, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Writes e1, then e2, then val, and the callee depends on that order; sent as method id
      /// 1249.
      /// </summary>
      void Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.SelectRange(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> api_e1, Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> api_e2, bool val, ResultCallback cb_result) {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   _cx.PutObject(api_e1, os);
                   _cx.PutObject(api_e2, os);
                   RemotingUtils.WriteBoolean(val, os);
                   _cx.CallMethod(_oid, 1249, os.ToArray(), delegate(Result<byte[]> result) {
                                                              if(cb_result != null) clientcx.Post(delegate{cb_result(new Base.Result(result));}); }
                   );
                 }
               });
        
      }
      
      /// <summary>
      /// Sends method id 1250 with an empty payload through the CallMethod overload that takes no
      /// callback, so no reply is handled here. The cached fields and registered handlers are left
      /// as they are.
      /// </summary>
      void System.IDisposable.Dispose() {
        Post(delegate(ClientContext clientcx) {
                 using (var os = new MemoryStream()) {
                   _cx.CallMethod(_oid, 1250, os.ToArray());
                 }
               });
        
      }
      
      /// <summary>
      /// The static lambda receives the instance from Read as self instead of capturing this.
      /// </summary>
      int Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.Count {
        get {
          return Read<int>(static self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___count);
        }
      }
      
      int Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.SelectedCount {
        get {
          return Read<int>(static self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___selectedcount);
        }
      }
      
      /// <summary>
      /// Returns null before the first Populate, or after a later record that had no sections key,
      /// since Reset nulls the field.
      /// </summary>
      Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>.Sections {
        get {
          return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection>>(static self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___sections);
        }
      }
      
      
      /// <summary>
      /// Static, so one key object per event is shared by every instance of this proxy. AddHandler,
      /// RemoveHandler and FireEvent are all given this key.
      /// </summary>
      private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>,int,IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___PageEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>,int,IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>>>();
      private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>>>();
      private static readonly Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___DataChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite,Zalsabex.Broker.Api.PerformerBase>>>();
}
