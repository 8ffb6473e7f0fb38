/*
 * Forwards library lookups for tracks, performers, works and performances to a remote object as
 * asynchronous calls. Each method serialises its id or id list into a memory buffer through _cx,
 * then sends it with CallMethod using the proxy's _oid and an integer that differs per method. The
 * reply handler decodes the result with the same _cx. The outcome is posted to the first entry of
 * _cx.PrivilegedClients, so the caller's callback runs through that client context's Post rather
 * than directly inside the reply handler. Single-id lookups send one object; list lookups wrap a
 * count and the objects in a length prefix and read the reply in the same count-then-objects
 * shape.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

using Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Library {
  /***** Method(0): Library.GetTrack(Zalsabex.Broker.Api.PersistentTrackId): Base.Result<Zalsabex.Broker.Api.TrackLite> */
  public void GetTrack(Zalsabex.Broker.Api.PersistentTrackId trackid, Base.ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
  {
    // Only the first privileged client is used, because the break at the end of the body leaves
    // the loop after one pass. If the collection is empty, no call is sent and cb_result is never
    // invoked.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {

        // The single id is the whole payload, with no length prefix, unlike the list lookups.
        _cx.PutObject(trackid, __send, false);

        // ToArray copies the buffer, so the payload does not depend on the stream, which the using
        // block disposes once CallMethod returns, whenever the reply later arrives.
        _cx.CallMethod(_oid, 632, __send.ToArray(), result => {
          if (result.IsSuccess) {
            // __off starts at 0, and GetObject advances it by reference past the bytes it
            // consumes.
            int __off = 0;
            byte[] bytes = result.Value;

            // The cast throws InvalidCastException if the decoded object is not a TrackLite, and
            // that exception is raised inside the reply handler, not in GetTrack.
            Zalsabex.Broker.Api.TrackLite ret = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref __off);

            // The remote call is made even when cb_result is null; only the delivery is skipped.
            // Post hands clientcx a closure that has captured ret.
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.TrackLite>(ret)));
          } else {
            // On failure, the reply object itself is passed to the Result constructor, and no
            // bytes are decoded.
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.TrackLite>(result)));
          }
        });
        // Leaves the loop after the first client, so each lookup makes at most one remote call.
        break;
      }
    }
  }

  /***** Method(1): Library.GetTracks(IEnumerable<Zalsabex.Broker.Api.PersistentTrackId>): Base.Result<IList<Zalsabex.Broker.Api.TrackLite>> */
  public void GetTracks(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PersistentTrackId> trackids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
  {
    // Same single-client rule as GetTrack: the break means only the first privileged client is
    // used, and with no clients the callback never runs.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {
        // BeginLengthPrefix returns a stream position. EndLengthPrefix must receive that same
        // value after all items are written, so the prefix spans the count and every object.
        int __off1 = RemotingUtils.BeginLengthPrefix(__send);

        // Count enumerates trackids once, and the foreach below enumerates it again. The sequence
        // must therefore yield the same items both times, or the count will not match the objects
        // written. For example, three ids write the count 3 followed by three objects.
        RemotingUtils.WriteInteger(System.Linq.Enumerable.Count<Zalsabex.Broker.Api.PersistentTrackId>(trackids), __send);
        foreach (Zalsabex.Broker.Api.PersistentTrackId obj0 in trackids) {
          _cx.PutObject(obj0, __send, false);
        }
        // Must run after the last PutObject and before ToArray, so the array sent includes
        // whatever it writes.
        RemotingUtils.EndLengthPrefix(__send, __off1);

        _cx.CallMethod(_oid, 633, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            // The first integer of the reply is read and discarded only to move __off past it. The
            // second is the element count.
            RemotingUtils.ReadInteger(bytes, ref __off);
            int count0 = RemotingUtils.ReadInteger(bytes, ref __off);
            // The list is sized from the reply's count, not from the request. A reply with count 2
            // for three requested ids therefore yields a two-element list. A count of 0 yields an
            // empty list that is still delivered as a success.
            IList<Zalsabex.Broker.Api.TrackLite> ret = new List<Zalsabex.Broker.Api.TrackLite>(count0);
            // Objects are read in order, and each GetObject call advances __off so the next read
            // starts where the previous one ended.
            for (int n0 = 0; n0 < count0; ++n0) {
              Zalsabex.Broker.Api.TrackLite obj0 = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref __off);

              ret.Add(obj0);
            }

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(2): Library.GetPerformer(Zalsabex.Broker.Api.PersistentPerformerId): Base.Result<Zalsabex.Broker.Api.PerformerLite> */
  public void GetPerformer(Zalsabex.Broker.Api.PersistentPerformerId performerid, Base.ResultCallback<Zalsabex.Broker.Api.PerformerLite> cb_result)
  {
    // Same single-id pattern as GetTrack, but with a PerformerLite reply.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {

        _cx.PutObject(performerid, __send, false);

        _cx.CallMethod(_oid, 634, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            // Throws InvalidCastException inside the reply handler if the decoded object is not a
            // PerformerLite.
            Zalsabex.Broker.Api.PerformerLite ret = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(bytes, ref __off);

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerLite>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerLite>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(3): Library.GetPerformers(IEnumerable<Zalsabex.Broker.Api.PersistentPerformerId>): Base.Result<IList<Zalsabex.Broker.Api.PerformerLite>> */
  public void GetPerformers(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PersistentPerformerId> performerids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>> cb_result)
  {
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {
        // Same request layout as GetTracks: a length prefix around a count and each performer id.
        int __off1 = RemotingUtils.BeginLengthPrefix(__send);

        // performerids is enumerated twice, once here for the count and once in the loop, so both
        // passes must see the same items.
        RemotingUtils.WriteInteger(System.Linq.Enumerable.Count<Zalsabex.Broker.Api.PersistentPerformerId>(performerids), __send);
        foreach (Zalsabex.Broker.Api.PersistentPerformerId obj0 in performerids) {
          _cx.PutObject(obj0, __send, false);
        }
        RemotingUtils.EndLengthPrefix(__send, __off1);

        _cx.CallMethod(_oid, 635, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            // Skips the leading integer and then reads the count, as in GetTracks.
            RemotingUtils.ReadInteger(bytes, ref __off);
            int count0 = RemotingUtils.ReadInteger(bytes, ref __off);
            IList<Zalsabex.Broker.Api.PerformerLite> ret = new List<Zalsabex.Broker.Api.PerformerLite>(count0);
            for (int n0 = 0; n0 < count0; ++n0) {
              Zalsabex.Broker.Api.PerformerLite obj0 = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(bytes, ref __off);

              ret.Add(obj0);
            }

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(4): Library.GetPerformerFull(Zalsabex.Broker.Api.PersistentPerformerId): Base.Result<Zalsabex.Broker.Api.Performer> */
  public void GetPerformerFull(Zalsabex.Broker.Api.PersistentPerformerId performerid, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result)
  {
    // Takes the same id type as GetPerformer but decodes the reply as Performer rather than
    // PerformerLite. The two methods differ only in the method number sent and the cast.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {

        _cx.PutObject(performerid, __send, false);

        _cx.CallMethod(_oid, 636, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            // The cast expects the full Performer type; a PerformerLite reply would throw here.
            Zalsabex.Broker.Api.Performer ret = (Zalsabex.Broker.Api.Performer)_cx.GetObject(bytes, ref __off);

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Performer>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Performer>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(5): Library.GetWork(Zalsabex.Broker.Api.PersistentWorkId): Base.Result<Zalsabex.Broker.Api.WorkLite> */
  public void GetWork(Zalsabex.Broker.Api.PersistentWorkId workid, Base.ResultCallback<Zalsabex.Broker.Api.WorkLite> cb_result)
  {
    // Single-id lookup like GetTrack, decoding a WorkLite.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {

        _cx.PutObject(workid, __send, false);

        _cx.CallMethod(_oid, 637, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            // Throws InvalidCastException inside the reply handler if the decoded object is not a
            // WorkLite.
            Zalsabex.Broker.Api.WorkLite ret = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(bytes, ref __off);

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.WorkLite>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.WorkLite>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(6): Library.GetWorks(IEnumerable<Zalsabex.Broker.Api.PersistentWorkId>): Base.Result<IList<Zalsabex.Broker.Api.WorkLite>> */
  public void GetWorks(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PersistentWorkId> workids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite>> cb_result)
  {
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {
        // Same prefixed count-then-objects request as GetTracks, here for work ids.
        int __off1 = RemotingUtils.BeginLengthPrefix(__send);

        // workids is enumerated twice, once here and once in the loop below, so both passes must
        // yield the same items.
        RemotingUtils.WriteInteger(System.Linq.Enumerable.Count<Zalsabex.Broker.Api.PersistentWorkId>(workids), __send);
        foreach (Zalsabex.Broker.Api.PersistentWorkId obj0 in workids) {
          _cx.PutObject(obj0, __send, false);
        }
        RemotingUtils.EndLengthPrefix(__send, __off1);

        _cx.CallMethod(_oid, 638, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            RemotingUtils.ReadInteger(bytes, ref __off);
            // The element count follows one discarded leading integer, as in the other list
            // lookups.
            int count0 = RemotingUtils.ReadInteger(bytes, ref __off);
            IList<Zalsabex.Broker.Api.WorkLite> ret = new List<Zalsabex.Broker.Api.WorkLite>(count0);
            for (int n0 = 0; n0 < count0; ++n0) {
              Zalsabex.Broker.Api.WorkLite obj0 = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(bytes, ref __off);

              ret.Add(obj0);
            }

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite>>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite>>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(7): Library.GetWorkFull(Zalsabex.Broker.Api.PersistentWorkId): Base.Result<Zalsabex.Broker.Api.Work> */
  public void GetWorkFull(Zalsabex.Broker.Api.PersistentWorkId workid, Base.ResultCallback<Zalsabex.Broker.Api.Work> cb_result)
  {
    // Mirrors GetPerformerFull: same id type as GetWork, but the reply is cast to the full Work
    // type.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {

        _cx.PutObject(workid, __send, false);

        _cx.CallMethod(_oid, 639, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            Zalsabex.Broker.Api.Work ret = (Zalsabex.Broker.Api.Work)_cx.GetObject(bytes, ref __off);

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Work>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Work>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(8): Library.GetPerformance(Zalsabex.Broker.Api.PersistentPerformanceId): Base.Result<Zalsabex.Broker.Api.PerformanceLite> */
  public void GetPerformance(Zalsabex.Broker.Api.PersistentPerformanceId performanceid, Base.ResultCallback<Zalsabex.Broker.Api.PerformanceLite> cb_result)
  {
    // Single-id lookup like GetTrack, decoding a PerformanceLite.
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {

        _cx.PutObject(performanceid, __send, false);

        _cx.CallMethod(_oid, 640, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            Zalsabex.Broker.Api.PerformanceLite ret = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(bytes, ref __off);

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformanceLite>(ret)));
          } else {
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformanceLite>(result)));
          }
        });
        break;
      }
    }
  }

  /***** Method(9): Library.GetPerformances(IEnumerable<Zalsabex.Broker.Api.PersistentPerformanceId>): Base.Result<IList<Zalsabex.Broker.Api.PerformanceLite>> */
  public void GetPerformances(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PersistentPerformanceId> performanceids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformanceLite>> cb_result)
  {
    foreach (ClientContext clientcx in _cx.PrivilegedClients) {
      using (MemoryStream __send = new MemoryStream()) {
        int __off1 = RemotingUtils.BeginLengthPrefix(__send);

        // performanceids is enumerated twice, here and in the loop below, so the count must match
        // the objects written.
        RemotingUtils.WriteInteger(System.Linq.Enumerable.Count<Zalsabex.Broker.Api.PersistentPerformanceId>(performanceids), __send);
        foreach (Zalsabex.Broker.Api.PersistentPerformanceId obj0 in performanceids) {
          _cx.PutObject(obj0, __send, false);
        }
        RemotingUtils.EndLengthPrefix(__send, __off1);

        _cx.CallMethod(_oid, 641, __send.ToArray(), result => {
          if (result.IsSuccess) {
            int __off = 0;
            byte[] bytes = result.Value;

            RemotingUtils.ReadInteger(bytes, ref __off);
            int count0 = RemotingUtils.ReadInteger(bytes, ref __off);
            // Capacity comes from the reply's count, and a count of 0 delivers an empty list as a
            // success.
            IList<Zalsabex.Broker.Api.PerformanceLite> ret = new List<Zalsabex.Broker.Api.PerformanceLite>(count0);
            for (int n0 = 0; n0 < count0; ++n0) {
              Zalsabex.Broker.Api.PerformanceLite obj0 = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(bytes, ref __off);

              ret.Add(obj0);
            }

            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformanceLite>>(ret)));
          } else {
            // A failed reply is passed straight into the Result constructor, as in every other
            // lookup here.
            if (cb_result != null)
              clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformanceLite>>(result)));
          }
        });
        break;
      }
    }
  }
}
