/*
 * Connects the broker's ZoneDisplay type to remoting. Create and Populate deal with proxies that
 * stand for remote objects. Serialize writes a local object's state as a tag-and-value list. Call
 * decodes the arguments of an incoming request and invokes the matching method. Object-valued
 * fields and arguments, such as zones and the product, are written and read through the shared
 * remoting context rather than by this class.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_ZoneDisplay_Adapter : ITypeAdapter {

   /// <summary>
   /// The remoting context shared with every proxy this adapter creates. Serialize and Call also
   /// use it for nested objects.
   /// </summary>
   private readonly IRemotingContext _cx;

   public Zalsabex_Broker_Api_ZoneDisplay_Adapter(IRemotingContext cx) {
      this._cx = cx;
   }

   public object Create(long oid) {
      return new Eldelin_Broker_Api_ZoneDisplay_Proxy(this._cx, oid);
   }

   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var pobj = (Eldelin_Broker_Api_ZoneDisplay_Proxy)obj;
      pobj.Populate(props, initial, r, ref pos);
   }

   /// <summary>
   /// Tags 1 to 9 are fixed per field. A null reference or a false flag is skipped, so
   /// SupportsIsEnabled false and IsEnabled false produce no bytes at all. Only the closing tag 0
   /// is always written.
   /// </summary>
   public void Serialize(object obj, Stream stream) {
      var cobj = (Zalsabex.Broker.Api.ZoneDisplay)obj;
      if (cobj.Type is not null) {
         RemotingUtils.WriteFlexInt(1, stream);
         RemotingUtils.WriteString(cobj.Type, stream);
      }
      if (cobj.Name is not null) {
         RemotingUtils.WriteFlexInt(2, stream);
         RemotingUtils.WriteString(cobj.Name, stream);
      }
      if (cobj.AutomaticZones is not null) {
         RemotingUtils.WriteFlexInt(3, stream);
         // The context writes the nested object into the same stream right after tag 3. Like every
         // nested object written in these adapters, it is passed with false as the last argument.
         this._cx.PutObject(cobj.AutomaticZones, stream, false);
      }
      if (cobj.ActiveZone is not null) {
         RemotingUtils.WriteFlexInt(4, stream);
         this._cx.PutObject(cobj.ActiveZone, stream, false);
      }
      if (cobj.SupportsIsEnabled != default(bool)) {
         RemotingUtils.WriteFlexInt(5, stream);
         RemotingUtils.WriteBoolean(cobj.SupportsIsEnabled, stream);
      }
      if (cobj.IsEnabled != default(bool)) {
         RemotingUtils.WriteFlexInt(6, stream);
         RemotingUtils.WriteBoolean(cobj.IsEnabled, stream);
      }
      if (cobj.SupportsEnableLyrics != default(bool)) {
         RemotingUtils.WriteFlexInt(7, stream);
         RemotingUtils.WriteBoolean(cobj.SupportsEnableLyrics, stream);
      }
      if (cobj.EnableLyrics != default(bool)) {
         RemotingUtils.WriteFlexInt(8, stream);
         RemotingUtils.WriteBoolean(cobj.EnableLyrics, stream);
      }
      if (cobj.Product is not null) {
         RemotingUtils.WriteFlexInt(9, stream);
         this._cx.PutObject(cobj.Product, stream, false);
      }
      RemotingUtils.WriteFlexInt(0, stream);
   }

   public void Bind(object obj) {
   }

   public void Unbind(object obj) {
   }

   /// <summary>
   /// Arguments are read from r in the order the target method takes them, and each read moves pos
   /// forward. Every branch here gives the target a callback, so cb_result gets empty bytes on
   /// success or the failed result otherwise.
   /// </summary>
   public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      var cobj = (Zalsabex.Broker.Api.ZoneDisplay)obj;
      switch (methodid) {
         case 138: {
            var p0 = RemotingUtils.ReadString(r, ref pos);
            cobj.SetName(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 139: {
            // The zone argument comes back from the context as object and is cast. A value of
            // another type throws InvalidCastException before AddAutomaticZone runs.
            var p0 = (Zalsabex.Broker.Api.Zone)this._cx.GetObject(r, ref pos);
            cobj.AddAutomaticZone(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 140: {
            var p0 = (Zalsabex.Broker.Api.Zone)this._cx.GetObject(r, ref pos);
            cobj.RemoveAutomaticZone(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 141: {
            var p0 = RemotingUtils.ReadBoolean(r, ref pos);
            cobj.SetIsEnabled(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 142: {
            var p0 = RemotingUtils.ReadBoolean(r, ref pos);
            cobj.SetEnableLyrics(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 143: {
            var p0 = (Zalsabex.Broker.Api.Zone)this._cx.GetObject(r, ref pos);
            cobj.Activate(p0, result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         case 144: {
            cobj.Deactivate(result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         // Any id outside 138 to 144 throws MissingMethodException with the id in its message, and
         // cb_result is not called.
         default: {
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
         }
      }
   } 
}
