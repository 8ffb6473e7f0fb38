/*
 * Client-side proxy that turns Library operations into asynchronous remote calls, each delivering
 * its outcome through a ResultCallback instead of a return value. Every method follows the same
 * path: it posts work through _cx.PostAsRpc, writes its arguments into a MemoryStream in a fixed
 * order, and sends the bytes with _cx.CallMethod along with _oid and its own method number from
 * 705 to 716. It then decodes the reply with _cx.GetObject and wraps success or failure in a
 * Result<T>. That result is delivered by posting to the ClientContext that PostAsRpc supplied. The
 * methods keep no state of their own beyond the shared _cx and _oid members.
 */
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library
{
    /// <summary>
    /// Sends a PerformerBase under method number 705 and reports the decoded Performer. The
    /// argument is written with PutObject, so the receiving side must read exactly one object from
    /// the payload. If cb_result is null the request is still sent and a successful reply is still
    /// decoded, but nothing is posted back.
    /// </summary>
    public void CreatePerformer(PerformerBase performer, ResultCallback<Performer> cb_result)
    {
        // The body runs inside PostAsRpc, which hands in the ClientContext used below to return
        // results. The method itself returns nothing and does not wait, so callers see the outcome
        // only through cb_result.
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                // The stream collects the request payload. Its byte layout is the order in which
                // arguments are written here, and that order must match what the handler for this
                // method number reads.
                _cx.PutObject(performer, stream0, false);
                // ToArray copies the buffered bytes into a new array. The stream can therefore be
                // disposed when the using block ends, even though this reply delegate may run
                // after that.
                _cx.CallMethod(_oid, 705, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        // Both branches post to clientcx rather than calling cb_result inline, so
                        // the caller's callback runs through that context whether the call
                        // succeeded or failed.
                        if (result.IsSuccess)
                        {
                            // The read position starts at 0 and GetObject advances it by
                            // reference. Only one object is read here, and nothing checks for
                            // bytes left after it.
                            int pos1 = 0;
                            byte[] value = result.Value;
                            // The explicit cast assumes the reply holds a Performer. Any other
                            // type throws InvalidCastException inside this reply delegate, before
                            // a callback is posted. A null object passes the cast and reaches
                            // cb_result as a successful null result.
                            Performer ret = (Performer) _cx.GetObject(value, ref pos1);
                            // Decoding has already happened in the reply delegate. The posted
                            // delegate only captures ret, wraps it and invokes cb_result.
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(ret));
                                });
                        }
                        else
                        {
                            // On failure, the Result<byte[]> itself is passed to the
                            // Result<Performer> constructor instead of being decoded. No bytes are
                            // read on this path.
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Same pattern as CreatePerformer, but method number 706 and a payload holding only the id
    /// written by RemotingUtils.WriteLong. For example, a performerid of 42 sends just WriteLong's
    /// encoding of 42.
    /// </summary>
    public void GetPerformer(long performerid, ResultCallback<Performer> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteLong(performerid, stream0);
                _cx.CallMethod(_oid, 706, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos1 = 0;
                            byte[] value = result.Value;
                            Performer ret = (Performer) _cx.GetObject(value, ref pos1);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 707 sends two arguments, the object first and then the mode, so the handler must read
    /// them in that order.
    /// </summary>
    public void GetPerformerWith(PerformerBase performer, GetPerformerMode mode, ResultCallback<Performer> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                _cx.PutObject(performer, stream0, false);
                // The enum is cast to int before writing, so the wire carries the member's numeric
                // value. Renumbering GetPerformerMode members changes what is sent, even if their
                // names stay the same.
                RemotingUtils.WriteInteger((int) mode, stream0);
                _cx.CallMethod(_oid, 707, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos2 = 0;
                            byte[] value = result.Value;
                            Performer ret = (Performer) _cx.GetObject(value, ref pos2);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 708 works like GetPerformer, followed by a mode. The payload is WriteLong's encoding
    /// of the id, then WriteInteger's encoding of the mode as an int.
    /// </summary>
    public void GetPerformerFrom(long performerid, GetPerformerMode mode, ResultCallback<Performer> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteLong(performerid, stream0);
                RemotingUtils.WriteInteger((int) mode, stream0);
                _cx.CallMethod(_oid, 708, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos2 = 0;
                            byte[] value = result.Value;
                            Performer ret = (Performer) _cx.GetObject(value, ref pos2);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Performer>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Work counterpart of CreatePerformer under method number 709. Only the argument type, the
    /// method number and the decoded type Work differ.
    /// </summary>
    public void CreateWork(WorkBase work, ResultCallback<Work> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                _cx.PutObject(work, stream0, false);
                _cx.CallMethod(_oid, 709, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos1 = 0;
                            byte[] value = result.Value;
                            // As in the performer calls, a reply holding some other type throws at
                            // this cast and no callback is posted.
                            Work ret = (Work) _cx.GetObject(value, ref pos1);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 710 sends only the work id as a long and decodes a Work from the reply.
    /// </summary>
    public void GetWork(long workid, ResultCallback<Work> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteLong(workid, stream0);
                _cx.CallMethod(_oid, 710, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos1 = 0;
                            byte[] value = result.Value;
                            Work ret = (Work) _cx.GetObject(value, ref pos1);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 711 writes the WorkBase object and then the GetWorkMode as an int, the same layout
    /// GetPerformerWith uses for its arguments.
    /// </summary>
    public void GetWorkWith(WorkBase work, GetWorkMode mode, ResultCallback<Work> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                _cx.PutObject(work, stream0, false);
                // Like the performer modes, the wire value is the enum's numeric value, not its
                // name.
                RemotingUtils.WriteInteger((int) mode, stream0);
                _cx.CallMethod(_oid, 711, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos2 = 0;
                            byte[] value = result.Value;
                            Work ret = (Work) _cx.GetObject(value, ref pos2);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 712 writes the id as a long, then the mode as an int, mirroring GetPerformerFrom with
    /// method number 708.
    /// </summary>
    public void GetWorkFrom(long workid, GetWorkMode mode, ResultCallback<Work> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteLong(workid, stream0);
                RemotingUtils.WriteInteger((int) mode, stream0);
                _cx.CallMethod(_oid, 712, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos2 = 0;
                            byte[] value = result.Value;
                            Work ret = (Work) _cx.GetObject(value, ref pos2);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Work>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 713 sends the GetGenreParameters object as the whole payload and expects a
    /// ToplevelGenres object in the reply.
    /// </summary>
    public void GetGenreTree(GetGenreParameters p, ResultCallback<ToplevelGenres> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                _cx.PutObject(p, stream0, false);
                _cx.CallMethod(_oid, 713, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos1 = 0;
                            byte[] value = result.Value;
                            // Decoding uses the same GetObject call as the other methods; only the
                            // cast target differs, so a mismatched reply type throws here.
                            ToplevelGenres ret = (ToplevelGenres) _cx.GetObject(value, ref pos1);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<ToplevelGenres>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<ToplevelGenres>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 714 takes a genre string and parameters, but writes them in the reverse of the
    /// parameter list's order.
    /// </summary>
    public void GetGenre(string genre, GetGenreParameters p, ResultCallback<Genre> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                // p is written before genre even though genre comes first in the signature. The
                // handler reads the payload in this written order, so swapping these two lines
                // changes the wire format.
                _cx.PutObject(p, stream0, false);
                RemotingUtils.WriteString(genre, stream0);
                _cx.CallMethod(_oid, 714, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            // pos2 starts at 0 just as pos1 does in the other methods, so reading
                            // begins at the start of the reply.
                            int pos2 = 0;
                            byte[] value = result.Value;
                            Genre ret = (Genre) _cx.GetObject(value, ref pos2);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Genre>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<Genre>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 715 sends the album id as a long and decodes an AlbumLite.
    /// </summary>
    public void GetAlbumLite(long albumid, ResultCallback<AlbumLite> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                RemotingUtils.WriteLong(albumid, stream0);
                _cx.CallMethod(_oid, 715, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos1 = 0;
                            byte[] value = result.Value;
                            AlbumLite ret = (AlbumLite) _cx.GetObject(value, ref pos1);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<AlbumLite>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<AlbumLite>(result));
                                });
                        }
                    }
                );
            }
        });
    }
    /// <summary>
    /// Method 716 sends the AlbumBase object through PutObject rather than writing a long. The
    /// decoded result type is the same AlbumLite as in GetAlbumLite.
    /// </summary>
    public void GetAlbum(AlbumBase albumid, ResultCallback<AlbumLite> cb_result)
    {
        _cx.PostAsRpc(delegate(ClientContext clientcx)
        {
            using (System.IO.MemoryStream stream0 = new System.IO.MemoryStream())
            {
                _cx.PutObject(albumid, stream0, false);
                _cx.CallMethod(_oid, 716, stream0.ToArray(),
                    delegate(Result<byte[]> result)
                    {
                        if (result.IsSuccess)
                        {
                            int pos1 = 0;
                            byte[] value = result.Value;
                            // The cast target matches GetAlbumLite's, so both methods hand callers
                            // the same result type despite their different request payloads.
                            AlbumLite ret = (AlbumLite) _cx.GetObject(value, ref pos1);
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<AlbumLite>(ret));
                                });
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(delegate()
                                {
                                    cb_result(new Result<AlbumLite>(result));
                                });
                        }
                    }
                );
            }
        });
    }
}
