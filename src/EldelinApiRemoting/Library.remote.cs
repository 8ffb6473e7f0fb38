public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library {

    // interface Zalsabex.Broker.Api.Library
    // method GetOneBoxFeaturedPerformers
    void Zalsabex.Broker.Api.Library.GetOneBoxFeaturedPerformers(System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
        // The interface method returns nothing, so its answer arrives only through cb_result. All
        // the work, encoding included, sits inside the lambda handed to Post, so profileid is read
        // and written when that lambda runs, not when this method is called. The lambda's clientcx
        // parameter is kept so the callback can be posted back through it later.
        Post((clientcx) => {
            byte[] data;
            // A fresh MemoryStream is used for each call. ToArray copies everything written into
            // data, which is declared outside the using block so the bytes outlive the stream once
            // it is disposed.
            using (var body = new System.IO.MemoryStream()) {
                _cx.PutObject(profileid, body); // sooid 0
                data = body.ToArray();
            }
            // The call is addressed by _oid and the number 683. The reply comes back as raw bytes
            // to the ResultCallback<byte[]> built here, and all decoding happens inside that
            // callback rather than in this method.
            _cx.CallMethod(_oid, 683, data, new Base.ResultCallback<byte[]>(
                result => {
                    // With no callback supplied, the reply is dropped without being decoded, so
                    // neither a failure status nor an unreadable reply is noticed in that case.
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            // On success, result.Value holds the encoded reply and GetObject reads
                            // one object from it. The explicit cast throws InvalidCastException if
                            // that object has another type, while a null object passes through as
                            // null.
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>) _cx.GetObject(r);
                                // Decoding finishes before clientcx.Post is called, so the closure
                                // captures the already built deobj. Disposing the stream right
                                // after has no effect on the value delivered.
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>>(deobj)));
                            }
                        } else {
                            // Any status other than Success is handed on as a non-generic
                            // Base.Result built from the reply, and result.Value is never read on
                            // this path.
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetOneBoxRecommendedPerformers
    void Zalsabex.Broker.Api.Library.GetOneBoxRecommendedPerformers(System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result) {
        // The request has the same shape as the featured-performers call. Only the number, 684,
        // and the expected reply type, a DataList of PerformerWithExtras, differ.
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                _cx.PutObject(profileid, body); // sooid 0
                data = body.ToArray();
            }
            // The overload below sends the same profileid first and adds a language list under
            // 685. In the call itself, the number, not the method name, is what tells these two
            // overloads apart.
            _cx.CallMethod(_oid, 684, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // This cast must match the type the 684 reply encodes. Changing
                                // the expected element type on one side alone makes this line
                                // throw instead of delivering a result.
                                var deobj = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetOneBoxRecommendedPerformers
    void Zalsabex.Broker.Api.Library.GetOneBoxRecommendedPerformers(System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>> cb_result, System.Collections.Generic.IList<string> preferredLanguages) {
        // This overload takes preferredLanguages after the callback in its signature, but in the
        // body the list is written after profileid. Signature order and body order are separate,
        // so only the body order matters for what is sent.
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // Argument order in the body is fixed: profileid first, then preferredLanguages,
                // matching the position indexes in the trailing comments. Swapping these two lines
                // changes which value sits at each position.
                _cx.PutObject(profileid, body); // sooid 0
                // The language list goes through PutObject as one value. No count or per-item loop
                // is written here, unlike the AddToLibrary overloads that take sequences.
                _cx.PutObject(preferredLanguages, body); // System.Collections.Generic.IList`1[System.String] 1
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 685, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // The reply type is the same as for 684, so a caller can switch
                                // between the two overloads without changing its callback.
                                var deobj = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerWithExtras>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetOneBoxHeydayAlbums
    void Zalsabex.Broker.Api.Library.GetOneBoxHeydayAlbums(Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, Base.ResultCallback<Zalsabex.Broker.Api.OneBox_HeydayAlbums> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // Here the performer object comes before profileid, so profileid sits at position
                // 1 rather than 0 as in the recommendation calls. Shared helper code must not
                // assume profileid always comes first.
                _cx.PutObject(performer, body); // Zalsabex.Broker.Api.PerformerLite 0
                _cx.PutObject(profileid, body); // sooid 1
                data = body.ToArray();
            }
            // Number 686 returns a single OneBox_HeydayAlbums object rather than a DataList, and
            // the decode below casts to that type.
            _cx.CallMethod(_oid, 686, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // If the reply holds no object, deobj is null and the callback
                                // still receives a success result wrapping null.
                                var deobj = (Zalsabex.Broker.Api.OneBox_HeydayAlbums) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_HeydayAlbums>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetOneBoxHeydayAlbumsLocalized
    void Zalsabex.Broker.Api.Library.GetOneBoxHeydayAlbumsLocalized(Zalsabex.Broker.Api.PerformerLite performer, System.Sooid profileid, string textsources, Base.ResultCallback<Zalsabex.Broker.Api.OneBox_HeydayAlbums> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                _cx.PutObject(performer, body); // Zalsabex.Broker.Api.PerformerLite 0
                _cx.PutObject(profileid, body); // sooid 1
                // textsources is written with PutObject, not with RemotingUtils.WriteString as in
                // SetPreferredStreamingService. The two string encodings are separate, so neither
                // call should be switched to the other's writer on its own.
                _cx.PutObject(textsources, body); // string 2
                data = body.ToArray();
            }
            // This call uses 687 and decodes the same result type as 686. The only difference in
            // the request is the trailing string at position 2.
            _cx.CallMethod(_oid, 687, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.OneBox_HeydayAlbums) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.OneBox_HeydayAlbums>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method AddToLibrary
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.TrackBase track) {
        // AddToLibrary has no callback parameter, so from the caller's view the call is one-way:
        // nothing reports whether the add worked.
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // PutObject gets false as a third argument here and in each AddToLibrary overload
                // that writes objects, while every lookup call uses the two-argument form. Keep
                // the flag when copying this pattern between the two kinds of call.
                _cx.PutObject(track, body, false); // Zalsabex.Broker.Api.TrackBase 0
                data = body.ToArray();
            }
            // The three-argument CallMethod is given no result callback, so no reply to 690 is
            // handled here, and clientcx goes unused in this lambda.
            _cx.CallMethod(_oid, 690, data);
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method AddToLibrary
    void Zalsabex.Broker.Api.Library.AddToLibrary(Zalsabex.Broker.Api.AlbumBase album) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // This is the same one-way shape as the track overload, with an AlbumBase, number
                // 691, and the same false flag.
                _cx.PutObject(album, body, false); // Zalsabex.Broker.Api.AlbumBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 691, data);
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method AddToLibrary
    void Zalsabex.Broker.Api.Library.AddToLibrary(long mediaid) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // A bare id has no object wrapper, so it is written with WriteLong as a plain long
                // rather than through PutObject.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(mediaid, body); // long 0
                data = body.ToArray();
            }
            // Number 692 separates this id form from the track and album forms, which share the
            // method name but send differently encoded bodies.
            _cx.CallMethod(_oid, 692, data);
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method AddToLibrary
    void Zalsabex.Broker.Api.Library.AddToLibrary(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> track) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // Sequence overloads build their body by hand. BeginLengthPrefix returns a value
                // that EndLengthPrefix takes back at the end, and the count and all elements are
                // written between the two calls.
                var len = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(body);
                // Enumerable.Count walks the whole sequence once and the foreach below walks it
                // again. A lazy sequence must therefore yield the same items both times, or the
                // written count won't match the elements that follow. A null track throws
                // ArgumentNullException here, inside the posted lambda rather than at the call.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(track), body);
                // For three tracks, the body holds the count 3 followed by three encoded tracks.
                // For an empty sequence, it holds the count 0 and no elements, and the call is
                // still sent.
                foreach (var e in track) {
                    _cx.PutObject(e, body, false);
                }
                // EndLengthPrefix runs after the last element and before ToArray, so whatever it
                // writes to the stream is part of the copied body.
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(body, len);
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 693, data);
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method AddToLibrary
    void Zalsabex.Broker.Api.Library.AddToLibrary(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> album) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // This uses the same framing as the track sequence overload, with AlbumBase items
                // and number 694. Each album is again written with the false flag.
                var len = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(body);
                // The count goes out as an int through WriteInteger. Enumerable.Count throws
                // OverflowException for a sequence longer than int.MaxValue, so no wrapped count
                // is ever written.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(album), body);
                foreach (var e in album) {
                    _cx.PutObject(e, body, false);
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(body, len);
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 694, data);
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method AddToLibrary
    void Zalsabex.Broker.Api.Library.AddToLibrary(System.Collections.Generic.IEnumerable<long> mediaid) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The id sequence uses the same prefix framing as the object sequences, so the
                // count and the ids sit inside one bracketed section.
                var len = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(body);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(System.Linq.Enumerable.Count(mediaid), body);
                foreach (var e in mediaid) {
                    // Each id is written with WriteLong, the same encoding as the single-id
                    // overload, but preceded by the count and framed by the length prefix. For ids
                    // 10 and 20, the body is the count 2, then 10, then 20.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(e, body); // long 0
                }
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(body, len);
                data = body.ToArray();
            }
            // As with the other AddToLibrary forms, 695 is sent with no reply callback.
            _cx.CallMethod(_oid, 695, data);
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method SetPreferredStreamingService
    void Zalsabex.Broker.Api.Library.SetPreferredStreamingService(string value, Base.ResultCallback cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The single setting is the whole body, written with WriteString.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(value, body); // string 0
                data = body.ToArray();
            }
            // Unlike the lookups, this reply is never decoded. Whatever its status, cb_result
            // receives a non-generic Base.Result built from it, so success and failure take the
            // same branch.
            _cx.CallMethod(_oid, 696, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        // The callback still goes through clientcx.Post, like each delivery in
                        // this class, so callers are notified the same way for success and
                        // failure.
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method SetPreferEditedVersions
    void Zalsabex.Broker.Api.Library.SetPreferEditedVersions(bool value, Base.ResultCallback cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The bool goes through WriteBoolean, the only use of that writer here. The reply
                // is then handled exactly as for 696.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(value, body); // bool 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 697, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        // No value comes back for a setter, so the callback only tells the caller
                        // the status of the call.
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method SetMqaPreference
    void Zalsabex.Broker.Api.Library.SetMqaPreference(string value, Base.ResultCallback cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The body and the reply handling are the same as for
                // SetPreferredStreamingService, under 698. The number is the only part of the call
                // that separates these two setters.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteString(value, body); // string 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 698, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetLocalizedEntityText
    void Zalsabex.Broker.Api.Library.GetLocalizedEntityText(System.Nullable<System.Sooid> sooid, long selfid, string blobtype, System.Collections.Generic.IList<string> sources, Base.ResultCallback<Zalsabex.Broker.Api.LocalizedDescriptionContainer> cb) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // sooid is nullable and written with PutObject, so an empty value is encoded by
                // PutObject's own rules. This call writes no presence flag of its own, unlike
                // GetToplevelGenres does for its parameters.
                _cx.PutObject(sooid, body); // System.Nullable`1[System.Sooid] 0
                // selfid sits between sooid and blobtype only in this overload. The overload under
                // 700 omits it, so blobtype moves from position 2 to position 1 there.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(selfid, body); // long 1
                // blobtype uses PutObject although it is a string, which matches the treatment of
                // textsources in the localized HeydayAlbums call.
                _cx.PutObject(blobtype, body); // string 2
                _cx.PutObject(sources, body); // System.Collections.Generic.IList`1[System.String] 3
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 699, data, new Base.ResultCallback<byte[]>(
                result => {
                    // This method names its callback cb instead of cb_result, but the callback is
                    // checked for null and used in the same way.
                    if (cb != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // A LocalizedDescriptionContainer is expected back here, and the
                                // 700 overload expects the same type.
                                var deobj = (Zalsabex.Broker.Api.LocalizedDescriptionContainer) _cx.GetObject(r);
                                clientcx.Post(() => cb(new Base.Result<Zalsabex.Broker.Api.LocalizedDescriptionContainer>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetLocalizedEntityText
    void Zalsabex.Broker.Api.Library.GetLocalizedEntityText(System.Nullable<System.Sooid> sooid, string blobtype, System.Collections.Generic.IList<string> sources, Base.ResultCallback<Zalsabex.Broker.Api.LocalizedDescriptionContainer> cb) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // Without selfid, the body holds three values in the order sooid, blobtype,
                // sources, and the call goes out under 700 instead of 699.
                _cx.PutObject(sooid, body); // System.Nullable`1[System.Sooid] 0
                _cx.PutObject(blobtype, body); // string 1
                _cx.PutObject(sources, body); // System.Collections.Generic.IList`1[System.String] 2
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 700, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.LocalizedDescriptionContainer) _cx.GetObject(r);
                                clientcx.Post(() => cb(new Base.Result<Zalsabex.Broker.Api.LocalizedDescriptionContainer>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbum
    void Zalsabex.Broker.Api.Library.GetAlbum(Zalsabex.Broker.Api.AlbumBase album, Base.ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The four GetAlbum overloads pair an object or an id with or without a mode,
                // under 701 through 704. This one sends only the AlbumBase object.
                _cx.PutObject(album, body); // Zalsabex.Broker.Api.AlbumBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 701, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // All four overloads decode to Album, so the caller's callback
                                // type is the same whichever form it uses.
                                var deobj = (Zalsabex.Broker.Api.Album) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Album>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbum
    void Zalsabex.Broker.Api.Library.GetAlbum(long albumid, Base.ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The id form writes the raw long and nothing else.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(albumid, body); // long 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 702, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Album) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Album>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbum
    void Zalsabex.Broker.Api.Library.GetAlbum(Zalsabex.Broker.Api.AlbumBase album, Zalsabex.Broker.Api.GetAlbumMode mode, Base.ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                _cx.PutObject(album, body); // Zalsabex.Broker.Api.AlbumBase 0
                // The mode enum is cast to int and written with WriteInteger, so its numeric value
                // is what gets sent. A member with value 2 goes out as 2, and renumbering
                // GetAlbumMode members changes the request with no change to this line.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, body); // Zalsabex.Broker.Api.GetAlbumMode 1
                data = body.ToArray();
            }
            // The object form with a mode uses 703, separate from the plain object form at 701,
            // because the body now carries a second value.
            _cx.CallMethod(_oid, 703, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Album) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Album>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbum
    void Zalsabex.Broker.Api.Library.GetAlbum(long albumid, Zalsabex.Broker.Api.GetAlbumMode mode, Base.ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The long id comes first and the mode integer second. Both are written through
                // RemotingUtils, with no PutObject call anywhere in this body.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(albumid, body); // long 0
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, body); // Zalsabex.Broker.Api.GetAlbumMode 1
                data = body.ToArray();
            }
            // Number 704 completes the set of four, and the reply is decoded exactly as in the
            // other GetAlbum forms.
            _cx.CallMethod(_oid, 704, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Album) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Album>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformer
    void Zalsabex.Broker.Api.Library.GetPerformer(Zalsabex.Broker.Api.PerformerBase performer, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The performer family mirrors GetAlbum: object or id, with or without
                // GetPerformerMode, numbered 705 to 708.
                _cx.PutObject(performer, body); // Zalsabex.Broker.Api.PerformerBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 705, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // This decodes to Performer, whereas GetPerformerLite at 725 and
                                // 726 decodes to PerformerLite. The two casts are not
                                // interchangeable.
                                var deobj = (Zalsabex.Broker.Api.Performer) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformer
    void Zalsabex.Broker.Api.Library.GetPerformer(long performerid, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The id form sends a single long, just as GetAlbum does with an album id.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(performerid, body); // long 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 706, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Performer) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformer
    void Zalsabex.Broker.Api.Library.GetPerformer(Zalsabex.Broker.Api.PerformerBase performer, Zalsabex.Broker.Api.GetPerformerMode mode, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                _cx.PutObject(performer, body); // Zalsabex.Broker.Api.PerformerBase 0
                // GetPerformerMode is cast to int just like GetAlbumMode, so the same rule
                // applies: the enum's numeric values are what the request carries.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, body); // Zalsabex.Broker.Api.GetPerformerMode 1
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 707, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Performer) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformer
    void Zalsabex.Broker.Api.Library.GetPerformer(long performerid, Zalsabex.Broker.Api.GetPerformerMode mode, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(performerid, body); // long 0
                // The mode follows the long id at position 1, the same layout as the album
                // id-plus-mode form.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, body); // Zalsabex.Broker.Api.GetPerformerMode 1
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 708, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Performer) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetWork
    void Zalsabex.Broker.Api.Library.GetWork(Zalsabex.Broker.Api.WorkBase work, Base.ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The work calls repeat the same pattern with WorkBase, long ids and GetWorkMode,
                // at 709 to 712.
                _cx.PutObject(work, body); // Zalsabex.Broker.Api.WorkBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 709, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // Each GetWork overload decodes to Work, so switching between them
                                // leaves the callback type unchanged.
                                var deobj = (Zalsabex.Broker.Api.Work) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Work>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetWork
    void Zalsabex.Broker.Api.Library.GetWork(long workid, Base.ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The id form of GetWork sends one long under 710.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(workid, body); // long 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 710, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Work) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Work>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetWork
    void Zalsabex.Broker.Api.Library.GetWork(Zalsabex.Broker.Api.WorkBase work, Zalsabex.Broker.Api.GetWorkMode mode, Base.ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                _cx.PutObject(work, body); // Zalsabex.Broker.Api.WorkBase 0
                // GetWorkMode is written as its int value, after the WorkBase object.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, body); // Zalsabex.Broker.Api.GetWorkMode 1
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 711, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Work) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Work>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetWork
    void Zalsabex.Broker.Api.Library.GetWork(long workid, Zalsabex.Broker.Api.GetWorkMode mode, Base.ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(workid, body); // long 0
                // The id and mode sit at positions 0 and 1, written in that order under 712.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)mode, body); // Zalsabex.Broker.Api.GetWorkMode 1
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 712, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.Work) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Work>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetToplevelGenres
    void Zalsabex.Broker.Api.Library.GetToplevelGenres(Zalsabex.Broker.Api.GetGenreParameters p, Base.ResultCallback<Zalsabex.Broker.Api.ToplevelGenres> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // p is optional, so a presence flag is written first: 1 followed by the encoded
                // parameters when p is set, or 0 alone when it is null. With p null, the whole
                // body is the single integer 0.
                if (p != null) {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(1, body);
                    // PutObject is reached only for a non-null p, so the object writer never
                    // receives a null here.
                    _cx.PutObject(p, body); // Zalsabex.Broker.Api.GetGenreParameters 0
                } else {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(0, body);
                }
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 713, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // A single ToplevelGenres object is expected back, with the usual
                                // null-callback and failure handling around it.
                                var deobj = (Zalsabex.Broker.Api.ToplevelGenres) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.ToplevelGenres>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetGenre
    void Zalsabex.Broker.Api.Library.GetGenre(Zalsabex.Broker.Api.GetGenreParameters p, string genre, Base.ResultCallback<Zalsabex.Broker.Api.Genre> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // This uses the same presence flag for p as GetToplevelGenres, and genre follows
                // in both cases. With p null, the body is the integer 0 then genre; with p set, it
                // is 1, then p, then genre.
                if (p != null) {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(1, body);
                    _cx.PutObject(p, body); // Zalsabex.Broker.Api.GetGenreParameters 0
                } else {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(0, body);
                }
                // genre is written with PutObject and has no flag of its own, so unlike p it gets
                // no explicit null marker in the body.
                _cx.PutObject(genre, body); // string 1
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 714, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // The reply is a single Genre, cast directly from the decoded
                                // object.
                                var deobj = (Zalsabex.Broker.Api.Genre) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.Genre>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbumLite
    void Zalsabex.Broker.Api.Library.GetAlbumLite(long albumid, Base.ResultCallback<Zalsabex.Broker.Api.AlbumLite> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The Lite lookups come in id and object forms with separate numbers, and here 715
                // carries the long id.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(albumid, body); // long 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 715, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // This decodes AlbumLite, not Album, so a reply of the fuller type
                                // would fail this cast.
                                var deobj = (Zalsabex.Broker.Api.AlbumLite) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AlbumLite>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbumLite
    void Zalsabex.Broker.Api.Library.GetAlbumLite(Zalsabex.Broker.Api.AlbumBase albumid, Base.ResultCallback<Zalsabex.Broker.Api.AlbumLite> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The AlbumBase argument goes through PutObject, just as in the GetAlbum object
                // forms, and is sent under 716.
                _cx.PutObject(albumid, body); // Zalsabex.Broker.Api.AlbumBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 716, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.AlbumLite) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.AlbumLite>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbumLites
    void Zalsabex.Broker.Api.Library.GetAlbumLites(System.Collections.Generic.IEnumerable<long> albumids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The whole id sequence is passed to PutObject as one value, unlike the
                // AddToLibrary sequence overloads that count and write each id under a length
                // prefix. The two encodings are separate and must not be swapped.
                _cx.PutObject(albumids, body); // System.Collections.Generic.IEnumerable`1[System.Int64] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 717, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // The reply is cast to IList<AlbumLite>, so GetObject has to
                                // produce an object implementing that interface or the cast
                                // throws.
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetAlbumLites
    void Zalsabex.Broker.Api.Library.GetAlbumLites(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.AlbumBase> albumids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // This matches 717 but with AlbumBase items. The element type is part of the value
                // handed to PutObject, and number 718 separates the two forms.
                _cx.PutObject(albumids, body); // System.Collections.Generic.IEnumerable`1[Zalsabex.Broker.Api.AlbumBase] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 718, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // Both GetAlbumLites forms deliver the same list type, whichever
                                // element type was sent.
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetGenreLites
    void Zalsabex.Broker.Api.Library.GetGenreLites(System.Collections.Generic.IEnumerable<string> genres, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The genre names go out as one string sequence through PutObject, and the result
                // is a list of GenreLite.
                _cx.PutObject(genres, body); // System.Collections.Generic.IEnumerable`1[System.String] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 719, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.GenreLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetTrackLite
    void Zalsabex.Broker.Api.Library.GetTrackLite(long trackid, Base.ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The single-id track lookup writes one long under 720.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(trackid, body); // long 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 720, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.TrackLite) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TrackLite>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetTrackLite
    void Zalsabex.Broker.Api.Library.GetTrackLite(Zalsabex.Broker.Api.TrackBase trackid, Base.ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The TrackBase is written here without the false flag that AddToLibrary passes
                // for the same type. The two calls encode tracks differently, and each keeps its
                // own form.
                _cx.PutObject(trackid, body); // Zalsabex.Broker.Api.TrackBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 721, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.TrackLite) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.TrackLite>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetTrackLites
    void Zalsabex.Broker.Api.Library.GetTrackLites(System.Collections.Generic.IEnumerable<long> trackids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The three GetTrackLites overloads differ only in element type: long, TrackBase
                // and Sooid, at 722, 723 and 724.
                _cx.PutObject(trackids, body); // System.Collections.Generic.IEnumerable`1[System.Int64] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 722, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // Every GetTrackLites form casts the reply to IList<TrackLite>.
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetTrackLites
    void Zalsabex.Broker.Api.Library.GetTrackLites(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> trackids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // TrackBase items are passed as one sequence here, not looped and flagged as in
                // the AddToLibrary track overload.
                _cx.PutObject(trackids, body); // System.Collections.Generic.IEnumerable`1[Zalsabex.Broker.Api.TrackBase] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 723, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetTrackLites
    void Zalsabex.Broker.Api.Library.GetTrackLites(System.Collections.Generic.IEnumerable<System.Sooid> trackids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The Sooid sequence is handed whole to PutObject, like the other two forms, under
                // 724.
                _cx.PutObject(trackids, body); // System.Collections.Generic.IEnumerable`1[System.Sooid] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 724, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformerLite
    void Zalsabex.Broker.Api.Library.GetPerformerLite(long performerid, Base.ResultCallback<Zalsabex.Broker.Api.PerformerLite> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The performer id goes out as a plain long under 725.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(performerid, body); // long 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 725, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // This is a PerformerLite, not the full Performer that
                                // GetPerformer returns.
                                var deobj = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerLite>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformerLite
    void Zalsabex.Broker.Api.Library.GetPerformerLite(Zalsabex.Broker.Api.PerformerBase performerid, Base.ResultCallback<Zalsabex.Broker.Api.PerformerLite> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // The PerformerBase object goes through PutObject under 726, paired with the id
                // form above.
                _cx.PutObject(performerid, body); // Zalsabex.Broker.Api.PerformerBase 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 726, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                var deobj = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerLite>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }

    // interface Zalsabex.Broker.Api.Library
    // method GetPerformerLites
    void Zalsabex.Broker.Api.Library.GetPerformerLites(System.Collections.Generic.IEnumerable<long> performerids, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
        Post((clientcx) => {
            byte[] data;
            using (var body = new System.IO.MemoryStream()) {
                // Performers are looked up in bulk here by long ids only, passed whole to
                // PutObject under 727.
                _cx.PutObject(performerids, body); // System.Collections.Generic.IEnumerable`1[System.Int64] 0
                data = body.ToArray();
            }
            _cx.CallMethod(_oid, 727, data, new Base.ResultCallback<byte[]>(
                result => {
                    if (cb_result != null) {
                        if (result.Status == Base.ResultStatus.Success) {
                            using (var r = new System.IO.MemoryStream(result.Value)) {
                                // The reply is cast to IList<PerformerLite> and delivered through
                                // clientcx.Post like every other result in this class.
                                var deobj = (System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>) _cx.GetObject(r);
                                clientcx.Post(() => cb_result(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>>(deobj)));
                            }
                        } else {
                            clientcx.Post(() => cb_result(new Base.Result(result)));
                        }
                    }
                })
            );
        });
    }
}
