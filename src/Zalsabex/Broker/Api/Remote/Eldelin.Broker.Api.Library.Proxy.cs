/*
 * Client-side stubs for the library interface: each method turns its arguments into bytes, sends
 * them with _cx.CallMethod addressed by _oid and an integer of its own, and reports the reply
 * through an optional callback. The work runs inside a delegate given to Post, which supplies a
 * ClientContext, and the reply is handed back through that context's Post rather than passed to
 * cb_result straight from CallMethod. Scalars use RemotingUtils writers, objects use
 * _cx.PutObject, and sequences use either WriteIList or a hand-built count-and-items block
 * bracketed by BeginLengthPrefix and EndLengthPrefix. Replies are wrapped in Base.Result; typed
 * results also carry a decoding delegate that reads the payload with _cx.GetObject or a
 * RemotingUtils reader, and yields null or zero when no payload came back.
 */
namespace Zalsabex.Broker.Api.Remote {
  using System;
  using System.IO;

  /// <summary>
  /// Library API.
  /// </summary>
  public partial class Eldelin_Broker_Api_Library_Proxy : Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Broker.RemotingThread>, Broker.Remoting.IReferenceTypeProxy, Broker.Api.Library {
    /// <summary>
    /// Set profile appropriate ListenLater state for albums.
    /// </summary>
    void Broker.Api.Library.SetListenLaterState(Sooid profileid, System.Collections.Generic.IEnumerable<Broker.Api.AlbumBase> album, Broker.Api.ListenLaterState state, Base.ResultCallback cb_result) {
      // Nothing is written when this method is called: the profile id, the album sequence and the
      // state are captured by the delegate and only serialized when Post runs it, so the sequence
      // is enumerated at that later point.
      Post(delegate(Concurrency.ClientContext clientcx) {
        // Each call gets its own buffer. ToArray below returns a copy of the bytes, so disposing
        // the stream at the end of the using block does not touch what CallMethod was given.
        using (var mem = new MemoryStream()) {
          // Arguments go out in parameter order: profile id, then the bracketed album block, then
          // the state. Moving any of these writes changes the byte layout of the request.
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          // BeginLengthPrefix returns a marker that EndLengthPrefix needs back. The pair brackets
          // the count and every album; the profile id written before and the state written after
          // stay outside the bracket.
          var startLength1 = Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
          // The sequence is walked twice, once here by Count and once by the foreach, so it must
          // yield the same items both times or the written count will disagree with the entries
          // that follow. For three albums the bracket holds the integer 3 followed by three
          // PutObject entries. Count throws ArgumentNullException on a null sequence, and that
          // happens inside the posted delegate, not at the call.
          Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(album), mem);
          // Albums are written with _cx.PutObject rather than a RemotingUtils writer, so each one
          // is encoded however the remoting context encodes that object.
          foreach (var item1 in album) _cx.PutObject(item1, mem);
          // Has to come after the last item and before the state, and must be given the same
          // marker that BeginLengthPrefix returned.
          Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, startLength1);
          // The enum is cast to int, so only its numeric value is sent, never its name.
          Broker.Remoting.RemotingUtils.WriteInteger((int)state, mem);
          // This call returns no value, so the reply bytes are used only through the non-generic
          // Base.Result built from them.
          _cx.CallMethod(_oid, 611, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // A null cb_result does not stop the request: the state change is still sent and the
            // reply is simply dropped. Otherwise the outcome is re-posted through clientcx instead
            // of being invoked here.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Set profile appropriate ListenLater state for performers.
    /// </summary>
    void Broker.Api.Library.SetListenLaterState(Sooid profileid, System.Collections.Generic.IEnumerable<Broker.Api.PerformerBase> performer, Broker.Api.ListenLaterState state, Base.ResultCallback cb_result) {
      // Same framing as the album overload, with performers inside the bracket and their own
      // method integer; the two bodies differ only in those two places, so a change to the layout
      // of one applies to the other as well.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          var startLength1 = Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
          // Double enumeration applies here too: a lazily built performer sequence is walked once
          // for Count and again for the PutObject loop.
          Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(performer), mem);
          foreach (var item1 in performer) _cx.PutObject(item1, mem);
          Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, startLength1);
          // The state follows the closed bracket, exactly as in the album overload.
          Broker.Remoting.RemotingUtils.WriteInteger((int)state, mem);
          _cx.CallMethod(_oid, 612, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Set profile appropriate ListenLater state for listenLaterItems.
    /// </summary>
    void Broker.Api.Library.SetListenLaterState(Sooid profileid, System.Collections.Generic.IEnumerable<Broker.Api.ListenLaterItem> items, Broker.Api.ListenLaterState state, Base.ResultCallback cb_result) {
      // Third overload of the same shape, taking ListenLaterItem entries; which overload runs is
      // chosen at compile time by the element type of the sequence passed.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          var startLength1 = Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
          // An empty sequence is allowed: Count writes 0 and the foreach writes nothing, so the
          // bracket holds only that zero.
          Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(items), mem);
          foreach (var item1 in items) _cx.PutObject(item1, mem);
          Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, startLength1);
          Broker.Remoting.RemotingUtils.WriteInteger((int)state, mem);
          _cx.CallMethod(_oid, 613, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // As in the other setters, the request is sent even when no callback was supplied.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Get the ListenLater list.
    /// </summary>
    void Broker.Api.Library.GetListenLater(Broker.Api.Profile profile, System.Collections.Generic.IList<string> languageSettings, Base.ResultCallback<Broker.Api.DataList<Broker.Api.ListenLaterItem>> cb_result) {
      // Unlike the setters, this one sends the whole profile object through PutObject rather than
      // a Sooid.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          _cx.PutObject(profile, mem);
          // WriteIList gets WriteString as its per-element writer, so each language setting is
          // encoded by the same routine RemotingUtils uses for any single string.
          Broker.Remoting.RemotingUtils.WriteIList(languageSettings, mem, new Action<string, MemoryStream>(Broker.Remoting.RemotingUtils.WriteString));
          _cx.CallMethod(_oid, 614, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // The decoding delegate is handed to Base.Result along with the raw reply and is not
            // run here. When it runs, a null payload gives a null list without touching _cx;
            // otherwise the bytes are read back with GetObject and cast, which throws
            // InvalidCastException if the object read is not a DataList of ListenLaterItem.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.DataList<Broker.Api.ListenLaterItem>>(result, new Func<Base.Result, Broker.Api.DataList<Broker.Api.ListenLaterItem>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.DataList<Broker.Api.ListenLaterItem>)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get the profile appropriate listen later duration preference.
    /// </summary>
    void Broker.Api.Library.GetListenLaterDurationPreference(Sooid profileid, Base.ResultCallback<int> cb_result) {
      // Only the profile id is sent; the value comes back in the reply payload.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          _cx.CallMethod(_oid, 615, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // A null payload decodes to default(int), which is 0, so a reply without a payload and
            // a stored zero look the same through this decoder. Otherwise ReadInteger reads from
            // position 0 of a fresh stream over the payload.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<int>(result, new Func<Base.Result, int>(delegate { if (result.Value == null) return default(int); using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadInteger(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get the profile appropriate listen later percentage preference.
    /// </summary>
    void Broker.Api.Library.GetListenLaterPercentPreference(Sooid profileid, Base.ResultCallback<double> cb_result) {
      // Same request as the duration getter, differing in method integer and in how the reply is
      // decoded.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          _cx.CallMethod(_oid, 616, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // ReadDouble replaces ReadInteger; a null payload gives default(double), which is 0.0.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<double>(result, new Func<Base.Result, double>(delegate { if (result.Value == null) return default(double); using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadDouble(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Set the profile appropriate listen later duration preference.
    /// </summary>
    void Broker.Api.Library.SetListenLaterDurationPreference(Sooid profileid, int seconds, Base.ResultCallback cb_result) {
      // The request holds the profile id followed by the seconds value, in that order.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          // The value is written as passed; nothing on this side checks its range, so zero or
          // negative seconds are sent unchanged.
          Broker.Remoting.RemotingUtils.WriteInteger(seconds, mem);
          _cx.CallMethod(_oid, 617, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Set the profile appropriate listen later percentage preference.
    /// </summary>
    void Broker.Api.Library.SetListenLaterPercentPreference(Sooid profileid, double percent, Base.ResultCallback cb_result) {
      // Mirrors the duration setter, with a double in place of the int.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          Broker.Remoting.RemotingUtils.WriteSooid(profileid, mem);
          // Sent exactly as given; this code neither clamps nor rescales the percentage.
          Broker.Remoting.RemotingUtils.WriteDouble(percent, mem);
          _cx.CallMethod(_oid, 618, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Get a persistent id for the specified album.
    /// </summary>
    void Broker.Api.Library.GetPersistentAlbumId(Broker.Api.AlbumBase album, Base.ResultCallback<Broker.Api.PersistentAlbumId> cb_result) {
      // The request body is only the album's PutObject encoding; no other argument follows it.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          _cx.PutObject(album, mem);
          _cx.CallMethod(_oid, 619, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // The reply holds one object. The cast to PersistentAlbumId sits inside the decoder,
            // so a reply of another type only throws when Base.Result runs that decoder.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PersistentAlbumId>(result, new Func<Base.Result, Broker.Api.PersistentAlbumId>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PersistentAlbumId)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get persistent ids for the specified albums.
    /// </summary>
    void Broker.Api.Library.GetPersistentAlbumIds(System.Collections.Generic.IEnumerable<Broker.Api.AlbumBase> albums, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PersistentAlbumId>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Unlike SetListenLaterState, this list goes through WriteIList with a PutObject
          // delegate per element instead of a hand-written count and bracket. mem2 is whatever
          // stream WriteIList passes to the delegate, not a buffer created here.
          Broker.Remoting.RemotingUtils.WriteIList(albums, mem, new Action<Broker.Api.AlbumBase, MemoryStream>(delegate(Broker.Api.AlbumBase item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 620, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // ReadIList calls the inner delegate once per element, and that delegate casts each
            // GetObject result to PersistentAlbumId. Its stream parameter is named mem3 because
            // mem2 already names the stream over the payload in the enclosing delegate, and an
            // anonymous method parameter may not reuse that name.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PersistentAlbumId>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PersistentAlbumId>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PersistentAlbumId>(delegate(MemoryStream mem3) { return (Broker.Api.PersistentAlbumId)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a persistent id for the specified track.
    /// </summary>
    void Broker.Api.Library.GetPersistentTrackId(Broker.Api.TrackBase track, Base.ResultCallback<Broker.Api.PersistentTrackId> cb_result) {
      // Single-object request, laid out like GetPersistentAlbumId but carrying a track and its own
      // method integer.
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          _cx.PutObject(track, mem);
          _cx.CallMethod(_oid, 621, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // A null payload gives a null id; otherwise one object is read and cast to
            // PersistentTrackId.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PersistentTrackId>(result, new Func<Base.Result, Broker.Api.PersistentTrackId>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PersistentTrackId)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get persistent ids for the specified tracks.
    /// </summary>
    void Broker.Api.Library.GetPersistentTrackIds(System.Collections.Generic.IEnumerable<Broker.Api.TrackBase> tracks, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PersistentTrackId>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Each track is written by the delegate through _cx.PutObject; the list framing around
          // the items comes from WriteIList.
          Broker.Remoting.RemotingUtils.WriteIList(tracks, mem, new Action<Broker.Api.TrackBase, MemoryStream>(delegate(Broker.Api.TrackBase item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 622, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // A null payload gives a null list, not an empty one, so a caller has to handle null
            // as well as a list with zero elements.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PersistentTrackId>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PersistentTrackId>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PersistentTrackId>(delegate(MemoryStream mem3) { return (Broker.Api.PersistentTrackId)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a persistent id for the specified performer.
    /// </summary>
    void Broker.Api.Library.GetPersistentPerformerId(Broker.Api.PerformerBase performer, Base.ResultCallback<Broker.Api.PersistentPerformerId> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Same single-object request, here for a performer.
          _cx.PutObject(performer, mem);
          _cx.CallMethod(_oid, 623, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PersistentPerformerId>(result, new Func<Base.Result, Broker.Api.PersistentPerformerId>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PersistentPerformerId)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get persistent ids for the specified performers.
    /// </summary>
    void Broker.Api.Library.GetPersistentPerformerIds(System.Collections.Generic.IEnumerable<Broker.Api.PerformerBase> performers, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PersistentPerformerId>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // The performer list is written element by element through the same
          // WriteIList-plus-PutObject pattern as the album and track lists.
          Broker.Remoting.RemotingUtils.WriteIList(performers, mem, new Action<Broker.Api.PerformerBase, MemoryStream>(delegate(Broker.Api.PerformerBase item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 624, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element read is cast to PersistentPerformerId; an element of another type
            // throws InvalidCastException when the decoder runs.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PersistentPerformerId>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PersistentPerformerId>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PersistentPerformerId>(delegate(MemoryStream mem3) { return (Broker.Api.PersistentPerformerId)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a persistent id for the specified work.
    /// </summary>
    void Broker.Api.Library.GetPersistentWorkId(Broker.Api.WorkBase work, Base.ResultCallback<Broker.Api.PersistentWorkId> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Single work object, no other arguments.
          _cx.PutObject(work, mem);
          _cx.CallMethod(_oid, 625, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PersistentWorkId>(result, new Func<Base.Result, Broker.Api.PersistentWorkId>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PersistentWorkId)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get persistent ids for the specified works.
    /// </summary>
    void Broker.Api.Library.GetPersistentWorkIds(System.Collections.Generic.IEnumerable<Broker.Api.WorkBase> works, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PersistentWorkId>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // List request for works, framed by WriteIList.
          Broker.Remoting.RemotingUtils.WriteIList(works, mem, new Action<Broker.Api.WorkBase, MemoryStream>(delegate(Broker.Api.WorkBase item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 626, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Decoded element by element into PersistentWorkId values, with null for a missing
            // payload.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PersistentWorkId>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PersistentWorkId>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PersistentWorkId>(delegate(MemoryStream mem3) { return (Broker.Api.PersistentWorkId)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a persistent id for the specified performance.
    /// </summary>
    void Broker.Api.Library.GetPersistentPerformanceId(Broker.Api.PerformanceBase performance, Base.ResultCallback<Broker.Api.PersistentPerformanceId> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Single performance object, no other arguments.
          _cx.PutObject(performance, mem);
          _cx.CallMethod(_oid, 627, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PersistentPerformanceId>(result, new Func<Base.Result, Broker.Api.PersistentPerformanceId>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PersistentPerformanceId)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get persistent ids for the specified performances.
    /// </summary>
    void Broker.Api.Library.GetPersistentPerformanceIds(System.Collections.Generic.IEnumerable<Broker.Api.PerformanceBase> performances, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PersistentPerformanceId>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // List request for performances, framed by WriteIList.
          Broker.Remoting.RemotingUtils.WriteIList(performances, mem, new Action<Broker.Api.PerformanceBase, MemoryStream>(delegate(Broker.Api.PerformanceBase item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 628, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element is cast to PersistentPerformanceId; a missing payload yields null.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PersistentPerformanceId>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PersistentPerformanceId>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PersistentPerformanceId>(delegate(MemoryStream mem3) { return (Broker.Api.PersistentPerformanceId)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get an album lite by id.
    /// </summary>
    void Broker.Api.Library.GetAlbumLite(Broker.Api.PersistentAlbumId albumid, Base.ResultCallback<Broker.Api.AlbumLite> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // The persistent id is the only argument. GetAlbumLite and GetAlbum send the same body
          // and differ only in method integer and result cast.
          _cx.PutObject(albumid, mem);
          _cx.CallMethod(_oid, 629, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.AlbumLite>(result, new Func<Base.Result, Broker.Api.AlbumLite>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.AlbumLite)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get album lites by ids.
    /// </summary>
    void Broker.Api.Library.GetAlbumLites(System.Collections.Generic.IEnumerable<Broker.Api.PersistentAlbumId> albumids, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.AlbumLite>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Takes persistent ids as input, the reverse of GetPersistentAlbumIds, but uses the same
          // WriteIList framing.
          Broker.Remoting.RemotingUtils.WriteIList(albumids, mem, new Action<Broker.Api.PersistentAlbumId, MemoryStream>(delegate(Broker.Api.PersistentAlbumId item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 630, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element is cast to AlbumLite. Whether the reply has one entry per requested id
            // is not checked here.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.AlbumLite>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.AlbumLite>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.AlbumLite>(delegate(MemoryStream mem3) { return (Broker.Api.AlbumLite)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get an album by id.
    /// </summary>
    void Broker.Api.Library.GetAlbum(Broker.Api.PersistentAlbumId albumid, Base.ResultCallback<Broker.Api.Album> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Same body as GetAlbumLite; the reply is cast to the full Album type.
          _cx.PutObject(albumid, mem);
          _cx.CallMethod(_oid, 631, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.Album>(result, new Func<Base.Result, Broker.Api.Album>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.Album)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a track lite by id.
    /// </summary>
    void Broker.Api.Library.GetTrackLite(Broker.Api.PersistentTrackId trackid, Base.ResultCallback<Broker.Api.TrackLite> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // The track id is written as an object, not through a dedicated id writer.
          _cx.PutObject(trackid, mem);
          _cx.CallMethod(_oid, 632, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.TrackLite>(result, new Func<Base.Result, Broker.Api.TrackLite>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.TrackLite)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get track lites by ids.
    /// </summary>
    void Broker.Api.Library.GetTrackLites(System.Collections.Generic.IEnumerable<Broker.Api.PersistentTrackId> trackids, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.TrackLite>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Track ids are written one by one through PutObject inside WriteIList's framing.
          Broker.Remoting.RemotingUtils.WriteIList(trackids, mem, new Action<Broker.Api.PersistentTrackId, MemoryStream>(delegate(Broker.Api.PersistentTrackId item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 633, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Elements are cast to TrackLite; a missing payload yields null.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.TrackLite>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.TrackLite>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.TrackLite>(delegate(MemoryStream mem3) { return (Broker.Api.TrackLite)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get an performer lite by id.
    /// </summary>
    void Broker.Api.Library.GetPerformerLite(Broker.Api.PersistentPerformerId performerid, Base.ResultCallback<Broker.Api.PerformerLite> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Performer id as a single object, as in the other single-id lookups.
          _cx.PutObject(performerid, mem);
          _cx.CallMethod(_oid, 634, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PerformerLite>(result, new Func<Base.Result, Broker.Api.PerformerLite>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PerformerLite)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get performer lites by ids.
    /// </summary>
    void Broker.Api.Library.GetPerformerLites(System.Collections.Generic.IEnumerable<Broker.Api.PersistentPerformerId> performerids, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PerformerLite>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Performer ids framed by WriteIList, each written with PutObject.
          Broker.Remoting.RemotingUtils.WriteIList(performerids, mem, new Action<Broker.Api.PersistentPerformerId, MemoryStream>(delegate(Broker.Api.PersistentPerformerId item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 635, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element is cast to PerformerLite.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PerformerLite>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PerformerLite>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PerformerLite>(delegate(MemoryStream mem3) { return (Broker.Api.PerformerLite)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get an performer by id.
    /// </summary>
    void Broker.Api.Library.GetPerformer(Broker.Api.PersistentPerformerId performerid, Base.ResultCallback<Broker.Api.Performer> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Same body as GetPerformerLite; only the method integer and the Performer cast differ.
          _cx.PutObject(performerid, mem);
          _cx.CallMethod(_oid, 636, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.Performer>(result, new Func<Base.Result, Broker.Api.Performer>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.Performer)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a workLite by id.
    /// </summary>
    void Broker.Api.Library.GetWorkLite(Broker.Api.PersistentWorkId workid, Base.ResultCallback<Broker.Api.WorkLite> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Work id sent as a single object.
          _cx.PutObject(workid, mem);
          _cx.CallMethod(_oid, 637, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.WorkLite>(result, new Func<Base.Result, Broker.Api.WorkLite>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.WorkLite)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get workLites by ids.
    /// </summary>
    void Broker.Api.Library.GetWorkLites(System.Collections.Generic.IEnumerable<Broker.Api.PersistentWorkId> workids, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.WorkLite>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Work ids framed by WriteIList.
          Broker.Remoting.RemotingUtils.WriteIList(workids, mem, new Action<Broker.Api.PersistentWorkId, MemoryStream>(delegate(Broker.Api.PersistentWorkId item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 638, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element is cast to WorkLite; a missing payload yields null.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.WorkLite>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.WorkLite>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.WorkLite>(delegate(MemoryStream mem3) { return (Broker.Api.WorkLite)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a work by id.
    /// </summary>
    void Broker.Api.Library.GetWork(Broker.Api.PersistentWorkId workid, Base.ResultCallback<Broker.Api.Work> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Same body as GetWorkLite, with the full Work type as the result.
          _cx.PutObject(workid, mem);
          _cx.CallMethod(_oid, 639, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.Work>(result, new Func<Base.Result, Broker.Api.Work>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.Work)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get a performanceLite by id.
    /// </summary>
    void Broker.Api.Library.GetPerformanceLite(Broker.Api.PersistentPerformanceId performanceid, Base.ResultCallback<Broker.Api.PerformanceLite> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Performance id sent as a single object.
          _cx.PutObject(performanceid, mem);
          _cx.CallMethod(_oid, 640, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<Broker.Api.PerformanceLite>(result, new Func<Base.Result, Broker.Api.PerformanceLite>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return (Broker.Api.PerformanceLite)_cx.GetObject(mem2); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Get performanceLites by ids.
    /// </summary>
    void Broker.Api.Library.GetPerformanceLites(System.Collections.Generic.IEnumerable<Broker.Api.PersistentPerformanceId> performanceids, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.PerformanceLite>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Performance ids framed by WriteIList.
          Broker.Remoting.RemotingUtils.WriteIList(performanceids, mem, new Action<Broker.Api.PersistentPerformanceId, MemoryStream>(delegate(Broker.Api.PersistentPerformanceId item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 641, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element is cast to PerformanceLite.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.PerformanceLite>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.PerformanceLite>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.PerformanceLite>(delegate(MemoryStream mem3) { return (Broker.Api.PerformanceLite)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Returns a list of alternate versions of the given albums.
    /// </summary>
    void Broker.Api.Library.GetAlternateAlbumVersions(System.Collections.Generic.IEnumerable<Broker.Api.AlbumBase> albums, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.AlternateAlbumVersion>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          // Albums are written the same way as for GetPersistentAlbumIds; only the method integer
          // and the element type of the reply differ.
          Broker.Remoting.RemotingUtils.WriteIList(albums, mem, new Action<Broker.Api.AlbumBase, MemoryStream>(delegate(Broker.Api.AlbumBase item1, MemoryStream mem2) { _cx.PutObject(item1, mem2); }));
          _cx.CallMethod(_oid, 642, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Each element is cast to AlternateAlbumVersion. Nothing here ties the reply elements
            // back to positions in the input list.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.AlternateAlbumVersion>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.AlternateAlbumVersion>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.AlternateAlbumVersion>(delegate(MemoryStream mem3) { return (Broker.Api.AlternateAlbumVersion)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Sends the search parameters as one object followed by count as an int, and decodes the reply
    /// as a list of FileSearchResult read element by element. count is written as given with no
    /// check on this side, so zero or negative values are sent unchanged.
    /// </summary>
    void Broker.Api.Library.FileSearch(Broker.Api.FileSearchParameters ps, int count, Base.ResultCallback<System.Collections.Generic.IList<Broker.Api.FileSearchResult>> cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          _cx.PutObject(ps, mem);
          Broker.Remoting.RemotingUtils.WriteInteger(count, mem);
          _cx.CallMethod(_oid, 643, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // A null payload yields null rather than an empty list, as in the other list getters.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result<System.Collections.Generic.IList<Broker.Api.FileSearchResult>>(result, new Func<Base.Result, System.Collections.Generic.IList<Broker.Api.FileSearchResult>>(delegate { if (result.Value == null) return null; using (var mem2 = new MemoryStream(result.Value)) return Broker.Remoting.RemotingUtils.ReadIList(mem2, new Func<MemoryStream, Broker.Api.FileSearchResult>(delegate(MemoryStream mem3) { return (Broker.Api.FileSearchResult)_cx.GetObject(mem3); })); }))); });
          });
        }
      });
    }

    /// <summary>
    /// Writes only the bracketed count-and-items block, the same framing SetListenLaterState uses
    /// minus the profile id and state, and reports back through a non-generic Base.Result that
    /// carries no value.
    /// </summary>
    void Broker.Api.Library.ReIdentify(System.Collections.Generic.IEnumerable<Broker.Api.AlbumBase> albums, Base.ResultCallback cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          var startLength1 = Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
          // The albums sequence is enumerated by Count and again by the foreach, so it must
          // produce the same items on both passes; an empty sequence sends a bracket holding only
          // 0.
          Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(albums), mem);
          foreach (var item1 in albums) _cx.PutObject(item1, mem);
          // Closes the bracket with the marker from BeginLengthPrefix; nothing else is written
          // after it.
          Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, startLength1);
          _cx.CallMethod(_oid, 644, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Track overload of ReIdentify, with the same framing and a different method integer; the
    /// overload is chosen at compile time by element type.
    /// </summary>
    void Broker.Api.Library.ReIdentify(System.Collections.Generic.IEnumerable<Broker.Api.TrackBase> tracks, Base.ResultCallback cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          var startLength1 = Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
          // Same double enumeration as the album overload; a null tracks sequence makes Count
          // throw inside the posted delegate.
          Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(tracks), mem);
          foreach (var item1 in tracks) _cx.PutObject(item1, mem);
          Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, startLength1);
          _cx.CallMethod(_oid, 645, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Without a callback the request still goes out and the reply is discarded.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }

    /// <summary>
    /// Same body as the album ReIdentify except for the method integer, so the two requests differ
    /// on the wire only in that number.
    /// </summary>
    void Broker.Api.Library.ReAnalyze(System.Collections.Generic.IEnumerable<Broker.Api.AlbumBase> albums, Base.ResultCallback cb_result) {
      Post(delegate(Concurrency.ClientContext clientcx) {
        using (var mem = new MemoryStream()) {
          var startLength1 = Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
          // As elsewhere, the count written here must match the number of items the foreach then
          // writes.
          Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(albums), mem);
          foreach (var item1 in albums) _cx.PutObject(item1, mem);
          Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, startLength1);
          _cx.CallMethod(_oid, 646, mem.ToArray(), delegate(Base.Result<byte[]> result) {
            // Outcome only, posted back through clientcx when a callback was supplied.
            if (cb_result != null) clientcx.Post(delegate { cb_result(new Base.Result(result)); });
          });
        }
      });
    }
  }
}
