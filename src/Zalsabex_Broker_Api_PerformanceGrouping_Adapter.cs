/*
 * Reads and writes a PerformanceGrouping as two tagged integers ended by a 0 tag. TrackCount uses
 * tag 1 and PerformanceCount uses tag 2. Populate maps wire ids through props and skips unknown
 * ones, so pos stays aligned.
 */
using System.IO;
using System.Linq;
using Base;

using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Zalsabex;


public class Zalsabex_Broker_Api_PerformanceGrouping_Adapter:ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_PerformanceGrouping_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new PerformanceGrouping();
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte [] r, ref int pos)
  {
    PerformanceGrouping h=(PerformanceGrouping)obj;
    
    int id;
    while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      PropertyMapping p=props[id];
      
      switch (p.LocalId)
      {
        case 1 : h.TrackCount = RemotingUtils.ReadInteger(r, ref pos); break;
        case 2 : h.PerformanceCount = RemotingUtils.ReadInteger(r, ref pos); break;
        default : p.Skip(r, ref pos); break;
      }
    }
  }
  
  public void Serialize(object obj, System.IO.Stream stream)
  {
    PerformanceGrouping h=(PerformanceGrouping)obj;
    
    // Zero counts are left out. A grouping with both counts at 0 is written as only the
    // terminating 0, and it reads back as a fresh object with both counts at 0.
    if (h.TrackCount != 0)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger(h.TrackCount, stream);
    }

    if (h.PerformanceCount != 0)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger(h.PerformanceCount, stream);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }
  
  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// No remote methods are offered, so every call reports Status.NotSupported.
  /// </summary>
  public void Call(object obj, int methodid, byte [] args, ref int pos, ResultCallback<byte []> cb_result)
  {
    cb_result(Status.NotSupported);
  }
}
