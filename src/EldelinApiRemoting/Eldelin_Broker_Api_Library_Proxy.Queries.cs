/*
 * Forwards library query calls to a remote object. Each method posts a network action for _oid,
 * writes its profile id and criteria into a byte buffer, and invokes a numbered remote method
 * through _cx.CallMethod. A successful reply is decoded with _cx.GetObject into that method's
 * result type. The value, or the failed result, is then passed to the caller's callback through
 * the client context that the action supplies. All eleven methods share _cx and _oid and differ
 * only in method number, criteria type and result type.
 */
using System.IO;
using Base;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    /// <summary>
    /// Returns without waiting for anything. The outcome reaches cb_result later. When cb_result is
    /// null, the remote call is still made and its reply still decoded, but nothing is delivered.
    /// </summary>
    public void QueryGenres (System.Sooid profileid, Zalsabex.Broker.Api.GenreQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<GenreLite>> cb_result)
    {
        // The work runs inside the action posted for _oid. That action supplies clientcx, the
        // context used later to deliver the callback.
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                // The buffer holds the profile id first and the criteria second. Whatever reads
                // this buffer must take the values in the same order, so swapping these two writes
                // would misalign both.
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                // 456 selects the remote method. Each method here uses its own number from 456 to
                // 466, so each number must stay paired with its argument layout and result type.
                // stream.ToArray copies the bytes, so the array stays valid after the using block
                // disposes the stream, even though the reply arrives later.
                _cx.CallMethod (
                    _oid,
                    456, stream.ToArray (),
                  result =>
                  {
                      // Only a successful reply is decoded. A failed reply skips GetObject
                      // entirely.
                      if (result.IsSuccess)
                      {
                          // Decoding starts at offset 0 of the reply. GetObject advances __i past
                          // the bytes it reads, but nothing reads further afterwards.
                          int __i = 0;
                          byte[] __buf = result.Value;
                          // The cast throws InvalidCastException if the decoded object is of
                          // another type. A null reference passes the cast and becomes a null
                          // value.
                          var __ret = ((Zalsabex.Broker.Api.Query<GenreLite>) _cx.GetObject (__buf, ref __i));
                          // The callback is posted to clientcx instead of being called directly
                          // from this reply handler.
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<GenreLite>> (__ret)));
                      }
                      else
                      {
                          // The failed result is wrapped in the typed Result, so the caller
                          // receives the failure without a value.
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<GenreLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Same request and reply path as QueryGenres, using remote method 457 and period criteria.
    /// </summary>
    public void QueryPeriods (System.Sooid profileid, Zalsabex.Broker.Api.PeriodQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<PeriodLite>> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                // The profile id comes first, then the period criteria, matching the layout that
                // method 457 expects.
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    457, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          // A reply holding anything other than a Query of PeriodLite throws at
                          // this cast, inside the reply handler.
                          var __ret = ((Zalsabex.Broker.Api.Query<PeriodLite>) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<PeriodLite>> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<PeriodLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Same path as QueryGenres, using remote method 458 and form criteria.
    /// </summary>
    public void QueryForms (System.Sooid profileid, Zalsabex.Broker.Api.FormQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<FormLite>> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                // A changed method number would route these form criteria to a different remote
                // method with its own argument layout.
                _cx.CallMethod (
                    _oid,
                    458, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          var __ret = ((Zalsabex.Broker.Api.Query<FormLite>) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<FormLite>> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<FormLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Same path as QueryGenres, using remote method 459. Its criteria type is the same one
    /// AlbumQueryInfoCreate takes.
    /// </summary>
    public void QueryAlbums (System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<AlbumLite>> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    459, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          // The reply decodes to a Query of AlbumLite. A successful reply holding
                          // a null reference is delivered as a success with a null value.
                          var __ret = ((Zalsabex.Broker.Api.Query<AlbumLite>) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<AlbumLite>> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<AlbumLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Takes the same criteria as QueryAlbums but calls remote method 460. The result is an
    /// AlbumQueryInfo rather than a Query.
    /// </summary>
    public void AlbumQueryInfoCreate (System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.AlbumQueryInfo> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    460, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          // Only the result type differs from QueryAlbums. A reply of the wrong
                          // shape fails at this cast.
                          var __ret = ((Zalsabex.Broker.Api.AlbumQueryInfo) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.AlbumQueryInfo> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.AlbumQueryInfo> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Same path as QueryGenres, using remote method 461 and performer criteria.
    /// </summary>
    public void QueryPerformers (System.Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<PerformerLite>> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                // The same profile id and criteria order is used here as in
                // PerformerQueryInfoCreate. Only the method number separates the two requests.
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    461, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          var __ret = ((Zalsabex.Broker.Api.Query<PerformerLite>) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<PerformerLite>> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<PerformerLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Sends performer criteria to remote method 462 and expects a PerformerQueryInfo back.
    /// </summary>
    public void PerformerQueryInfoCreate (System.Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.PerformerQueryInfo> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    462, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          var __ret = ((Zalsabex.Broker.Api.PerformerQueryInfo) _cx.GetObject (__buf, ref __i));
                          // No delivery happens without a callback, so a null cb_result leaves
                          // this result unobserved.
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.PerformerQueryInfo> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.PerformerQueryInfo> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Same path as QueryGenres, using remote method 463 and track criteria.
    /// </summary>
    public void QueryTracks (System.Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<TrackLite>> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    463, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          // The reply decodes to a Query of TrackLite, starting from the first
                          // byte of the reply.
                          var __ret = ((Zalsabex.Broker.Api.Query<TrackLite>) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<TrackLite>> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<TrackLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Sends track criteria to remote method 464 and expects a TrackQueryInfo back.
    /// </summary>
    public void TrackQueryInfoCreate (System.Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.TrackQueryInfo> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    464, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          var __ret = ((Zalsabex.Broker.Api.TrackQueryInfo) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.TrackQueryInfo> (__ret)));
                      }
                      else
                      {
                          // A failure from method 464 reaches the caller through clientcx, just as
                          // a success does, rather than being thrown.
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.TrackQueryInfo> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Same path as QueryGenres, using remote method 465 and work criteria.
    /// </summary>
    public void QueryWorks (System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<WorkLite>> cb_result)
    {
        _cx.PostNetworkAction (_oid, clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                // Each call builds a fresh buffer, so concurrent calls on this proxy do not share
                // serialized bytes.
                _cx.CallMethod (
                    _oid,
                    465, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          var __ret = ((Zalsabex.Broker.Api.Query<WorkLite>) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<WorkLite>> (__ret)));
                      }
                      else
                      {
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Query<WorkLite>> (result)));
                      }
                  });
            }
        });
    }
    /// <summary>
    /// Sends work criteria to remote method 466, the highest number in this file, and expects a
    /// WorkQueryInfo back.
    /// </summary>
    public void WorkQueryInfoCreate (System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.WorkQueryInfo> cb_result)
    {
        _cx.PostNetworkAction (_oid,      clientcx =>
        {
            using (var stream = new MemoryStream ())
            {
                RemotingUtils.WriteSooid (profileid, stream);
                _cx.PutObject ((object)criteria, stream, false);
                _cx.CallMethod (
                    _oid,
                    466, stream.ToArray (),
                  result =>
                  {
                      if (result.IsSuccess)
                      {
                          int __i = 0;
                          byte[] __buf = result.Value;
                          // Decoding uses the same _cx that serialized the criteria, so both
                          // directions go through one context.
                          var __ret = ((Zalsabex.Broker.Api.WorkQueryInfo) _cx.GetObject (__buf, ref __i));
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.WorkQueryInfo> (__ret)));
                      }
                      else
                      {
                          // Ending this branch without posting when cb_result is null means a
                          // failed call is silently dropped for callers that passed no callback.
                          if (cb_result != null)
                              clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.WorkQueryInfo> (result)));
                      }
                  });
            }
        });
    }
}
