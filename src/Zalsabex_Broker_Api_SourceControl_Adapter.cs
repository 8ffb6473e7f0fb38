/*
 * Bridges the broker's SourceControl type to the remoting layer. Create and Populate build and
 * fill proxy objects for a remote object id. Serialize writes a local object's fields as tagged
 * values. Call runs an incoming method request on a local object. The context given to the
 * constructor is handed on to every proxy created here.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_SourceControl_Adapter : ITypeAdapter {

   private readonly IRemotingContext _cx;

   public Zalsabex_Broker_Api_SourceControl_Adapter(IRemotingContext cx) {
      this._cx = cx;
   }

   public object Create(long oid) {
      return new Eldelin_Broker_Api_SourceControl_Proxy(this._cx, oid);
   }

   public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
      var pobj = (Eldelin_Broker_Api_SourceControl_Proxy)obj;
      pobj.Populate(props, initial, r, ref pos);
   }

   /// <summary>
   /// Each field is written as its tag number and then its value, and only when it is not null or
   /// false. For example, DisplayName set, SupportsStandby true and the rest null gives tag 2,
   /// string, tag 3, boolean, tag 0.
   /// </summary>
   public void Serialize(object obj, Stream stream) {
      var cobj = (Zalsabex.Broker.Api.SourceControl)obj;
      if (cobj.Status is not null) {
         RemotingUtils.WriteFlexInt(1, stream);
         RemotingUtils.WriteString(cobj.Status, stream);
      }
      if (cobj.DisplayName is not null) {
         RemotingUtils.WriteFlexInt(2, stream);
         RemotingUtils.WriteString(cobj.DisplayName, stream);
      }
      if (cobj.SupportsStandby != default(bool)) {
         RemotingUtils.WriteFlexInt(3, stream);
         RemotingUtils.WriteBoolean(cobj.SupportsStandby, stream);
      }
      if (cobj.ControlKey is not null) {
         RemotingUtils.WriteFlexInt(4, stream);
         RemotingUtils.WriteString(cobj.ControlKey, stream);
      }
      RemotingUtils.WriteFlexInt(0, stream);
   }

   public void Bind(object obj) {
   }

   public void Unbind(object obj) {
   }

   /// <summary>
   /// Chooses the target by method id. Ids 135 and 136 never call cb_result. Id 137 replies with
   /// empty bytes on success or forwards the failed result.
   /// </summary>
   public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
      var cobj = (Zalsabex.Broker.Api.SourceControl)obj;
      switch (methodid) {
         case 135: {
            cobj.Standby();
            break;
         }
         case 136: {
            cobj.ToggleStandby();
            break;
         }
         case 137: {
            cobj.ConvenienceSwitch(result => { if (result.IsSuccess) { cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Base.Result<byte[]>(result)); } });
            break;
         }
         default: {
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
         }
      }
   } 
}
