/*
 * Connects the WorkQueryInfo type to the remoting layer. Create and Populate work on the proxy
 * side: Create wraps a remote object id, and Populate fills the proxy from received property
 * bytes. Serialize writes each non-null query field under its own number, 1 to 8, followed by 0.
 * Call reads the method id and any arguments from the request buffer and invokes the matching
 * histogram query. It then sends the result back through cb_result as a length-prefixed byte
 * array. Dispose is also dispatched, and unknown ids raise MissingMethodException.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_WorkQueryInfo_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
  /// <summary>
  /// Remoting context shared by this adapter. It builds proxies and writes nested objects, both in
  /// Serialize and in the method replies.
  /// </summary>
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

  public Eldelin_Broker_Api_WorkQueryInfo_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_WorkQueryInfo_Proxy(_cx, oid);
  }

  public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    Eldelin_Broker_Api_WorkQueryInfo_Proxy instance = (Eldelin_Broker_Api_WorkQueryInfo_Proxy)obj;
    instance.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream)
  {
    // Each field is written as a flex-int field number followed by the object, and null fields are
    // skipped. For example, with only Tags and Forms set, the stream holds 6, the Tags object, 7,
    // the Forms object, then 0. Renumbering or reordering these numbers changes the bytes on the
    // wire.
    Zalsabex.Broker.Api.WorkQueryInfo instance = (Zalsabex.Broker.Api.WorkQueryInfo)obj;
    if (instance.Periods != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(instance.Periods, stream, false);
    }
    if (instance.PerformanceCount != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(instance.PerformanceCount, stream, false);
    }
    if (instance.CompositionDate != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(instance.CompositionDate, stream, false);
    }
    if (instance.Locations != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(instance.Locations, stream, false);
    }
    if (instance.Composers != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
      _cx.PutObject(instance.Composers, stream, false);
    }
    if (instance.Tags != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
      _cx.PutObject(instance.Tags, stream, false);
    }
    if (instance.Forms != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(instance.Forms, stream, false);
    }
    if (instance.Instrumentations != null)
    {
      Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
      _cx.PutObject(instance.Instrumentations, stream, false);
    }
    // The 0 closes the field list and is written even when every field is null.
    Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// Dispatches a remote call. methodid selects the operation, r holds its arguments starting at
  /// pos, and cb_result receives either the encoded reply or the failure.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
  {
    // Kept as text only for the unknown-method error message.
    string methodname = methodid.ToString();

    Zalsabex.Broker.Api.WorkQueryInfo proxy = (Zalsabex.Broker.Api.WorkQueryInfo)obj;

    switch (methodid)
    {

      // method: GetComposers
      case 978:
        {
          String title;
          // ReadString advances pos past the title, so pos stays correct for anything read after
          // it.
          title = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          // The reply is built inside this callback when the query delivers its result, not after
          // GetComposers returns. Call itself hands nothing back.
          proxy.GetComposers(title, delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>> result)
          {
            if (result.IsSuccess)
            {
              using
              (
                MemoryStream memstream = new MemoryStream()
              )
              {
                // BeginLengthPrefix reserves room for the length and returns its position.
                // EndLengthPrefix fills it in once the count and all items are written, so the
                // reply reads as length, item count, then each histogram item. An empty list still
                // yields a length prefix and a count of 0.
                int lenpos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memstream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memstream);
                foreach ( Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite> item in result.Value )
                {
                _cx.PutObject(item, memstream, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memstream,lenpos);
                cb_result.Invoke(new Base.Result<byte[]>(memstream.ToArray()));
              }
            }
            else
            {
              // On failure, the original result is wrapped into a byte-array result, so cb_result
              // receives the failure instead of an encoded list.
              cb_result.Invoke(new Base.Result<byte[]>(result));
            }
          })
          ;
       return;
        }
      // method: GetTags
      case 979:
        {
          String title;
          // Same flow as GetComposers, differing only in the query called and the item type,
          // TagLite.
          title = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          proxy.GetTags(title, delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>> result)
          {
            if (result.IsSuccess)
            {
              using
              (
                MemoryStream memstream = new MemoryStream()
              )
              {
                int lenpos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memstream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memstream);
                foreach ( Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite> item in result.Value )
                {
                _cx.PutObject(item, memstream, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memstream,lenpos);
                cb_result.Invoke(new Base.Result<byte[]>(memstream.ToArray()));
              }
            }
            else
            {
              cb_result.Invoke(new Base.Result<byte[]>(result));
            }
          })
          ;
       return;
        }
      // method: GetForms
      case 980:
        {
          String title;
          // GetForms and GetInstrumentations return string-keyed histogram items but are otherwise
          // encoded exactly like the composer and tag replies.
          title = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          proxy.GetForms(title, delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>> result)
          {
            if (result.IsSuccess)
            {
              using
              (
                MemoryStream memstream = new MemoryStream()
              )
              {
                int lenpos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memstream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memstream);
                foreach ( Zalsabex.Broker.Api.HistogramItem<string> item in result.Value )
                {
                _cx.PutObject(item, memstream, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memstream,lenpos);
                cb_result.Invoke(new Base.Result<byte[]>(memstream.ToArray()));
              }
            }
            else
            {
              cb_result.Invoke(new Base.Result<byte[]>(result));
            }
          })
          ;
       return;
        }
      // method: GetInstrumentations
      case 981:
        {
          String title;
          title = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
          proxy.GetInstrumentations(title, delegate (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<string>>> result)
          {
            if (result.IsSuccess)
            {
              using
              (
                MemoryStream memstream = new MemoryStream()
              )
              {
                int lenpos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memstream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memstream);
                foreach ( Zalsabex.Broker.Api.HistogramItem<string> item in result.Value )
                {
                _cx.PutObject(item, memstream, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memstream,lenpos);
                cb_result.Invoke(new Base.Result<byte[]>(memstream.ToArray()));
              }
            }
            else
            {
              cb_result.Invoke(new Base.Result<byte[]>(result));
            }
          })
          ;
       return;
        }
      // method: Dispose
      case 982: { ((IDisposable)proxy).Dispose();  return; }
      // Any id not listed ends here as a MissingMethodException. This includes 983, which the
      // HistoryQueryInfo adapter uses for Dispose.
      default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodname);
    }
  }
}
