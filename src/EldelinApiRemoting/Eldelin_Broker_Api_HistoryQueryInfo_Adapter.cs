/*
 * Bridges the HistoryQueryInfo type to the remoting layer. Create wraps a remote object id in a
 * proxy, and Populate hands incoming property bytes to that proxy. Serialize writes a local
 * instance's set fields as numbered entries. Call dispatches incoming method ids, and Dispose is
 * the only one it handles.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_HistoryQueryInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

  public Eldelin_Broker_Api_HistoryQueryInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_HistoryQueryInfo_Proxy(_cx, oid);
  }

  public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    Eldelin_Broker_Api_HistoryQueryInfo_Proxy instance = (Eldelin_Broker_Api_HistoryQueryInfo_Proxy)obj;
    instance.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    Zalsabex.Broker.Api.HistoryQueryInfo instance = (Zalsabex.Broker.Api.HistoryQueryInfo)obj;
    // A null PlayDate is left out rather than written as a null. The terminating 0 is written
    // either way, so an instance with no date serializes as just the 0.
    if (instance.PlayDate != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(instance.PlayDate, stream, false);
    }
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    string methodname = methodid.ToString();

    Zalsabex.Broker.Api.HistoryQueryInfo proxy = (Zalsabex.Broker.Api.HistoryQueryInfo)obj;

    switch (methodid)
    {

      // method: Dispose
      case 983: { ((IDisposable)proxy).Dispose();  return; }
      default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodname);
    }
  }
}
