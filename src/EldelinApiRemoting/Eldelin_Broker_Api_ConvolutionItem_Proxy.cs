/*
 * Client-side proxy for a remote convolution object, identified by the context `_cx` and the
 * object id `_oid`. `Populate` decodes property updates into private backing fields. Calling
 * `Populate` again with `initial` false clears those fields and raises `Changed`. The `FilterName`
 * and `SupportsChunkedFilterUpload` getters read those fields through `Read`. Each method is
 * posted, its arguments are serialized into a byte payload, and the payload is sent with
 * `CallMethod` under a fixed method id. Replies, where any, go back to the caller's context passed
 * into `Post`.
 */
using System;
using System.IO;

using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

using Base;

public class Eldelin_Broker_Api_ConvolutionItem_Proxy : SharedObject<Eldelin_Broker_Api_ConvolutionItem_Proxy, RemotingThread>, IReferenceTypeProxy, ConvolutionItem
{
   private readonly IRemotingContext _cx;
   private readonly long _oid;

   internal Eldelin_Broker_Api_ConvolutionItem_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

   override protected Eldelin_Broker_Api_ConvolutionItem_Proxy Copy()
   {
      // `MemberwiseClone` is shallow, so the copy shares the same context and object id.
      var nro = (Eldelin_Broker_Api_ConvolutionItem_Proxy)MemberwiseClone();
      return nro;
   }

   IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
   long IReferenceTypeProxy.ObjectId { get { return _oid; } }

   #region Readonly Properties
   private string _backing__Eldelin_Broker_Api_ConvolutionItem_filtername = null;
   private bool _backing__Eldelin_Broker_Api_ConvolutionItem_supportschunkedfilterupload = false;
   #endregion

   /// <summary>
   /// Restores the defaults that the fields also start with, so a property missing from an update
   /// reads as null or false.
   /// </summary>
   internal void Reset()
   {
      _backing__Eldelin_Broker_Api_ConvolutionItem_filtername = null;
      _backing__Eldelin_Broker_Api_ConvolutionItem_supportschunkedfilterupload = false;
   }

   /// <summary>
   /// Reads (field id, value) pairs until a zero id. `props` maps each wire id to a local slot, and
   /// unknown slots are skipped through their mapping. For example, an update holding only the
   /// filter name leaves `SupportsChunkedFilterUpload` false after `Reset`.
   /// </summary>
   internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
   {
      if (!initial)
      {
         // On a later update, the barrier and `Reset` run before decoding, so no value from the
         // previous state survives.
         WriteBarrier();
         Reset();
      }

      int fid;
      while ((fid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
         var pmap = props[fid];
         switch(pmap.LocalId)
         {
            case 1: _backing__Eldelin_Broker_Api_ConvolutionItem_filtername = RemotingUtils.ReadString(r, ref pos); break;
            case 2: _backing__Eldelin_Broker_Api_ConvolutionItem_supportschunkedfilterupload = RemotingUtils.ReadBoolean(r, ref pos); break;
            default: pmap.Skip(r, ref pos); break;
         }
      }

      if (!initial)
      {
         // Handlers fire only for updates after the first, not for the initial populate.
         FireEvent(Eldelin_Broker_Api_ConvolutionItem_ChangedEvent, h => h(this));
      }
   }

   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      // No events are declared for this type, so every id throws.
      switch (eid)
      {
         default: throw new MissingEventException("unknown event id: " + eid);
      }
   }

   #region Event Declarations
   /// <summary>
   /// One static descriptor per proxy type is passed to `AddHandler`, `RemoveHandler` and
   /// `FireEvent`.
   /// </summary>
   private static Event<Action<ConvolutionItem>> Eldelin_Broker_Api_ConvolutionItem_ChangedEvent = new Event<Action<ConvolutionItem>>();
   event Action<ConvolutionItem> ConvolutionItem.Changed
   {
      add { AddHandler(Eldelin_Broker_Api_ConvolutionItem_ChangedEvent, value); }
      remove { RemoveHandler(Eldelin_Broker_Api_ConvolutionItem_ChangedEvent, value); }
   }
   #endregion

   void ConvolutionItem.UploadFilter(string filename, byte[] filterdata, ResultCallback<ConvolutionFilterParseResult> cb_result)
   {
      // The payload holds the file name and then the whole filter as one byte array, and it is
      // sent as method 372.
      Post(clientcx =>
      {
         using (var w = new MemoryStream())
         {
            RemotingUtils.WriteString(filename, w);
            RemotingUtils.WriteByteArray(filterdata, w);

            _cx.CallMethod(_oid, 372, w.ToArray(), result =>
            {
               if (result.IsSuccess)
               {
                  int pos = 0;
                  byte[] val = result.Value;
                  // The reply is decoded as one object starting at offset 0 and cast to the parse
                  // result.
                  var ret = (ConvolutionFilterParseResult)_cx.GetObject(val, ref pos);
                  // With a null callback, the reply is still decoded but nothing is posted.
                  if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Result<ConvolutionFilterParseResult>(ret)));
               }
               else
               {
                  if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Result<ConvolutionFilterParseResult>(result)));
               }
            });
         }
      });
   }

   /// <summary>
   /// Sends the id and file name as method 373 with no reply callback, so the caller gets no result
   /// or error.
   /// </summary>
   void ConvolutionItem.BeginUploadFilter(string uuid, string filename)
   {
      Post(clientcx =>
      {
         using (var w = new MemoryStream())
         {
            RemotingUtils.WriteString(uuid, w);
            RemotingUtils.WriteString(filename, w);

            _cx.CallMethod(_oid, 373, w.ToArray());
         }
      });
   }

   /// <summary>
   /// Each chunk repeats the id next to its bytes and goes out as method 374, also without a reply.
   /// </summary>
   void ConvolutionItem.UploadFilterChunk(string uuid, byte[] filterdata)
   {
      Post(clientcx =>
      {
         using (var w = new MemoryStream())
         {
            RemotingUtils.WriteString(uuid, w);
            RemotingUtils.WriteByteArray(filterdata, w);

            _cx.CallMethod(_oid, 374, w.ToArray());
         }
      });
   }

   /// <summary>
   /// Sends only the id, as method 375. The parse result comes back the same way as in
   /// `UploadFilter`.
   /// </summary>
   void ConvolutionItem.EndUploadFilter(string uuid, ResultCallback<ConvolutionFilterParseResult> cb_result)
   {
      Post(clientcx =>
      {
         using (var w = new MemoryStream())
         {
            RemotingUtils.WriteString(uuid, w);

            _cx.CallMethod(_oid, 375, w.ToArray(), result =>
            {
               if (result.IsSuccess)
               {
                  int pos = 0;
                  byte[] val = result.Value;
                  var ret = (ConvolutionFilterParseResult)_cx.GetObject(val, ref pos);
                  if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Result<ConvolutionFilterParseResult>(ret)));
               }
               else
               {
                  if (cb_result != null) clientcx.Post(() => cb_result.Invoke(new Result<ConvolutionFilterParseResult>(result)));
               }
            });
         }
      });
   }

   /// <summary>
   /// The payload is empty. Success or failure is wrapped in the non-generic `Result`.
   /// </summary>
   void ConvolutionItem.Clear(ResultCallback cb_result)
   {
      Post(clientcx =>
      {
         using (var w = new MemoryStream())
         {
            _cx.CallMethod(_oid, 376, w.ToArray(), result =>
            {
               if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
            });
         }
      });
   }

   string ConvolutionItem.FilterName { get { return Read(self => self._backing__Eldelin_Broker_Api_ConvolutionItem_filtername); } }
   bool ConvolutionItem.SupportsChunkedFilterUpload { get { return Read(self => self._backing__Eldelin_Broker_Api_ConvolutionItem_supportschunkedfilterupload); } }
}
