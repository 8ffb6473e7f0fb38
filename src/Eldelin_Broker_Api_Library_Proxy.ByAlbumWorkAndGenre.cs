/*
 * Sends library queries about albums, works, genres and performers to a remote object and hands
 * the typed answers back through callbacks. Each public method posts a closure with _cx.Post.
 * Inside that closure, the arguments are written into a MemoryStream in parameter order, and
 * _cx.CallMethod sends those bytes with _oid and a method id that belongs to that method alone.
 * The reply handler decodes one object with _cx.GetObject and casts it to the expected type, or
 * wraps the failure. It then posts the caller's callback through the clientcx that the outer
 * closure received. All the methods are void, so results reach the caller only through cb_result.
 */
using System.Linq;
using System.IO;
using System;
using System.Collections.Generic;
using Base;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library
{
    /// <summary>
    /// Serializes oneBox, genre and profileid, in that order, and expects a
    /// DataList&lt;OneBox_MoreFromGenre&gt; back. This is the only method here that passes true as
    /// the third argument of PutObject; every other method passes false.
    /// </summary>
    public void GetOneBox_MoreFromGenre(OneBox oneBox, string genre, Sooid profileid, ResultCallback<DataList<OneBox_MoreFromGenre>> cb_result)
    {
        // The request is built inside the posted closure, so the captured arguments are read when
        // the closure runs, not when this method is called. A caller that changes oneBox in
        // between therefore sends the changed state.
        _cx.Post(clientcx =>
        {
            // ToArray copies the buffered bytes into a new array, so disposing the stream when
            // this block ends leaves the payload handed to CallMethod intact.
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(oneBox, writer, true);
                RemotingUtils.WriteString(genre, writer);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x292, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        // i is the read offset into result.Value. Starting at 0 makes GetObject
                        // decode the first object in the reply, and passing it by ref lets
                        // GetObject advance it. Only one object is read, so any later bytes are
                        // ignored.
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        // The cast runs inside the posted action, so a wrong non-null type throws
                        // when that action executes, while a null ret0 becomes a success carrying
                        // null. When cb_result is null, the reply is still decoded but nothing is
                        // posted.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<OneBox_MoreFromGenre>>((DataList<OneBox_MoreFromGenre>)ret0)));
                    }
                    else
                    {
                        // The failed result is cast to Result and wrapped in the typed Result, so
                        // errors reach the caller through the same callback signature as
                        // successes.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<OneBox_MoreFromGenre>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends album and then profileid under id 0x296 and expects a
    /// DataList&lt;PerformerWithExtras&gt;. The overload below sends the same arguments plus a
    /// language list, under a different id.
    /// </summary>
    public void GetPerformersByAlbum(AlbumLite album, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(album, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x296, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((DataList<PerformerWithExtras>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// This overload adds preferredLanguages and uses id 0x297, so the two overloads reach
    /// different remote methods. preferredLanguages must not be null, because its Count is read
    /// inside the posted closure and a null would throw there.
    /// </summary>
    public void GetPerformersByAlbum(AlbumLite album, Sooid profileid, IList<string> preferredLanguages, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(album, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                // The list is framed by BeginLengthPrefix and EndLengthPrefix. The value that
                // Begin returns must be passed back to End, and every element write must sit
                // between the two calls. The count comes first, then each string, so a list of
                // "en" and "fr" writes 2, "en", "fr".
                var rewind = RemotingUtils.BeginLengthPrefix(writer);
                RemotingUtils.WriteInteger(((ICollection<string>)preferredLanguages).Count, writer);
                // The list's enumeration order becomes the order of the strings in the payload,
                // and an empty list writes only the count 0.
                foreach (var language in preferredLanguages)
                {
                    RemotingUtils.WriteString(language, writer);
                }
                RemotingUtils.EndLengthPrefix(writer, rewind);
                _cx.CallMethod(_oid, 0x297, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((DataList<PerformerWithExtras>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends album and profileid under id 0x298 and expects a DataList&lt;AlbumLite&gt; back.
    /// </summary>
    public void GetAlbumsByAlbum(AlbumLite album, Sooid profileid, ResultCallback<DataList<AlbumLite>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(album, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x298, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>((DataList<AlbumLite>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<AlbumLite>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends a WorkLite named performer together with profileid, and expects PerformerWithExtras
    /// items. GetPerformersByWork and GetWorksByWork send the same argument types, so only the id
    /// 0x299 tells this call apart from them.
    /// </summary>
    public void GetPerformersByPerformer(WorkLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(performer, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x299, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((DataList<PerformerWithExtras>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses the same payload layout as GetPerformersByPerformer and casts the reply to the same
    /// type; only the method id 0x29a differs.
    /// </summary>
    public void GetPerformersByWork(WorkLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(performer, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x29a, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((DataList<PerformerWithExtras>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Also sends a WorkLite and profileid and casts the reply to
    /// DataList&lt;PerformerWithExtras&gt;, under id 0x29b.
    /// </summary>
    public void GetWorksByWork(WorkLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(performer, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x29b, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((DataList<PerformerWithExtras>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Unlike the other methods, this one casts the reply to a single OneBox_WorksByForm rather
    /// than to a DataList.
    /// </summary>
    public void GetWorksByForm(WorkLite work, Sooid profileid, ResultCallback<OneBox_WorksByForm> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(work, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x29c, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<OneBox_WorksByForm>((OneBox_WorksByForm)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<OneBox_WorksByForm>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends work and profileid under id 0x29d and expects a DataList&lt;TrackLite&gt; back.
    /// </summary>
    public void GetTracksByWork(WorkLite work, Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                _cx.PutObject(work, writer, false);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x29d, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>((DataList<TrackLite>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<TrackLite>>((Result)result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// This is the only method that writes no object with PutObject: genre is written as a string,
    /// followed by profileid, under id 0x29e.
    /// </summary>
    public void GetPerformersByGenre(string genre, Sooid profileid, ResultCallback<DataList<PerformerLite>> cb_result)
    {
        _cx.Post(clientcx =>
        {
            using (var writer = new MemoryStream())
            {
                RemotingUtils.WriteString(genre, writer);
                RemotingUtils.WriteSooid(profileid, writer);
                _cx.CallMethod(_oid, 0x29e, writer.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        var i = 0;
                        var ret0 = _cx.GetObject(result.Value, ref i);
                        // As in the other handlers, the single reply object is decoded from offset
                        // 0, and the cast to DataList<PerformerLite> runs when the posted action
                        // executes.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>((DataList<PerformerLite>)ret0)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<DataList<PerformerLite>>((Result)result)));
                    }
                });
            }
        });
    }
}
