/*
 * Forwards library queries to a remote object and returns their results through callbacks. Each
 * public method queues work on _cx. That work serializes the method's arguments into a byte buffer
 * and calls a numbered remote method on the object identified by _oid. Reply bytes are decoded by
 * _cx.GetObject into a typed DataList, then posted to cb_result through the ClientContext that the
 * queued work received. A failed remote result is passed on as a failed result of the requested
 * list type. None of the methods returns data directly: results arrive only through cb_result, and
 * a null cb_result still sends the request but drops the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Eldelin.Concurrency;

#pragma warning disable 1591

/// <summary>
/// Every query method here follows the same request/reply pattern and uses _cx and _oid for each
/// call. The methods differ only in the remote method number, any extra arguments written after
/// genre and profileid, and the DataList element type they decode.
/// </summary>
public class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Eldelin.Broker.Api.Library
{
    #region queries (these have to be handled by the RemotingThread)

    /// <summary>
    /// Sends genre and profileid as remote method 670 and delivers a DataList&lt;PerformerLite&gt;.
    /// Trace: on a successful reply, one object is read from offset 0, cast, and posted to
    /// clientcx. On a failed reply, decoding is skipped and a failed result carrying the original
    /// failure is posted.
    /// </summary>
    public void GetLocalPerformers(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerLite>> cb_result)
    {
        // The whole request is built inside this posted delegate, so serialization and CallMethod
        // run when _cx executes the delegate, not at the moment this method is called. clientcx is
        // captured here so the reply can later be routed back through it.
        _cx.Post(delegate (ClientContext clientcx) {
            // ToArray copies the buffered bytes into a new array. Disposing the stream at the end
            // of this block therefore does not affect the array already handed to CallMethod.
            using (MemoryStream arguments = new MemoryStream())
            {
                // The write order defines the argument layout: genre first, then profileid.
                // Swapping these or inserting a field changes the bytes that remote method 670
                // receives.
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                // 670 selects the remote method on object _oid. The lambda receives a
                // Result<byte[]> holding either the reply bytes or a failure.
                _cx.CallMethod(_oid, 670, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        // GetObject takes this offset by ref, so it can report how far it read.
                        // Only the first object in the reply is used, and any bytes after it are
                        // ignored by this method.
                        int readOffset = 0;

                        byte[] results = result.Value;

                        // The cast assumes the reply decodes to exactly this list type. A mismatch
                        // throws InvalidCastException here, before anything is posted, so
                        // cb_result is never called. A null object passes the cast and goes to the
                        // Result constructor as the success value.
                        var ret = (DataList<PerformerLite>)_cx.GetObject(results, ref readOffset);

                        // Decoding still happens when cb_result is null; the check only skips
                        // delivery. Posting to clientcx hands the result to the caller's context
                        // instead of invoking cb_result from inside the CallMethod handler.
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerLite>>(ret));
                            });
                    }
                    else
                    {
                        // The failed Result<byte[]> is passed to the constructor of the list-typed
                        // Result. The caller therefore sees the remote failure, and no attempt is
                        // made to decode a value.
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerLite>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the same request layout as GetLocalPerformers (genre, then profileid), but calls remote
    /// method 671 and decodes a DataList&lt;AlbumLite&gt;.
    /// </summary>
    public void GetLocalAlbumsLite(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumLite>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 671, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<AlbumLite>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumLite>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumLite>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the genre/profileid layout with remote method 672 and decodes the reply as a
    /// DataList&lt;TrackLite&gt;.
    /// </summary>
    public void GetLocalTracksLite(string genre, Sooid profileid, Base.ResultCallback<DataList<TrackLite>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 672, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<TrackLite>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<TrackLite>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<TrackLite>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the genre/profileid layout with remote method 673 and decodes the reply as a
    /// DataList&lt;WorkLite&gt;.
    /// </summary>
    public void GetLocalWorksLite(string genre, Sooid profileid, Base.ResultCallback<DataList<WorkLite>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 673, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<WorkLite>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<WorkLite>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<WorkLite>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the genre/profileid layout with remote method 674 and decodes a
    /// DataList&lt;PerformerWithExtras&gt;. GetSuperPerformersWithExtras and
    /// GetPerformersByFrequency decode this same type.
    /// </summary>
    public void GetPerformersWithExtras(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 674, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<PerformerWithExtras>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Two-argument overload using remote method 675. The overload below adds textsources and calls
    /// a different method number.
    /// </summary>
    public void GetAlbumsWithExtras(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 675, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<AlbumWithExtras>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumWithExtras>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumWithExtras>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Overload that appends textsources after profileid and uses method 676 instead of 675. It
    /// decodes the same DataList&lt;AlbumWithExtras&gt; type as the two-argument form.
    /// </summary>
    public void GetAlbumsWithExtras(string genre, Sooid profileid, String textsources, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);
                // textsources must be written third, after profileid. It uses the same string
                // encoding as genre.
                RemotingUtils.WriteString(textsources, arguments);

                _cx.CallMethod(_oid, 676, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<AlbumWithExtras>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumWithExtras>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumWithExtras>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the genre/profileid layout with remote method 677 and decodes the same AlbumWithExtras
    /// list type as GetAlbumsWithExtras.
    /// </summary>
    public void GetSuperAlbumsWithExtras(string genre, Sooid profileid, Base.ResultCallback<DataList<AlbumWithExtras>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 677, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<AlbumWithExtras>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumWithExtras>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<AlbumWithExtras>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the genre/profileid layout with remote method 678 and decodes a
    /// DataList&lt;PerformerWithExtras&gt;.
    /// </summary>
    public void GetSuperPerformersWithExtras(string genre, Sooid profileid, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                _cx.CallMethod(_oid, 678, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<PerformerWithExtras>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));
                            });
                    }
                });
            }
        });
    }


    /// <summary>
    /// This is the only query here with a collection argument: after genre and profileid, it writes
    /// languagePreferences as a length-prefixed block. Example: for a list of "en" and "de", the
    /// block holds the integer 2 followed by the two strings in list order.
    /// </summary>
    public void GetPerformersByFrequency(string genre, Sooid profileid, IList<string> languagePreferences, Base.ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);

                // The returned offset marks where the prefix sits, and it is passed back to
                // EndLengthPrefix once the list is written. Everything written between the two
                // calls belongs to the prefixed block.
                int length_offset = RemotingUtils.BeginLengthPrefix(arguments);

                // languagePreferences is only read now, inside the posted delegate. A null list
                // therefore throws NullReferenceException at Count here rather than at the call
                // site, and any changes made to the list before the delegate runs are what get
                // sent. An empty list writes a count of 0 and no strings.
                RemotingUtils.WriteInteger(languagePreferences.Count, arguments);
                // Strings are written in the list's enumeration order, after their count, so the
                // count matches the number of strings that follow.
                foreach (string language in languagePreferences)
                {
                    RemotingUtils.WriteString(language, arguments);
                }

                // Closes the block opened at length_offset. It must come after the loop so the
                // prefix covers the count and every language string.
                RemotingUtils.EndLengthPrefix(arguments, length_offset);


                // Remote method 679 receives the prefixed block after profileid. Reply handling is
                // identical to the other queries.
                _cx.CallMethod(_oid, 679, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<PerformerWithExtras>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerWithExtras>>(ret));
                            });
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<PerformerWithExtras>>(result));
                            });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the genre/profileid layout with remote method 680 and decodes a
    /// DataList&lt;OneBox_WorksByForm&gt;.
    /// </summary>
    public void GetOneBox_WorksByForm(string genre, Sooid profileid, Base.ResultCallback<DataList<OneBox_WorksByForm>> cb_result)
    {
        _cx.Post(delegate (ClientContext clientcx) {
            using (MemoryStream arguments = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, arguments);
                RemotingUtils.WriteSooid(profileid, arguments);
// The call follows profileid directly; this query sends no extra arguments.
_cx.CallMethod(_oid, 680, arguments.ToArray(), delegate (Base.Result<byte[]> result)
                {
                    if (result.IsSuccess)
                    {
                        int readOffset = 0;

                        byte[] results = result.Value;

                        var ret = (DataList<OneBox_WorksByForm>)_cx.GetObject(results, ref readOffset);

                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<OneBox_WorksByForm>>(ret));
                            });
                    }
                    else
                    {
                        // As in every other query, a failure is posted only when cb_result is set,
                        // and no decoding is attempted.
                        if (cb_result != null)
                            clientcx.Post(delegate () {
                                cb_result(new Base.Result<DataList<OneBox_WorksByForm>>(result));
                            });
                    }
                });
            }
        });
    }

    #endregion
}
