/*
 * Forwards library requests for performers, album summaries, localized text blobs and albums to a
 * remote object, and hands each answer to a caller-supplied callback. Each method posts work onto
 * _cx, writes its arguments into a MemoryStream in a fixed order, and sends the bytes through
 * CallMethod using _oid and a numeric method id. When the reply arrives, a successful answer is
 * decoded from offset zero with GetObject and wrapped in a Result. A failed answer is wrapped in a
 * Result as it stands. Either Result is posted through clientcx to the callback, and a null
 * callback means the answer is simply not delivered.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy: SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>,
 IReferenceTypeProxy, Library
{
    /// <summary>
    /// Sends only the profile id under method id 686 and delivers the decoded performer list.
    /// </summary>
    public void GetPerformers(Sooid profileid,ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        // The posted lambda receives clientcx, and the reply lambda captures it so the caller's
        // callback is posted through that context rather than run directly inside the reply
        // handler.
        _cx.Post(clientcx =>
        {
            // ToArray copies the written bytes into a new array before the using block disposes
            // the stream, so CallMethod never depends on the stream staying alive.
            using (MemoryStream sIstream = new MemoryStream())
            {
                RemotingUtils.WriteSooid(profileid, sIstream);

                // The number 686 selects the remote method, so the server must read the same
                // arguments in the same order as they are written above. The lambda passed here
                // runs later, once the remote side answers.
                _cx.CallMethod(_oid, 686, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            // Decoding starts at zero because the reply bytes hold just the return
                            // value, and GetObject advances sIpos by reference as it reads.
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (DataList<PerformerWithExtras>)_cx.GetObject(rvalue, ref sIpos);
                            // The answer is decoded even when cb_result is null, but it is only
                            // delivered when a callback exists.
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
                        }
                        else
                        {
                            // On failure nothing is decoded; the failed result itself goes into
                            // the Result so the caller can see the error.
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Writes the profile id, then the preferred languages as a length-prefixed block, and calls
    /// method id 687. The reply is handled exactly as in GetPerformers.
    /// </summary>
    public void GetDefaultPerformers(Sooid profileid,IList<string> preferredLanguages,ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                RemotingUtils.WriteSooid(profileid, sIstream);

                {
                    // The position returned here must be passed to EndLengthPrefix once the count
                    // and every string are written, so the two calls bracket the whole list block.
                    var __sIposLengthPrefix = RemotingUtils.BeginLengthPrefix(sIstream);
                    // The count goes before the items. For example, ["en", "de"] writes 2, then
                    // "en", then "de", and an empty list writes only 0. A null list throws inside
                    // the posted work rather than at the call site.
                    RemotingUtils.WriteInteger(preferredLanguages.Count, sIstream);
                    foreach (var Iitem in preferredLanguages)
                    {
                        RemotingUtils.WriteString(Iitem, sIstream);
                    }
                RemotingUtils.EndLengthPrefix(sIstream, __sIposLengthPrefix);
                }

                _cx.CallMethod(_oid, 687, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (DataList<PerformerWithExtras>)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Serializes the performer object, then the profile id, and calls method id 688. The decoded
    /// reply is a OneBox_HeydayAlbums.
    /// </summary>
    public void GetOneBoxHeydayAlbums(PerformerLite performer,Sooid profileid,ResultCallback<OneBox_HeydayAlbums> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                // The performer must be written before the profile id, because the server reads
                // the arguments in the order they appear in the byte array.
                _cx.PutObject(performer, sIstream, false);
                RemotingUtils.WriteSooid(profileid, sIstream);

                _cx.CallMethod(_oid, 688, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (OneBox_HeydayAlbums)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<OneBox_HeydayAlbums>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<OneBox_HeydayAlbums>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Uses the same argument layout as GetOneBoxHeydayAlbums, with the textsources string appended
    /// last, and calls method id 689.
    /// </summary>
    public void GetOneBoxHeydayAlbumsFromTextSources(PerformerLite performer,Sooid profileid,string textsources,ResultCallback<OneBox_HeydayAlbums> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                // The order is performer, then profile id, then the text-sources string. Changing
                // the order would shift every field the server reads.
                _cx.PutObject(performer, sIstream, false);
                RemotingUtils.WriteSooid(profileid, sIstream);
                RemotingUtils.WriteString(textsources, sIstream);

                _cx.CallMethod(_oid, 689, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (OneBox_HeydayAlbums)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<OneBox_HeydayAlbums>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<OneBox_HeydayAlbums>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Writes the optional sooid, selfid, the blob type and a length-prefixed list of sources,
    /// calls method id 699, and delivers a LocalizedDescriptionContainer to cb.
    /// </summary>
    public void GetLocalizedBlob(Sooid? sooid,long selfid,string blobtype,IList<string> sources,ResultCallback<LocalizedDescriptionContainer> cb)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                // The nullable sooid uses the optional writer, so a missing id can still be sent.
                // The plain WriteSooid used elsewhere takes a non-nullable value.
                RemotingUtils.WriteOptionalSooid(sooid, sIstream);
                RemotingUtils.WriteLong(selfid, sIstream);
                RemotingUtils.WriteString(blobtype, sIstream);

                {
                    // This is the same bracketed count-then-strings block as the language list in
                    // GetDefaultPerformers, and it sits after the three scalar fields.
                    var __sIposLengthPrefix = RemotingUtils.BeginLengthPrefix(sIstream);
                    RemotingUtils.WriteInteger(sources.Count, sIstream);
                    foreach (var Iitem in sources)
                    {
                        RemotingUtils.WriteString(Iitem, sIstream);
                    }
                RemotingUtils.EndLengthPrefix(sIstream, __sIposLengthPrefix);
                }

                _cx.CallMethod(_oid, 699, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (LocalizedDescriptionContainer)_cx.GetObject(rvalue, ref sIpos);
                            // As in the other methods, a null cb means the decoded container is
                            // dropped instead of being delivered.
                            if (cb != null)
                                clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(ret)));
                        }
                        else
                        {
                            if (cb != null)
                                clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Uses the same layout as GetLocalizedBlob without the selfid field: the optional sooid, the
    /// blob type, then the sources block. It calls method id 700.
    /// </summary>
    public void GetLocalizedBlobByDbid(Sooid? sooid,string blobtype,IList<string> sources,ResultCallback<LocalizedDescriptionContainer> cb)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                RemotingUtils.WriteOptionalSooid(sooid, sIstream);
                RemotingUtils.WriteString(blobtype, sIstream);

                {
                    var __sIposLengthPrefix = RemotingUtils.BeginLengthPrefix(sIstream);
                    RemotingUtils.WriteInteger(sources.Count, sIstream);
                    foreach (var Iitem in sources)
                    {
                        RemotingUtils.WriteString(Iitem, sIstream);
                    }
                RemotingUtils.EndLengthPrefix(sIstream, __sIposLengthPrefix);
                }

                _cx.CallMethod(_oid, 700, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (LocalizedDescriptionContainer)_cx.GetObject(rvalue, ref sIpos);
                            if (cb != null)
                                clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(ret)));
                        }
                        else
                        {
                            if (cb != null)
                                clientcx.Post(() => cb(new Result<LocalizedDescriptionContainer>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Sends an AlbumBase and receives a full Album through method id 701.
    /// </summary>
    public void UpdateAlbum(AlbumBase album,ResultCallback<Album> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                // The album is the only argument, so the request bytes are exactly its PutObject
                // encoding.
                _cx.PutObject(album, sIstream, false);

                _cx.CallMethod(_oid, 701, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            // The reply is decoded as Album, not AlbumBase, because the remote
                            // method returns the full album type.
                            var ret = (Album)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Fetches an album by its numeric id through method id 702. The request holds just one long.
    /// </summary>
    public void GetOneAlbum(long albumid,ResultCallback<Album> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                // The id is written as a long, so the server must read a value of the same width.
                RemotingUtils.WriteLong(albumid, sIstream);

                _cx.CallMethod(_oid, 702, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (Album)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Sends an album object followed by the mode and calls method id 703.
    /// </summary>
    public void GetOneAlbumMode(AlbumBase album,GetAlbumMode mode,ResultCallback<Album> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                _cx.PutObject(album, sIstream, false);
                // The enum travels as its underlying int value, so renumbering GetAlbumMode
                // members would change what the server receives.
                RemotingUtils.WriteInteger((int)mode, sIstream);

                _cx.CallMethod(_oid, 703, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            var ret = (Album)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(result)));
                        }
                    });
            }
        });
    }
    
    /// <summary>
    /// Works like GetOneAlbumMode but identifies the album by its long id instead of an object. It
    /// writes the id, then the mode as an int, and calls method id 704.
    /// </summary>
    public void GetOneAlbumEx(long albumid,GetAlbumMode mode,ResultCallback<Album> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (MemoryStream sIstream = new MemoryStream())
            {
                RemotingUtils.WriteLong(albumid, sIstream);
                RemotingUtils.WriteInteger((int)mode, sIstream);

                _cx.CallMethod(_oid, 704, sIstream.ToArray(),
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Int32 sIpos = 0;
                            var rvalue = result.Value;
                            // The reply is decoded into an Album exactly as in the other album
                            // methods, starting from offset zero.
                            var ret = (Album)_cx.GetObject(rvalue, ref sIpos);
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(ret)));
                        }
                        else
                        {
                            if (cb_result != null)
                                clientcx.Post(() => cb_result(new Result<Album>(result)));
                        }
                    });
            }
        });
    }
}
