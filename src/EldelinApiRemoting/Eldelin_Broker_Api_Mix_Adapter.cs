/*
 * Maps Mix to the broker wire form and serves its one remote method, GetItems. Serialize writes
 * Mix's three own fields as tags 1 to 3 and the inherited MixBase fields as tags 4 and 5.
 * MixBase's own adapter numbers those two fields 1 and 2.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Mix_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Mix_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_Mix_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_Mix_Proxy) obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    var target = (Mix) obj;
    if (target.DescriptionType != null)
    {
      RemotingUtils.WriteFlexInt(1, stream);
    RemotingUtils.WriteString(target.DescriptionType, stream);
    }
    if (target.PerformerMixDescription != null)
    {
      RemotingUtils.WriteFlexInt(2, stream);
    _cx.PutObject(target.PerformerMixDescription, stream, false);
    }
    if (target.GenreMixDescription != null)
    {
      RemotingUtils.WriteFlexInt(3, stream);
    _cx.PutObject(target.GenreMixDescription, stream, false);
    }
    if (((MixBase) target).MixId != default(System.Sooid))
    {
      RemotingUtils.WriteFlexInt(4, stream);
    RemotingUtils.WriteSooid(((MixBase) target).MixId, stream);
    }
    if (((MixBase) target).Broker != null)
    {
      RemotingUtils.WriteFlexInt(5, stream);
    _cx.PutObject(((MixBase) target).Broker, stream, false);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    var target = (Mix) obj;
    switch(methodid)
    {
      case 793 /* GetItems */: 
        // GetItems reports through a callback, so Call returns right away. cb_result fires later,
        // when the Mix hands back its result.
        target.GetItems(result =>
        {
          if (result.IsSuccess)
          {
            using (var ms = new System.IO.MemoryStream())
            {
              // On success, the value is serialized into a fresh memory stream, and its bytes
              // become the reply payload.
              _cx.PutObject(result.Value, ms, false);
              cb_result(new Base.Result<byte[]>(ms.ToArray()));
            }
          }
          else
          {
            // A failed result is not serialized. It is passed on rewrapped as a byte-array result.
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        return;
      default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
