public partial class Zalsabex_Broker_Api_Library_Proxy : Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library {
    /// <summary>
    /// Methods that produce a result follow one pattern: they build a nested helper object, copy
    /// the arguments, the proxy and the callback into its fields, and post one of its methods to
    /// the shared object's queue. The method itself returns as soon as Post is called. What the
    /// posted method writes and how it delivers the result to cb_result is in the helper type.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetExtendedTrackInfo(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
        // Each overload uses its own helper type, so the argument fields always match that
        // overload's signature. A new helper is created for every call, so two calls in flight
        // never share stored arguments.
        Zalsabex_Broker_Api_Library_Proxy.dab h = new Zalsabex_Broker_Api_Library_Proxy.dab();
        h.tracks = tracks;
        // The helper is given a reference to this proxy, because the posted delegate is bound to
        // the helper, not to the proxy.
        h.vlj = this;
        h.cb_result = cb_result;
        // Post is called through the generic base type with the proxy type and RemotingThread as
        // type arguments. The delegate takes a ClientContext, which the posting machinery supplies
        // when it runs the action.
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vlk));
    }
    /// <summary>
    /// This overload is identical to the one above except that it takes plain long identifiers
    /// instead of track objects. Because the sequence is only stored here, it is read when the
    /// posted helper method runs, not at call time.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetExtendedTrackInfo(System.Collections.Generic.IEnumerable<long> trackids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.daf h = new Zalsabex_Broker_Api_Library_Proxy.daf();
        h.trackids = trackids;
        h.vlr = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vls));
    }
    /// <summary>
    /// This is the single-item form with an intent. Its callback receives one ExtendedTrackInfo
    /// instead of a list, so it uses a different helper type from the list overloads.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetExtendedTrackInfo(Zalsabex.Broker.Api.TrackBase track, Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent, Base.ResultCallback<Zalsabex.Broker.Api.ExtendedTrackInfo> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.daj h = new Zalsabex_Broker_Api_Library_Proxy.daj();
        h.vlz = this;
        h.track = track;
        h.intent = intent;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vma));
    }
    /// <summary>
    /// This has the same shape as the track-object overload above, but identifies the track by a
    /// long id. The intent is stored on the helper alongside it.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetExtendedTrackInfo(long trackid, Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent, Base.ResultCallback<Zalsabex.Broker.Api.ExtendedTrackInfo> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dan h = new Zalsabex_Broker_Api_Library_Proxy.dan();
        h.trackid = trackid;
        h.intent = intent;
        h.vmh = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vmi));
    }
    /// <summary>
    /// This list overload carries an intent. Together with the ids form below, it gives the six
    /// GetExtendedTrackInfo overloads: each one is single or many, object or id, and with or
    /// without an intent.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetExtendedTrackInfo(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks, Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dar h = new Zalsabex_Broker_Api_Library_Proxy.dar();
        h.tracks = tracks;
        h.vmp = this;
        h.intent = intent;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vmq));
    }
    /// <summary>
    /// The ids sequence is captured by reference, not copied. If the caller changes a backing
    /// collection before the posted method runs, the changed contents are what get used.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetExtendedTrackInfo(System.Collections.Generic.IEnumerable<long> trackids, Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dav h = new Zalsabex_Broker_Api_Library_Proxy.dav();
        h.trackids = trackids;
        h.intent = intent;
        h.vmx = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vmy));
    }
    /// <summary>
    /// The key name string is stored as given. This method neither checks it for null or empty nor
    /// trims it.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPerformersByKeyNameMatchRequest(string keyname, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.daz h = new Zalsabex_Broker_Api_Library_Proxy.daz();
        h.keyname = keyname;
        h.vnf = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vng));
    }
    /// <summary>
    /// Methods without a callback also post their work, but as an inline lambda. The lambda
    /// serializes the arguments into a fresh MemoryStream and calls _cx.CallMethod with the object
    /// id and a per-overload number. No callback is passed, so the caller gets no result or error
    /// report back from this path.
    /// </summary>
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.TrackBase track) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            // Each posted call gets its own stream, which the using block disposes once CallMethod
            // has been given the bytes.
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                // The write order sets the byte order of the payload. Here the profile comes first
                // and the track second, so reordering these lines changes the bytes sent.
                _cx.PutObject(profile, h, false);
                _cx.PutObject(track, h, false);
                // ToArray copies the written bytes into a new array, so the array stays valid
                // after the stream is disposed at the end of the using block. The number passed
                // here differs from that of every other overload in this type.
                _cx.CallMethod(_oid, 523, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// This matches the track form except that the second object is an album, and the call number
    /// is the next one in sequence.
    /// </summary>
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.Profile profile, Zalsabex.Broker.Api.AlbumBase album) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                _cx.PutObject(profile, h, false);
                _cx.PutObject(album, h, false);
                _cx.CallMethod(_oid, 524, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// The media id is not passed through PutObject. It is written directly as a long after the
    /// serialized profile.
    /// </summary>
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.Profile profile, long mediaid) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                _cx.PutObject(profile, h, false);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(mediaid, h);
                _cx.CallMethod(_oid, 525, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// The many-tracks form wraps the items in a bracketed section. A count comes first, then each
    /// track through PutObject, all after the single profile object.
    /// </summary>
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.Profile profile, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> track) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                _cx.PutObject(profile, h, false);
                // The int returned by BeginLengthPrefix is a token for this section. It must be
                // passed to the matching EndLengthPrefix on the same stream, and every count and
                // item write belongs between the two calls.
                int k = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(h);
                // The sequence is walked twice, once by Enumerable.Count and once by the foreach.
                // It must therefore yield the same items on both passes, or the written count will
                // not match the items that follow. A null sequence makes Enumerable.Count throw
                // ArgumentNullException inside the posted action.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(track), h);
                foreach (Zalsabex.Broker.Api.TrackBase r in track) {
                    _cx.PutObject(r, h, false);
                }
                // The section is closed only after the last item is written and before ToArray, so
                // the bytes handed to CallMethod include the finished section.
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(h, k);
                _cx.CallMethod(_oid, 526, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// This has the same layout as the many-tracks form, with albums as the items and the next call
    /// number.
    /// </summary>
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.Profile profile, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> album) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                _cx.PutObject(profile, h, false);
                int k = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(h);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(album), h);
                foreach (Zalsabex.Broker.Api.AlbumBase r in album) {
                    _cx.PutObject(r, h, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(h, k);
                _cx.CallMethod(_oid, 527, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// Here the items are written as raw longs. For ids [7, 9], the code writes the profile, opens
    /// the section, writes the count 2, then WriteLong(7) and WriteLong(9), closes the section and
    /// calls method 528. An empty sequence writes a count of 0 and no items.
    /// </summary>
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.Profile profile, System.Collections.Generic.IEnumerable<long> mediaid) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                _cx.PutObject(profile, h, false);
                int k = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(h);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(mediaid), h);
                foreach (long r in mediaid) {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(r, h);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(h, k);
                _cx.CallMethod(_oid, 528, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// There is no profile here, so the bracketed section starts at the very beginning of the
    /// stream and the payload is only the count and the serialized plays.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DeleteHistory(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistoryPlayBase> plays) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                int k = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(h);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(plays), h);
                // Each play goes through PutObject with false as the third argument, as every
                // PutObject call in this type does.
                foreach (Zalsabex.Broker.Api.HistoryPlayBase r in plays) {
                    _cx.PutObject(r, h, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(h, k);
                _cx.CallMethod(_oid, 529, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// The element writes are the same as in the HistoryPlayBase overload. Only the element type
    /// and the call number differ between the two (529 versus 530).
    /// </summary>
    void Zalsabex.Broker.Api.Library.DeleteHistory(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistoryPlay> plays) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                int k = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(h);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(plays), h);
                foreach (Zalsabex.Broker.Api.HistoryPlay r in plays) {
                    _cx.PutObject(r, h, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(h, k);
                _cx.CallMethod(_oid, 530, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// The profile id is written with WriteSooid as the only content of the payload.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DeleteHistory(System.Sooid profileid) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, h);
                _cx.CallMethod(_oid, 531, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// Nothing is written before ToArray, so this call carries a zero-length byte array. The call
    /// number alone tells this overload apart from the other DeleteHistory forms.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DeleteHistory() {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream h = new System.IO.MemoryStream()) {
                _cx.CallMethod(_oid, 532, h.ToArray());
            }
        } ));
    }
    /// <summary>
    /// This is one of two lambda-based methods that take a callback. It writes the plays section
    /// first and then the profile, and it passes a byte-array callback to CallMethod.
    /// </summary>
    void Zalsabex.Broker.Api.Library.MoveHistory(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.HistoryPlayBase> plays, Zalsabex.Broker.Api.Profile profile, Base.ResultCallback cb_result) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream()) {
                // The locals are named differently here (k for the stream, p for the token), but
                // the begin and end pairing works exactly as in AddToLibrary.
                int p = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(k);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(plays), k);
                foreach (Zalsabex.Broker.Api.HistoryPlayBase v in plays) {
                    _cx.PutObject(v, k, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(k, p);
                // The profile is written after the section is closed, so it sits outside the
                // bracketed list in the payload.
                _cx.PutObject(profile, k, false);
                // Unlike the fire-and-forget calls, this CallMethod overload takes a
                // ResultCallback of byte[]. The reply is delivered to that lambda rather than
                // being dropped.
                _cx.CallMethod(_oid, 533, k.ToArray(), new Base.ResultCallback<byte[]>((Base.Result<byte[]> result) => {
                    // The cast to object makes this a plain reference test for null. If no
                    // callback was given, the remote call still happens and its reply is ignored.
                    // Otherwise the caller's callback is posted to clientcx instead of being
                    // invoked directly, wrapped as a non-generic Result built from the byte-array
                    // result.
                    if ((object)cb_result != null) clientcx.Post(new System.Action(() => cb_result(new Base.Result(result))));
                } ));
            }
        } ));
    }
    /// <summary>
    /// The parameters object is stored on the helper as is. This proxy does not validate or copy
    /// it.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetDiscoverData(Zalsabex.Broker.Api.GetDiscoverDataParameters ps, Base.ResultCallback<Zalsabex.Broker.Api.DiscoverResult> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dbp h = new Zalsabex_Broker_Api_Library_Proxy.dbp();
        h.vol = this;
        h.ps = ps;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vom));
    }
    /// <summary>
    /// This takes no arguments besides the callback, so the helper stores only the proxy and
    /// cb_result.
    /// </summary>
    void Zalsabex.Broker.Api.Library.Dump(Base.ResultCallback<Eldelin.Msg.Music.Dump.Collection> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dbt h = new Zalsabex_Broker_Api_Library_Proxy.dbt();
        h.vot = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vou));
    }
    /// <summary>
    /// The shape is the same as Dump, but the callback type is string.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpTracksCSV(Base.ResultCallback<string> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dbx h = new Zalsabex_Broker_Api_Library_Proxy.dbx();
        h.vpb = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vpc));
    }
    /// <summary>
    /// This mirrors DumpTracksCSV with its own helper type and bound method.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpAlbumsCSV(Base.ResultCallback<string> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcb h = new Zalsabex_Broker_Api_Library_Proxy.dcb();
        h.vpj = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vpk));
    }
    /// <summary>
    /// The spec object is stored on the helper, and the callback receives a byte array.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpToExcel(Zalsabex.Broker.Api.DumpToExcelSpec spec, Base.ResultCallback<byte[]> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcf h = new Zalsabex_Broker_Api_Library_Proxy.dcf();
        h.vpr = this;
        h.spec = spec;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vps));
    }
    /// <summary>
    /// This takes the same spec type as DumpToExcel, but its callback receives a DumpToExcelResult
    /// instead of raw bytes, so it uses a separate helper.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpToExcel2(Zalsabex.Broker.Api.DumpToExcelSpec spec, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcj h = new Zalsabex_Broker_Api_Library_Proxy.dcj();
        h.vpz = this;
        h.spec = spec;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vqa));
    }
    /// <summary>
    /// This follows the helper pattern with a spec in and a CsvExportHandle back through the
    /// callback.
    /// </summary>
    void Zalsabex.Broker.Api.Library.RequestCsvExport(Zalsabex.Broker.Api.CsvExportSpec spec, Base.ResultCallback<Zalsabex.Broker.Api.CsvExportHandle> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcn h = new Zalsabex_Broker_Api_Library_Proxy.dcn();
        h.vqh = this;
        h.spec = spec;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vqi));
    }
    /// <summary>
    /// The tracks are taken as an IList, not an IEnumerable, and are stored by reference on the
    /// helper.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpTracksSoundiiz(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> tracks, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcr h = new Zalsabex_Broker_Api_Library_Proxy.dcr();
        h.tracks = tracks;
        h.vqp = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vqq));
    }
    /// <summary>
    /// This has the same shape as the track dump above, with an IList of albums.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpAlbumsSoundiiz(System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase> albums, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcv h = new Zalsabex_Broker_Api_Library_Proxy.dcv();
        h.albums = albums;
        h.vqx = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vqy));
    }
    /// <summary>
    /// This has the same shape again, with an IList of performers.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpPerformersSoundiiz(System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase> performers, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dcz h = new Zalsabex_Broker_Api_Library_Proxy.dcz();
        h.performers = performers;
        h.vrf = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vrg));
    }
    /// <summary>
    /// A single playlist object is stored on the helper instead of a list.
    /// </summary>
    void Zalsabex.Broker.Api.Library.DumpPlaylistSoundiiz(Zalsabex.Broker.Api.Playlist playlist, Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.ddd h = new Zalsabex_Broker_Api_Library_Proxy.ddd();
        h.vrn = this;
        h.playlist = playlist;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vro));
    }
    /// <summary>
    /// The candidates sequence is stored unevaluated. The callback receives an IList of statuses.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FindImportDuplicates(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.ImportCandidate> candidates, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ImportCandidateStatus>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.ddh h = new Zalsabex_Broker_Api_Library_Proxy.ddh();
        h.candidates = candidates;
        h.vrv = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vrw));
    }
    /// <summary>
    /// Unlike most list methods here, the callback receives an IEnumerable of long rather than an
    /// IList.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackIds(System.Collections.Generic.IEnumerable<long> ids, Base.ResultCallback<System.Collections.Generic.IEnumerable<long>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.ddl h = new Zalsabex_Broker_Api_Library_Proxy.ddl();
        h.ids = ids;
        h.vsd = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vse));
    }
    /// <summary>
    /// This GetTrackExportInfo family shares one callback type, an IList of TrackExportInfo. The
    /// overloads differ only in the kind of input sequence and the helper type that stores it.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfo(System.Collections.Generic.IEnumerable<long> ids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.ddp h = new Zalsabex_Broker_Api_Library_Proxy.ddp();
        h.ids = ids;
        h.vsl = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vsm));
    }
    /// <summary>
    /// The albums sequence is stored on the helper without being enumerated at call time.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfoForAlbums(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.ddt h = new Zalsabex_Broker_Api_Library_Proxy.ddt();
        h.albums = albums;
        h.vst = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vsu));
    }
    /// <summary>
    /// The tracks form follows the same pattern as the albums form above.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfoForTracks(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.ddx h = new Zalsabex_Broker_Api_Library_Proxy.ddx();
        h.tracks = tracks;
        h.vtb = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vtc));
    }
    /// <summary>
    /// The works form follows the same pattern.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfoForWorks(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.WorkBase> works, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.deb h = new Zalsabex_Broker_Api_Library_Proxy.deb();
        h.works = works;
        h.vtj = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vtk));
    }
    /// <summary>
    /// The performances form follows the same pattern.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfoForPerformances(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformanceBase> performances, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.def h = new Zalsabex_Broker_Api_Library_Proxy.def();
        h.performances = performances;
        h.vtr = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vts));
    }
    /// <summary>
    /// The parameter type is PerformerBase, the same as in the performers overload below. Only the
    /// method name and the helper type separate the two.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfoForComposers(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> composers, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dej h = new Zalsabex_Broker_Api_Library_Proxy.dej();
        h.composers = composers;
        h.vtz = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vua));
    }
    /// <summary>
    /// This takes PerformerBase items, like the composers overload, but posts a different helper
    /// method.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetTrackExportInfoForPerformers(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackExportInfo>> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.den h = new Zalsabex_Broker_Api_Library_Proxy.den();
        h.performers = performers;
        h.vuh = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vui));
    }
    /// <summary>
    /// A track object is stored for the lookup, and the callback receives a single Lyrics value.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetLyrics(Zalsabex.Broker.Api.TrackBase track, Base.ResultCallback<Zalsabex.Broker.Api.Lyrics> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.der h = new Zalsabex_Broker_Api_Library_Proxy.der();
        h.vup = this;
        h.track = track;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vuq));
    }
    /// <summary>
    /// This overload takes three separate strings instead of a track object. Each one is stored on
    /// the helper without a null or empty check.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetLyrics(string artist, string album, string track, Base.ResultCallback<Zalsabex.Broker.Api.Lyrics> cb_result) {
        Zalsabex_Broker_Api_Library_Proxy.dev h = new Zalsabex_Broker_Api_Library_Proxy.dev();
        h.artist = artist;
        h.album = album;
        h.track = track;
        h.vux = this;
        h.cb_result = cb_result;
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>(h.vuy));
    }
    /// <summary>
    /// This is the second lambda-based method with a callback. It writes the profile id, the album
    /// and an optional rating, in that order.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetProfileRating(System.Sooid profileid, Zalsabex.Broker.Api.AlbumBase album, System.Nullable<int> rating, Base.ResultCallback cb_result) {
        Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>.Post(new System.Action<Zalsabex.Concurrency.ClientContext>((Zalsabex.Concurrency.ClientContext clientcx) => {
            using (System.IO.MemoryStream k = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, k);
                _cx.PutObject(album, k, false);
                // The nullable rating is passed straight to WriteOptionalInteger, so a null rating
                // is not rejected here.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(rating, k);
                // The reply is handled the same way as in MoveHistory: it is posted to clientcx as
                // a non-generic Result only when cb_result is not null.
                _cx.CallMethod(_oid, 556, k.ToArray(), new Base.ResultCallback<byte[]>((Base.Result<byte[]> result) => {
                    if ((object)cb_result != null) clientcx.Post(new System.Action(() => cb_result(new Base.Result(result))));
                } ));
            }
        } ));
    }
}
