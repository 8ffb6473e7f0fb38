/*
 * Turns calls on the Library interface into remote calls, one per member, each with its own fixed
 * method number from 557 to 585. Every member does its work inside Post. There it writes the
 * arguments in a fixed order into a MemoryStream and passes the bytes to _cx.CallMethod together
 * with _oid and the method number. When the reply arrives, the result is handed back through
 * clientcx.Post. Members with no return value forward only the status. The others decode the reply
 * bytes into a typed Result and report any decoding exception as UnexpectedError.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public partial class Zalsabex_Broker_Api_Library_Proxy : Zalsabex.Concurrency.SharedObject<Zalsabex_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    #region Library implementation

    /// <summary>
    /// Writes the request as profileid, then the track object, then state as an int, and sends it
    /// as method 557. cb_result gets only the status of the call, because the reply bytes are never
    /// read.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, Zalsabex.Broker.Api.TrackBase track, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        // All building and sending runs inside the lambda given to Post. The clientcx it receives
        // is kept by the reply handler, so the result is later delivered through that context
        // rather than from wherever the reply lands.
        Post(clientcx =>
            {
                // ToArray returns a copy of the buffered bytes. CallMethod therefore holds its own
                // array, and the stream can be disposed when the using block ends.
                using (var ms_req = new MemoryStream())
                {
                    // The order of these writes is the request layout: profile id first, then the
                    // item, then the state. Swapping them would shift every field the receiver
                    // reads for this method number.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(track, ms_req, false);
                    // The enum goes out as its underlying integer. Renumbering FavoriteBanState
                    // members would change which state the same call sends.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    // The handler receives the raw Result<byte[]>. Wrapping it in a plain
                    // Base.Result keeps the success or failure status and drops any payload.
                    _cx.CallMethod(_oid, 557, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            // With a null callback the request is still sent, and the reply is
                            // simply ignored.
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Same layout and reply handling as the track overload, with an album object in the middle,
    /// sent as method 558.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, Zalsabex.Broker.Api.AlbumBase album, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    // The profile id comes first here too, so the receiver can read the layout the
                    // same way for every single-item variant.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(album, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 558, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Performer variant of the single-item call, sent as method 559. It has the same layout:
    /// Sooid, object, state as int.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, Zalsabex.Broker.Api.PerformerBase performer, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(performer, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 559, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Work variant of the single-item call, sent as method 560. The reply is again reduced to its
    /// status only.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, Zalsabex.Broker.Api.WorkBase work, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(work, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 560, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Batch form for tracks, sent as method 561. Between the profile id and the state it writes a
    /// length-prefixed block that holds a count followed by each track object.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.TrackBase> track, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    // The position returned here is handed to EndLengthPrefix after the last item.
                    // The prefix therefore brackets both the count and every item.
                    var pos_track = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // Count walks the sequence once and the foreach walks it again, so the
                    // sequence must yield the same items both times or the count and the items
                    // written will disagree. A null sequence makes Count throw before CallMethod,
                    // so cb_result is never reached from this call.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(track.Count(), ms_req);
                    // Example: three tracks write the count 3 followed by three objects inside the
                    // prefix. An empty sequence writes the count 0 and no objects, and the call is
                    // still sent.
                    foreach(var item in track)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_track);
                    // The state is written after the prefixed block closes, so it sits outside the
                    // length the prefix covers.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 561, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Album batch, sent as method 562. Its layout matches the track batch: Sooid, prefixed count
    /// and items, then state.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.AlbumBase> album, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    // Begin and end must stay paired around the count and items. Writing the state
                    // before EndLengthPrefix would pull it inside the prefixed block.
                    var pos_album = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(album.Count(), ms_req);
                    foreach(var item in album)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_album);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 562, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Performer batch, sent as method 563, with the same prefixed count-and-items block.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.PerformerBase> performer, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    var pos_performer = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performer.Count(), ms_req);
                    foreach(var item in performer)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_performer);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 563, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Work batch, sent as method 564. It completes the set of eight FavoriteOrBan overloads, four
    /// single and four batched, each with its own method number.
    /// </summary>
    void Zalsabex.Broker.Api.Library.FavoriteOrBan(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.WorkBase> work, Zalsabex.Broker.Api.FavoriteBanState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    var pos_work = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(work.Count(), ms_req);
                    foreach(var item in work)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_work);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 564, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Writes the same layout as FavoriteOrBan for a single track, except that the last field is a
    /// ListenLaterState cast to int. Sent as method 565.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, Zalsabex.Broker.Api.TrackBase track, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(track, ms_req, false);
                    // ListenLaterState is also sent as its numeric value, so its members' numbers
                    // are part of what the receiver sees.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 565, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Album form of the single-item listen-later call, sent as method 566. It has the same field
    /// order: Sooid, object, state.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, Zalsabex.Broker.Api.AlbumBase album, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(album, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 566, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Performer form of the single-item listen-later call, sent as method 567. There is no work
    /// form among these overloads.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, Zalsabex.Broker.Api.PerformerBase performer, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    _cx.PutObject(performer, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 567, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Track batch for listen-later, sent as method 568. The count and items go inside a length
    /// prefix, and the state follows after it.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.TrackBase> track, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    var pos_track = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // As in the other batches, the sequence is enumerated twice, once here for the
                    // count and once by the foreach below.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(track.Count(), ms_req);
                    foreach(var item in track)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_track);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 568, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Album batch for listen-later, sent as method 569, using the same prefixed block.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.AlbumBase> album, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    var pos_album = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(album.Count(), ms_req);
                    foreach(var item in album)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_album);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 569, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Performer batch for listen-later, sent as method 570.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.PerformerBase> performer, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    var pos_performer = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performer.Count(), ms_req);
                    foreach(var item in performer)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_performer);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 570, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Batch of ListenLaterItem objects, sent as method 571. Each item goes through PutObject in
    /// turn, so items of any kind the serializer accepts end up in a single request.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterState(System.Sooid profileid, IEnumerable<Zalsabex.Broker.Api.ListenLaterItem> items, Zalsabex.Broker.Api.ListenLaterState state, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    var pos_items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // Example: two items write the count 2 and then both objects inside the
                    // prefix. An empty sequence still sends a request with the count 0.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(items.Count(), ms_req);
                    foreach(var item in items)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_items);
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)state, ms_req);
                    _cx.CallMethod(_oid, 571, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Fetches the listen-later list for a profile as method 572. Unlike the setters, it writes the
    /// whole Profile object instead of a Sooid, and it decodes a DataList of ListenLaterItem from
    /// the reply.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetListenLater(Zalsabex.Broker.Api.Profile profile, IList<string> languageSettings, Base.ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ListenLaterItem>> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    _cx.PutObject(profile, ms_req, false);
                    // languageSettings is written as one PutObject inside a length prefix, not as
                    // a count followed by items as the batch setters do. The receiver reads it as
                    // a single prefixed object.
                    var pos_languageSettings = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    _cx.PutObject(languageSettings, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_languageSettings);
                    _cx.CallMethod(_oid, 572, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            // The null check comes before any decoding. Without a callback, the
                            // reply bytes are never parsed.
                            if(cb_result!=null)
                            {
                                // On failure, the status is carried into a typed Result with no
                                // value, and no decoding is tried.
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ListenLaterItem>>(new Base.Result(result))));
                                }
                                else
                                {
                                    // result_ is typed object so that the try and the catch can
                                    // each assign it. The single Post afterwards then delivers
                                    // whichever one was set.
                                    object result_ = null;
                                    try
                                    {
                                        // The reply bytes are wrapped in a new MemoryStream and
                                        // read back as one DataList. Whatever GetObject returns is
                                        // passed on inside the Result.
                                        result_=new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ListenLaterItem>>(_cx.GetObject<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ListenLaterItem>>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        // Any decoding failure, whatever its type, becomes
                                        // UnexpectedError. The exception itself is not passed
                                        // on.
                                        result_=new Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ListenLaterItem>>(Base.Status.UnexpectedError);
                                    }
                                    // The cast always succeeds, because both paths above store a
                                    // Result of this exact type.
                                    clientcx.Post(() => cb_result((Base.Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.ListenLaterItem>>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Reads the duration preference for a profile as method 573. The request holds only the Sooid,
    /// and the reply holds a single integer.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetListenLaterDurationPreference(System.Sooid profileid, Base.ResultCallback<int> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    // The handler turns the byte reply into a Result<int>. It never calls
                    // cb_result directly; every outcome goes through clientcx.Post.
                    _cx.CallMethod(_oid, 573, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                // A failed call keeps its status and carries no integer, so
                                // nothing is read from result.Value.
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<int>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // A single integer is read from the reply, and nothing
                                        // checks for bytes left after it. If the read throws, the
                                        // catch below reports UnexpectedError.
                                        result_=new Base.Result<int>(Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(new MemoryStream(result.Value)));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<int>(Base.Status.UnexpectedError);
                                    }
                                    // The int result, or UnexpectedError, is delivered through the
                                    // caller's context.
                                    clientcx.Post(() => cb_result((Base.Result<int>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Reads the percent preference as method 574. The layout is the same as the duration getter,
    /// except that the reply is decoded as a double.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetListenLaterPercentPreference(System.Sooid profileid, Base.ResultCallback<double> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    // The request bytes hold only the profile id.
                    _cx.CallMethod(_oid, 574, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    // Failure keeps the call's status, with no double value
                                    // attached.
                                    clientcx.Post(() => cb_result(new Base.Result<double>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // A single double is read from the reply. As with the
                                        // integer preference, a failed read is reported as
                                        // UnexpectedError.
                                        result_=new Base.Result<double>(Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble(new MemoryStream(result.Value)));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<double>(Base.Status.UnexpectedError);
                                    }
                                    // Both branches store a Result<double>, so this cast holds.
                                    clientcx.Post(() => cb_result((Base.Result<double>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Stores the duration preference as method 575, writing profileid then seconds as an integer.
    /// No range check is made here, so zero or negative values are sent as given.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterDurationPreference(System.Sooid profileid, int seconds, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    // The value goes out unchanged. Any limit on seconds is not applied in this
                    // code.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(seconds, ms_req);
                    _cx.CallMethod(_oid, 575, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Stores the percent preference as method 576, writing profileid then the double. The value is
    /// not clamped here, so 150.0 or -1.0 is sent unchanged.
    /// </summary>
    void Zalsabex.Broker.Api.Library.SetListenLaterPercentPreference(System.Sooid profileid, double percent, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, ms_req);
                    // The double is written with WriteDouble, matching the ReadDouble that the
                    // percent getter uses on its reply.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(percent, ms_req);
                    _cx.CallMethod(_oid, 576, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                                clientcx.Post(() => cb_result(new Base.Result(result)));
                        });
                }
            });
    }
    /// <summary>
    /// Asks for the persistent id of one album as method 577. Only the album object is sent, with
    /// no profile id, and the reply is decoded as a PersistentAlbumId.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentAlbumId(Zalsabex.Broker.Api.AlbumBase album, Base.ResultCallback<Zalsabex.Broker.Api.PersistentAlbumId> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    // The album object is the whole request.
                    _cx.PutObject(album, ms_req, false);
                    _cx.CallMethod(_oid, 577, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    // Failure keeps the status, and the typed Result carries no
                                    // id.
                                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PersistentAlbumId>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // GetObject reads one PersistentAlbumId from the reply
                                        // bytes. An exception here falls to the catch and becomes
                                        // UnexpectedError.
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentAlbumId>(_cx.GetObject<Zalsabex.Broker.Api.PersistentAlbumId>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentAlbumId>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<Zalsabex.Broker.Api.PersistentAlbumId>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Batch album id lookup, sent as method 578. It writes a length-prefixed count and the album
    /// objects, and decodes an IList of PersistentAlbumId from the reply.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentAlbumIds(IEnumerable<Zalsabex.Broker.Api.AlbumBase> albums, Base.ResultCallback<IList<Zalsabex.Broker.Api.PersistentAlbumId>> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    // No profile id precedes the prefix, so the prefixed block is the whole
                    // request.
                    var pos_albums = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // albums is enumerated twice, for Count and for the foreach, so it must give
                    // the same items on both passes.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(albums.Count(), ms_req);
                    foreach(var item in albums)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_albums);
                    _cx.CallMethod(_oid, 578, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.PersistentAlbumId>>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // The list comes back exactly as decoded. Nothing here
                                        // checks that its length matches the number of albums
                                        // sent.
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentAlbumId>>(_cx.GetObject<IList<Zalsabex.Broker.Api.PersistentAlbumId>>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentAlbumId>>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<IList<Zalsabex.Broker.Api.PersistentAlbumId>>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Single track id lookup, sent as method 579, with the track object as the only request field.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentTrackId(Zalsabex.Broker.Api.TrackBase track, Base.ResultCallback<Zalsabex.Broker.Api.PersistentTrackId> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    _cx.PutObject(track, ms_req, false);
                    _cx.CallMethod(_oid, 579, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PersistentTrackId>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // A reply that GetObject cannot read as a
                                        // PersistentTrackId is reported as UnexpectedError by the
                                        // catch below.
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentTrackId>(_cx.GetObject<Zalsabex.Broker.Api.PersistentTrackId>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentTrackId>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<Zalsabex.Broker.Api.PersistentTrackId>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Batch track id lookup, sent as method 580. It uses the same prefixed count-and-items request
    /// as the album batch.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentTrackIds(IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks, Base.ResultCallback<IList<Zalsabex.Broker.Api.PersistentTrackId>> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    var pos_tracks = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // Example: two tracks write the count 2 and then two track objects.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(), ms_req);
                    foreach(var item in tracks)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_tracks);
                    _cx.CallMethod(_oid, 580, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.PersistentTrackId>>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // The decoded list is passed on as is, and its length is
                                        // not compared with the count sent.
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentTrackId>>(_cx.GetObject<IList<Zalsabex.Broker.Api.PersistentTrackId>>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentTrackId>>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<IList<Zalsabex.Broker.Api.PersistentTrackId>>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Single performer id lookup, sent as method 581. The performer object is the only request
    /// field.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentPerformerId(Zalsabex.Broker.Api.PerformerBase performer, Base.ResultCallback<Zalsabex.Broker.Api.PersistentPerformerId> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    _cx.PutObject(performer, ms_req, false);
                    _cx.CallMethod(_oid, 581, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PersistentPerformerId>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // The reply is decoded as one PersistentPerformerId, and
                                        // any decoding exception becomes UnexpectedError.
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentPerformerId>(_cx.GetObject<Zalsabex.Broker.Api.PersistentPerformerId>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentPerformerId>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<Zalsabex.Broker.Api.PersistentPerformerId>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Batch performer id lookup, sent as method 582, returning an IList of PersistentPerformerId.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentPerformerIds(IEnumerable<Zalsabex.Broker.Api.PerformerBase> performers, Base.ResultCallback<IList<Zalsabex.Broker.Api.PersistentPerformerId>> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    var pos_performers = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // The sequence is counted and then walked again by the foreach below.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(performers.Count(), ms_req);
                    foreach(var item in performers)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_performers);
                    _cx.CallMethod(_oid, 582, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.PersistentPerformerId>>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // The list decoded from the reply is delivered without
                                        // further checks.
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentPerformerId>>(_cx.GetObject<IList<Zalsabex.Broker.Api.PersistentPerformerId>>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentPerformerId>>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<IList<Zalsabex.Broker.Api.PersistentPerformerId>>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Single work id lookup, sent as method 583, with the work object as the whole request.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentWorkId(Zalsabex.Broker.Api.WorkBase work, Base.ResultCallback<Zalsabex.Broker.Api.PersistentWorkId> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    _cx.PutObject(work, ms_req, false);
                    _cx.CallMethod(_oid, 583, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PersistentWorkId>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // GetObject reads a PersistentWorkId from the reply.
                                        // Failure there becomes UnexpectedError.
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentWorkId>(_cx.GetObject<Zalsabex.Broker.Api.PersistentWorkId>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentWorkId>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<Zalsabex.Broker.Api.PersistentWorkId>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Batch work id lookup, sent as method 584, returning an IList of PersistentWorkId.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentWorkIds(IEnumerable<Zalsabex.Broker.Api.WorkBase> works, Base.ResultCallback<IList<Zalsabex.Broker.Api.PersistentWorkId>> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    var pos_works = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms_req);
                    // An empty works sequence still sends a request, carrying the count 0 inside
                    // the prefix.
                    Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(works.Count(), ms_req);
                    foreach(var item in works)
                        _cx.PutObject(item, ms_req, false);
                    Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms_req, pos_works);
                    _cx.CallMethod(_oid, 584, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.PersistentWorkId>>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // The decoded list is delivered as is, without being
                                        // matched against the works sent.
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentWorkId>>(_cx.GetObject<IList<Zalsabex.Broker.Api.PersistentWorkId>>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<IList<Zalsabex.Broker.Api.PersistentWorkId>>(Base.Status.UnexpectedError);
                                    }
                                    clientcx.Post(() => cb_result((Base.Result<IList<Zalsabex.Broker.Api.PersistentWorkId>>)result_));
                                }
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Single performance id lookup, sent as method 585. It has no batch counterpart among these
    /// members. Only the performance object is written.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPersistentPerformanceId(Zalsabex.Broker.Api.PerformanceBase performance, Base.ResultCallback<Zalsabex.Broker.Api.PersistentPerformanceId> cb_result)
    {
        Post(clientcx =>
            {
                using (var ms_req = new MemoryStream())
                {
                    _cx.PutObject(performance, ms_req, false);
                    _cx.CallMethod(_oid, 585, ms_req.ToArray(), (Base.Result<byte[]> result) =>
                        {
                            if(cb_result!=null)
                            {
                                if (result.IsFailure)
                                {
                                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PersistentPerformanceId>(new Base.Result(result))));
                                }
                                else
                                {
                                    object result_ = null;
                                    try
                                    {
                                        // The reply is decoded as one PersistentPerformanceId, and
                                        // a decoding exception is reported as UnexpectedError.
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentPerformanceId>(_cx.GetObject<Zalsabex.Broker.Api.PersistentPerformanceId>(new MemoryStream(result.Value), false));
                                    }
                                    catch(System.Exception e)
                                    {
                                        result_=new Base.Result<Zalsabex.Broker.Api.PersistentPerformanceId>(Base.Status.UnexpectedError);
                                    }
                                    // The typed result is delivered through clientcx.Post, as in
                                    // every other member.
                                    clientcx.Post(() => cb_result((Base.Result<Zalsabex.Broker.Api.PersistentPerformanceId>)result_));
                                }
                            }
                        });
                }
            });
    }
    #endregion
}
