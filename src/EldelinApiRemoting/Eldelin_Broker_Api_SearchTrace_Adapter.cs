/*
 * Treats a SearchTrace as having no fields. Populate steps over every property until key 0, and
 * Serialize writes only that terminator, so no property data passes through in either direction.
 * Call reports NotSupported.
 */
#pragma warning disable 162
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;



public class Eldelin_Broker_Api_SearchTrace_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;
  public Eldelin_Broker_Api_SearchTrace_Adapter(IRemotingContext cx) {
    _cx = cx; 
  }
  public object Create(long oid) {
    return new SearchTrace();
  }
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r,  ref int pos) {
    SearchTrace x = (SearchTrace)obj;    
    int k; // property key
    while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
      // The range check still runs before Skip. An out-of-range key throws instead of being
      // skipped.
      if (k < 0 || k >= props.Length) {
        throw new InvalidDataException("Property key out of range.");
      }
      PropertyMapping p = props[k];
      switch(p.LocalId) {
        default:
         p.Skip(r, ref pos);
         break;
      }
    }
  }
  public void Serialize(object obj, Stream stream) {
    SearchTrace x = (SearchTrace)obj;
    RemotingUtils.WriteFlexInt(0, stream);
  }
  public void Bind(object obj) {
  }
  public void Unbind(object obj) {
  }
  public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
    cb_result(Status.NotSupported);
  }
}
