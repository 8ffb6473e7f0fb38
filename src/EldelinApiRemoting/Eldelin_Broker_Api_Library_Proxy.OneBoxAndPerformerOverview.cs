/*
 * Client-side proxy calls for the broker library's performer and album OneBox views, each turning
 * a local call into one remote request and an asynchronous reply. Every method takes the same
 * path: Post hands a delegate to the base class, which supplies a ClientContext. The arguments are
 * then serialized in a fixed order into a MemoryStream, and _cx.CallMethod sends the bytes to the
 * remote object _oid under a numeric method id. The reply is decoded by _cx and delivered to
 * cb_result through clientcx.Post. _cx and _oid are the shared state. No method returns a value
 * directly, and results arrive only through the callback.
 */
using System.IO;
using Base;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

    public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Request 516 sends performer and then profileid, both through _cx.PutObject, and decodes
        /// the reply as a DataList of OneBox_WorksByForm. Because profileid goes through PutObject
        /// here rather than RemotingUtils.WriteSooid, its bytes follow the PutObject encoding.
        /// </summary>
        public void GetOneBoxWorksByForm(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>> cb_result)
        {
            // clientcx is captured so that both reply branches send the callback through it,
            // rather than calling cb_result directly from inside the reply delegate.
            Post(delegate(ClientContext clientcx) {
                // ToArray copies the buffered bytes, so disposing the stream at the end of this
                // using block does not touch the payload already passed to CallMethod.
                using (var os = new MemoryStream()) {
                    // The write order is the wire layout: performer first, then profileid.
                    // Swapping these lines changes the bytes sent under this method id.
                    _cx.PutObject(performer, os, false);
                    _cx.PutObject(profileid, os, false);
                    // This delegate receives either a byte payload or a failure once the remote
                    // call completes. It is the only place the result is turned into a callback.
                    _cx.CallMethod(_oid, 516, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            // Decoding starts at the first byte of the reply, and n is passed by
                            // ref to GetObject.
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // This is an explicit cast. A null object passes through and reaches
                            // cb_result as a successful result holding null. An object of another
                            // type makes the cast throw InvalidCastException, and then no callback
                            // is posted.
                            var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>) _cx.GetObject(bytes, ref n);
                            // A null cb_result means the caller does not want the result, so the
                            // decoded value is dropped without error.
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>>(ret)));
                        }
                        else {
                            // On failure nothing is decoded. The failed Result<byte[]> goes to the
                            // typed Result constructor, so the caller gets a result built from the
                            // failure instead of a value.
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.OneBox_WorksByForm>>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 518 writes performer with PutObject and profileid with RemotingUtils.WriteSooid.
        /// The reply is decoded as a single OneBox_PerformerAlsoFrom object, not a list.
        /// </summary>
        public void GetOneBoxPerformerAlsoFrom(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    // profileid is written after performer. Its encoding here is WriteSooid,
                    // unlike the PutObject form used for requests 516 and 528.
                    RemotingUtils.WriteSooid(profileid, os);
                    _cx.CallMethod(_oid, 518, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // A reply holding a DataList or any type other than
                            // OneBox_PerformerAlsoFrom fails this cast.
                            var ret = (Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom>(ret)));
                        }
                        else {
                            // Failures skip decoding and reach the caller the same way as in the
                            // other methods.
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 519 carries three values and is decoded into the same OneBox_PerformerAlsoFrom
        /// type as request 518.
        /// </summary>
        public void OneBox_SearchResults(Zalsabex.Broker.Api.PerformerLite performer, string textsources, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    // textsources is written last, after profileid, so the stream order differs
                    // from the parameter list. The wire order is performer, profileid,
                    // textsources.
                    RemotingUtils.WriteString(textsources, os);
                    _cx.CallMethod(_oid, 519, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // The reply is decoded exactly as in request 518, with the same cast
                            // to OneBox_PerformerAlsoFrom.
                            var ret = (Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom>(ret)));
                        }
                        else {
                            // A failed reply is passed on to cb_result without being decoded.
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_PerformerAlsoFrom>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 520 has the same layout as 518: performer by PutObject, then profileid by
        /// WriteSooid. The reply is cast to OneBox_FeaturedCoveredPerformer.
        /// </summary>
        public void GetOneBoxFeaturedCoveredPerformer(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    _cx.CallMethod(_oid, 520, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // A null reply object arrives at cb_result as a success holding null,
                            // not as a failure.
                            var ret = (Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCoveredPerformer>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 521 uses the performer-plus-WriteSooid layout and expects a single
        /// OneBox_FeaturedCollaboration object.
        /// </summary>
        public void GetOneBoxFeaturedCollaboration(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    // Only the method id 521 and the cast type distinguish this call from the
                    // neighbouring performer requests.
                    _cx.CallMethod(_oid, 521, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            var ret = (Zalsabex.Broker.Api.OneBox_FeaturedCollaboration) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_FeaturedCollaboration>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 522 sends the same two values as 520 and 521, but the reply is a DataList of
        /// PerformerLite rather than one object.
        /// </summary>
        public void GetPerformerMoreFrom(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    _cx.CallMethod(_oid, 522, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // The whole list comes back as one decoded object, so a list's items
                            // are never delivered one at a time.
                            var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 523 uses the same argument layout and decodes the reply as a DataList of
        /// TrackLite.
        /// </summary>
        public void GetPerformerTopTracks(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    // Each call builds a fresh request buffer, so concurrent calls on this proxy
                    // do not share stream state.
                    _cx.CallMethod(_oid, 523, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            var ret = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 524 sends performer and profileid and casts the reply to PerformerTopTracks, the
        /// type cb_result is declared with.
        /// </summary>
        public void GetPerformerOverview(Zalsabex.Broker.Api.PerformerLite performer, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.PerformerTopTracks> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(performer, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    _cx.CallMethod(_oid, 524, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // Changing this cast requires changing the ResultCallback type in the
                            // signature and both Result constructions below to match.
                            var ret = (Zalsabex.Broker.Api.PerformerTopTracks) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerTopTracks>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerTopTracks>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 525 is the first album request here. The first value written is the AlbumLite,
        /// followed by profileid through WriteSooid.
        /// </summary>
        public void OneBox_SimilarAlbums(Zalsabex.Broker.Api.AlbumLite album, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_SimilarAlbums> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    // album is serialized by the same PutObject call used for performer values,
                    // with the same false third argument.
                    _cx.PutObject(album, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    _cx.CallMethod(_oid, 525, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // The reply is decoded as a single OneBox_SimilarAlbums object.
                            var ret = (Zalsabex.Broker.Api.OneBox_SimilarAlbums) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_SimilarAlbums>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_SimilarAlbums>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 526 sends album and profileid and expects a TimelineAlbums object back.
        /// </summary>
        public void GetOneBoxAlbumSoundsLikeToday(Zalsabex.Broker.Api.AlbumLite album, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.TimelineAlbums> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(album, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    _cx.CallMethod(_oid, 526, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // Only a successful reply reaches this cast. On the failure path
                            // nothing is decoded.
                            var ret = (Zalsabex.Broker.Api.TimelineAlbums) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TimelineAlbums>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TimelineAlbums>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 527 has the same album-plus-WriteSooid layout, and its reply is cast to
        /// AlbumMoreFromArtist.
        /// </summary>
        public void GetOneBoxAlbumMoreFromArtist(Zalsabex.Broker.Api.AlbumLite album, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.AlbumMoreFromArtist> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(album, os, false);
                    RemotingUtils.WriteSooid(profileid, os);
                    // The reply delegate may run after this method has returned, so every value it
                    // needs is captured from the enclosing scope.
                    _cx.CallMethod(_oid, 527, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            var ret = (Zalsabex.Broker.Api.AlbumMoreFromArtist) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AlbumMoreFromArtist>(ret)));
                        }
                        else {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AlbumMoreFromArtist>(result)));
                        }
                    });
                }
            });
        }
    
        /// <summary>
        /// Request 528 writes album and then profileid, both through _cx.PutObject, as request 516
        /// does. Its profileid bytes therefore follow the PutObject encoding, not WriteSooid.
        /// </summary>
        public void GetOneBoxMoreFromDateRange(Zalsabex.Broker.Api.AlbumLite album, Eldelin.Sooid profileid, ResultCallback<Zalsabex.Broker.Api.OneBox_MoreFromDateRange> cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                using (var os = new MemoryStream()) {
                    _cx.PutObject(album, os, false);
                    // Keeping PutObject here keeps the encoding this id already sends. Switching
                    // to WriteSooid changes the request bytes.
                    _cx.PutObject(profileid, os, false);
                    _cx.CallMethod(_oid, 528, os.ToArray(), delegate(Result<byte[]> result) {
                        if (result.IsSuccess) {
                            int n = 0;
                        	byte[] bytes = result.Value;
                            // The reply is decoded as a single OneBox_MoreFromDateRange object,
                            // starting at offset 0.
                            var ret = (Zalsabex.Broker.Api.OneBox_MoreFromDateRange) _cx.GetObject(bytes, ref n);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_MoreFromDateRange>(ret)));
                        }
                        else {
                            // As everywhere in this file, the failure goes to cb_result through
                            // clientcx.Post and is never raised as an exception.
                            if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_MoreFromDateRange>(result)));
                        }
                    });
                }
            });
        }
    
}
