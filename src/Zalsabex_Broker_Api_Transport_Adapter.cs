/*
 * Bridges one Transport object and the remoting layer in both directions. On the client side,
 * Create builds a proxy for a remote object id, and Populate hands incoming property bytes to that
 * proxy. On the server side, Serialize writes the Transport's state as numbered fields, and Call
 * decodes a method id and its arguments from a byte buffer, then invokes the matching Transport
 * operation. Every path shares one IRemotingContext, which reads and writes object references. The
 * read paths share a position passed by ref, so each read starts where the previous one stopped.
 * Call replies only through the result callback, with an empty payload, a serialized PlayFeedback
 * or the failing Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker;
using System;
using Zalsabex.Broker.Remoting;
/// <summary>
/// Remoting adapter for Transport. It creates client proxies, serializes server state into tagged
/// fields and dispatches incoming method calls by id.
/// </summary>
public class Zalsabex_Broker_Api_Transport_Adapter : ITypeAdapter
{
    /// <summary>
    /// The one piece of state in this adapter, set once in the constructor and never replaced.
    /// Create passes it on to each proxy, Serialize uses it to write nested objects, and Call and
    /// ReadList use it to read object references from the request buffer.
    /// </summary>
    private readonly IRemotingContext _cx;

    /// <summary>
    /// The context is stored as given and not checked. A null context is only noticed when a method
    /// first uses it, and the resulting NullReferenceException then comes from inside Create,
    /// Serialize or Call rather than from here.
    /// </summary>
    public Zalsabex_Broker_Api_Transport_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Creates a proxy bound to the remote object id. Its state is filled in later by Populate.
    /// </summary>
    public object Create(long oid)
    {
        // The proxy gets the same shared context and the object id, and nothing else. Every proxy
        // from this adapter therefore reads and writes through the context that built the adapter.
        return new Eldelin_Broker_Api_Transport_Proxy(_cx, oid);
    }

    /// <summary>
    /// Forwards property updates to the proxy. The object must be a proxy made by Create, or the
    /// cast throws.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The same byte array and position flow from the caller into the proxy. Only the proxy
        // knows how many bytes its properties take.
        var o = (Eldelin_Broker_Api_Transport_Proxy)obj;
        // pos is passed on by ref, so when this returns the caller's position already points past
        // everything the proxy read. A caller that reads more from r afterwards depends on this.
        o.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes the object as tagged fields. Each field is a flex-int tag from 1 to 28 followed by
    /// its value, and tag 0 ends the record. Tags are part of the wire format, so they must never
    /// be renumbered or reused.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        // The object must be a Transport. Any other type throws InvalidCastException before
        // anything is written, so the stream is left untouched. A null object passes the cast, and
        // the first property access then throws NullReferenceException.
        var o = (Zalsabex.Broker.Api.Transport)obj;
        // Null references are skipped entirely, and a reader has to treat a missing tag as null.
        if (o.Zones != null)
        {
            // Each field is a tag followed directly by its value, and the tag always comes first.
            // For example, a Transport with only Zones set and SupportsRefresh true writes tag 1,
            // the Zones reference, tag 23, the boolean true, and then tag 0.
            RemotingUtils.WriteFlexInt(1, stream);
            // Nested objects go through the shared context rather than being written inline here,
            // so how the object itself is encoded is decided by the context.
            _cx.PutObject(o.Zones, stream, false);
        }
        if (o.Endpoints != null)
        {
            // Tags are written in ascending order, 1 through 28, because the checks run in that
            // fixed sequence. A field added later needs a new unused number, not a slot between
            // existing ones.
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Endpoints, stream, false);
        }
        if (o.ZoneDisplays != null)
        {
            // The ZoneDisplays list gets its own tag, 3, independent of the SupportsZoneDisplays
            // flag on tag 4. Either one can be present without the other.
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.ZoneDisplays, stream, false);
        }
        // Booleans are written only when true, so false never appears on the wire. A reader must
        // default an absent boolean tag to false.
        if (o.SupportsZoneDisplays)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            // Because of the guard above, the value written here is always true.
            RemotingUtils.WriteBoolean(o.SupportsZoneDisplays, stream);
        }
        // The optional date is written only when it has a value.
        if (o.LastPlaybackActivity != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            // Only a present date reaches this call, so tag 5 is never followed by an empty date
            // value on the wire.
            RemotingUtils.WriteOptionalDateTime(o.LastPlaybackActivity, stream);
        }
        if (o.ExternalVolumeControls != null)
        {
            // Tags 6 and 7 are two separate lists written the same way. A reader tells them apart
            // only by tag number.
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(o.ExternalVolumeControls, stream, false);
        }
        if (o.ExternalSourceControls != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(o.ExternalSourceControls, stream, false);
        }
        if (o.ValbedorAudioDevices != null)
        {
            // Tags 8 through 16 and 20 through 22 are device lists with the same shape: tag, then
            // a context-written object. Each is checked and written independently, so any subset
            // of them can appear.
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(o.ValbedorAudioDevices, stream, false);
        }
        if (o.WelratraAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(o.WelratraAudioDevices, stream, false);
        }
        if (o.GalvelinAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(o.GalvelinAudioDevices, stream, false);
        }
        if (o.RaatAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(o.RaatAudioDevices, stream, false);
        }
        if (o.RaatServers != null)
        {
            // Tag 12 sits inside the run of device-list tags but follows the same null-skip rule
            // as every other reference field.
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(o.RaatServers, stream, false);
        }
        if (o.SqueezeboxAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(o.SqueezeboxAudioDevices, stream, false);
        }
        if (o.HQPlayerAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(o.HQPlayerAudioDevices, stream, false);
        }
        if (o.AirPlayAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(o.AirPlayAudioDevices, stream, false);
        }
        if (o.SongcastDirectAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(o.SongcastDirectAudioDevices, stream, false);
        }
        if (o.SupportsSongcastDirectSubnet)
        {
            // Tags 17, 18 and 19 cover one feature area: a capability flag, a list of subnets and
            // the current subnet string. They are still written independently, so the flag can be
            // absent while the list or string is present.
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteBoolean(o.SupportsSongcastDirectSubnet, stream);
        }
        if (o.SongcastDirectSubnets != null)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            _cx.PutObject(o.SongcastDirectSubnets, stream, false);
        }
        // Tag 19 is a plain string, unlike the object lists around it that go through PutObject.
        if (o.SongcastDirectSubnet != null)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            // The string is written directly with no context involvement. An empty string is still
            // written, because only null is skipped.
            RemotingUtils.WriteString(o.SongcastDirectSubnet, stream);
        }
        if (o.TelnorexAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(o.TelnorexAudioDevices, stream, false);
        }
        if (o.CastAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            _cx.PutObject(o.CastAudioDevices, stream, false);
        }
        if (o.JalvonoAudioDevices != null)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            _cx.PutObject(o.JalvonoAudioDevices, stream, false);
        }
        if (o.SupportsRefresh)
        {
            // Tags 23, 24, 26 and 27 are capability flags. A Transport with all of them false
            // contributes none of these bytes.
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteBoolean(o.SupportsRefresh, stream);
        }
        if (o.SupportsAddHQPlayerAudioDevice)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            RemotingUtils.WriteBoolean(o.SupportsAddHQPlayerAudioDevice, stream);
        }
        if (o.DeviceDb != null)
        {
            // Tag 25 is a single object, not a list, but it is encoded the same way as the lists.
            RemotingUtils.WriteFlexInt(25, stream);
            _cx.PutObject(o.DeviceDb, stream, false);
        }
        if (o.SupportsSqueezeboxSniffer)
        {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteBoolean(o.SupportsSqueezeboxSniffer, stream);
        }
        if (o.SupportsMLSwim)
        {
            RemotingUtils.WriteFlexInt(27, stream);
            RemotingUtils.WriteBoolean(o.SupportsMLSwim, stream);
        }
        if (o.RadianceMeasurement != null)
        {
            // Tag 28 is the highest tag this writer emits. A reader will meet the terminating 0
            // right after it, or earlier when trailing fields are skipped.
            RemotingUtils.WriteFlexInt(28, stream);
            _cx.PutObject(o.RadianceMeasurement, stream, false);
        }
        // Tag 0 terminates the field list and is always written, even when every field above was
        // skipped.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind need no per-object setup for this type.
    /// </summary>
    public void Bind(object obj)
    {
    }

    /// <summary>
    /// Unbind does nothing either, so binding and unbinding a Transport leaves no state in this
    /// adapter to clean up.
    /// </summary>
    public void Unbind(object obj)
    {
    }

    /// <summary>
    /// Reads a length-prefixed list of remote objects. The stored count comes from the wire, so it
    /// is not trusted for sizing: the initial capacity is clamped to the bytes still unread, and a
    /// negative count gives capacity 0 and no loop iterations. For example, a count of 1000 with 10
    /// bytes left allocates room for 10, and the list still grows if all 1000 items decode. Null
    /// items are dropped, so the result can be shorter than the count, and callers never see null
    /// entries.
    /// </summary>
    private List<T> ReadList<T>(byte[] r, ref int pos)
    {
        // The count is the first value of the list and is read before any item. A count of zero
        // gives an empty list, and pos advances past the count alone.
        int count = RemotingUtils.ReadInteger(r, ref pos);
        // Every item takes at least one byte, so the remaining length bounds how many items can
        // really follow. Clamping here stops a bogus count from forcing a huge allocation up
        // front.
        var list = new List<T>(Math.Max(0, Math.Min(count, r.Length - pos)));
        // The loop runs for the full wire count, not the clamped capacity. For example, a count of
        // 3 with items A, null and B reads three references and returns [A, B], with pos after B.
        for (int i = 0; i < count; i++)
        {
            // Each item goes through the shared context and is then cast to T. An item of the
            // wrong type throws InvalidCastException, and the rest of the list is then never read.
            var item = (T)_cx.GetObject(r, ref pos);
            // A null reference is consumed from the stream but skipped, so pos still advances past
            // it and the items after it stay aligned.
            if (item != null)
            {
                // Only non-null items reach the list, so the list's Count equals the wire count
                // minus the nulls.
                list.Add(item);
            }
        }
        // The returned list is newly made on every call, so the operation that receives it can
        // keep it.
        return list;
    }

    /// <summary>
    /// Dispatches a remote call by method id. Arguments are read from r in exactly the order the
    /// client wrote them, and pos advances past each one. Adding, removing or reordering a read
    /// shifts every argument after it. Ids 81 to 84, 86 and 118 call fire-and-forget operations and
    /// never invoke cb_result. All other ids answer through cb_result once the operation completes.
    /// An unknown id throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // Each argument read from _cx.GetObject is cast directly. A wrong type throws
        // InvalidCastException, while a null reference passes through to the operation unchanged.
        var o = (Zalsabex.Broker.Api.Transport)obj;
        // Every case ends with break after it starts its operation. Call does not wait for the
        // operation's callback, so any reply can come after Call has returned.
        switch (methodid)
        {
            // Method 78 links endpoints into a zone. The zone reference comes first, then the
            // discarded integer, then the endpoint count and items.
            case 78:
            {
                // A null zone is passed on as null, and the operation decides what to do with it.
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                // This integer is read and discarded before ReadList reads its own count. The
                // request therefore carries two integers ahead of the endpoints. Removing this
                // read would make ReadList take the first integer as the count and misalign every
                // later field.
                RemotingUtils.ReadInteger(r, ref pos);
                // Null endpoints on the wire are removed by ReadList, so LinkEndpoints never sees
                // a null entry, though it can get an empty list.
                var endpoints = ReadList<Zalsabex.Broker.Api.Endpoint>(r, ref pos);
                // The delegate captures cb_result. Whenever LinkEndpoints reports completion, the
                // reply goes straight to the caller's callback.
                o.LinkEndpoints(zone, endpoints, delegate(Result result)
                {
                    // Only IsSuccess decides which reply is sent. Operations like this one have no
                    // result value to send back.
                    if (result.IsSuccess)
                    {
                        // Operations without a return value answer success with an empty payload.
                        // Failure forwards the original Result so its error reaches the client.
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        // Wrapping the failed Result keeps its error for the client instead of
                        // replacing it with a new message.
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 79 is the same as 78 without a zone. The request starts directly with the
            // discarded integer and the list.
            case 79:
            {
                // As in method 78, this leading integer is consumed and ignored. It must stay so
                // that the list count that follows is read from the right offset.
                RemotingUtils.ReadInteger(r, ref pos);
                var endpoints = ReadList<Zalsabex.Broker.Api.Endpoint>(r, ref pos);
                // On success the client gets an empty payload, the same shape as for method 78.
                o.UnlinkEndpoints(endpoints, delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 80 reads two zone references. Their wire order decides which is passed as the
            // source and which as the target.
            case 80:
            {
                var zoneFrom = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                // Swapping these two reads would reverse the transfer direction without any error,
                // since both have the same type.
                var zoneTo = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                // Transfer replies with the same empty-success or forwarded-failure pattern as the
                // other operations that return no value.
                o.Transfer(zoneFrom, zoneTo, delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Methods 81 to 84 and 86 return nothing and take no callback, so cb_result is never
            // called for them. Any reply the client gets for these comes from outside this method.
            case 81:
            {
                // No argument is read for methods 81 to 84, so pos is left unchanged. An exception
                // thrown by the operation leaves Call uncaught.
                o.SuspendZones();
                break;
            }
            case 82:
            {
                // Like method 81, this takes no arguments and produces no reply from this method.
                o.ShutdownZones();
                break;
            }
            case 83:
            {
                // Another zero-argument, no-reply operation, handled exactly as method 81.
                o.PauseZones();
                break;
            }
            case 84:
            {
                // The last of the four zero-argument zone operations that never reach cb_result.
                o.UnpauseZones();
                break;
            }
            // Method 85 carries one string and nothing else. Its reply is empty on success.
            case 85:
            {
                // A string read with ReadString, not an object reference, so it does not go
                // through the context.
                var subnet = RemotingUtils.ReadString(r, ref pos);
                o.SetSongcastDirectSubnet(subnet, delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 86 reads nothing and replies nothing. A request body after the method id is
            // left unread.
            case 86:
            {
                // Refresh takes no callback. Any failure inside it can only surface as an
                // exception out of Call.
                o.Refresh();
                break;
            }
            // Method 87 takes a single string id and answers with an empty payload on success.
            case 87:
            {
                // The id is read as a plain string. Only the operation decides whether it is
                // valid.
                var id = RemotingUtils.ReadString(r, ref pos);
                o.AddHQPlayerAudioDevice(id, delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 88:
            {
                // Every Play request from 88 to 117 starts with the zone reference and then the
                // play action id. Only the fields after that differ.
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                // The play action id is read as a sooid rather than an object reference. That
                // keeps it in the same position as in every other Play* request.
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // The two optional-parameter objects are read in this order, opts first and then
                // optsForOid. Each may be null.
                var optsForOid = (Zalsabex.Broker.Api.PlaySooidOptionalParameters)_cx.GetObject(r, ref pos);
                // A second sooid closes this request. The wire order is zone, sooid, opts,
                // optsForOid, sooid.
                var oid = RemotingUtils.ReadSooid(r, ref pos);
                // Both sooids are passed as read, playActionOid second and oid last, so the order
                // of the operation's arguments matches the order on the wire.
                o.PlaySooid(zone, playActionOid, opts, optsForOid, oid, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        // On success the PlayFeedback is serialized into a fresh buffer, and the
                        // bytes become the reply. The using block disposes the stream after
                        // ToArray has copied them out.
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            // The context writes the PlayFeedback reference into the private
                            // buffer. The client therefore reads the reply with the same context
                            // encoding as any other object.
                            _cx.PutObject(result.Value, ms_result, false);
                            // ToArray copies the written bytes into a new array, so the reply
                            // stays valid after the stream is disposed.
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        // The failure branch returns no serialized value, so the client gets the
                        // error and no PlayFeedback bytes.
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 89 plays one track. After the common prefix of zone, sooid and opts comes a
            // single TrackBase reference.
            case 89:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // The track is cast to TrackBase, so any object of a type derived from it is
                // accepted.
                var track = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
                // The reply for every Play operation is built the same way: a serialized
                // PlayFeedback on success, the forwarded failure otherwise.
                o.PlayTrack(zone, playActionOid, opts, track, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 90 plays several tracks. The layout is zone, sooid, opts, discarded integer,
            // count, items.
            case 90:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // The list methods 90, 92, 94 to 96, 98, 99, 101, 103, 105 and 107 all discard one
                // integer before the list itself. Any new list method has to keep the same
                // two-integer prefix.
                RemotingUtils.ReadInteger(r, ref pos);
                // Null tracks in the request are dropped, so PlayTracks can get fewer tracks than
                // the client sent.
                var tracks = ReadList<Zalsabex.Broker.Api.TrackBase>(r, ref pos);
                o.PlayTracks(zone, playActionOid, opts, tracks, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 91 layout traced: zone, sooid, opts, album reference, boolean recursive,
            // boolean randomize, six reads in all.
            case 91:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // A single album goes through the context like the other references. Only the list
                // variants use ReadList.
                var album = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
                // The two booleans follow the album in this fixed order: recursive, then
                // randomize.
                var recursive = RemotingUtils.ReadBoolean(r, ref pos);
                var randomize = RemotingUtils.ReadBoolean(r, ref pos);
                // The flags are passed in the order they were read, recursive before randomize.
                o.PlayAlbum(zone, playActionOid, opts, album, recursive, randomize, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 92 differs from 91 only in taking a list. Its request is zone, sooid, opts,
            // integer, count, albums, recursive, randomize.
            case 92:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // Discarded here just as in method 90. Dropping this read would make ReadList
                // treat it as the album count.
                RemotingUtils.ReadInteger(r, ref pos);
                var albums = ReadList<Zalsabex.Broker.Api.AlbumBase>(r, ref pos);
                // For the album list, recursive and randomize come after the list, not before it.
                var recursive = RemotingUtils.ReadBoolean(r, ref pos);
                var randomize = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayAlbums(zone, playActionOid, opts, albums, recursive, randomize, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 93 plays from a playlist. After the common prefix come the playlist reference
            // and then a PlaylistItem reference.
            case 93:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // The item is read after the playlist, and either can be null on the wire, since
                // null references are passed through unchanged.
                var item = (Zalsabex.Broker.Api.PlaylistItem)_cx.GetObject(r, ref pos);
                o.PlayPlaylist(zone, playActionOid, opts, playlist, item, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 94 takes a list of PlaylistItem. The prefix is zone, sooid, opts, discarded
            // integer.
            case 94:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // Items are typed PlaylistItem, unlike method 95, which reads the PlaylistItemBase
                // type.
                var items = ReadList<Zalsabex.Broker.Api.PlaylistItem>(r, ref pos);
                o.PlayPlaylistItems(zone, playActionOid, opts, items, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 95 has the same layout as 94, but its list items are cast to
            // PlaylistItemBase.
            case 95:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // An item of any other type makes the cast inside ReadList throw, and the request
                // ends there.
                var itemBases = ReadList<Zalsabex.Broker.Api.PlaylistItemBase>(r, ref pos);
                o.PlayPlaylistItemBases(zone, playActionOid, opts, itemBases, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 96 plays a list of playlists with the usual list prefix and no trailing
            // flags.
            case 96:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // The operation receives only the non-null playlists, in wire order.
                var playlists = ReadList<Zalsabex.Broker.Api.Playlist>(r, ref pos);
                o.PlayPlaylists(zone, playActionOid, opts, playlists, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 97 plays one mix. The integer after it is kept, unlike the integer in the
            // list methods.
            case 97:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var mix = (Zalsabex.Broker.Api.Mix)_cx.GetObject(r, ref pos);
                // Here the integer after the mix is kept and passed on as
                // negativeCreditedReferences. It is a real argument, unlike the discarded integer
                // before each list.
                var negativeCreditedReferences = RemotingUtils.ReadInteger(r, ref pos);
                // For example, a request of zone, sooid, opts, mix, 5 calls PlayMix with
                // negativeCreditedReferences equal to 5.
                o.PlayMix(zone, playActionOid, opts, mix, negativeCreditedReferences, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 98 takes a list of MixItem with the usual discarded integer before the count.
            case 98:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // Items are cast to MixItem, and nulls are removed by ReadList.
                var mixItems = ReadList<Zalsabex.Broker.Api.MixItem>(r, ref pos);
                o.PlayMixItems(zone, playActionOid, opts, mixItems, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 99 takes a list of Mix. Unlike method 97, it carries no extra integer
            // argument.
            case 99:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // The integer before this list is discarded, so no negativeCreditedReferences
                // value reaches PlayMixes.
                var mixes = ReadList<Zalsabex.Broker.Api.Mix>(r, ref pos);
                o.PlayMixes(zone, playActionOid, opts, mixes, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 100 plays a single performer, followed by one boolean flag.
            case 100:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var performer = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                // The includeComposer flag follows the performer object.
                var includeComposer = RemotingUtils.ReadBoolean(r, ref pos);
                // includeComposer is the only flag for performers. There is no randomize argument
                // here.
                o.PlayPerformer(zone, playActionOid, opts, performer, includeComposer, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 101 is the list form of 100, with the flag read after the list.
            case 101:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                var performers = ReadList<Zalsabex.Broker.Api.PerformerBase>(r, ref pos);
                // Read after every performer reference, so it depends on the list count matching
                // the items sent.
                var includeComposer = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayPerformers(zone, playActionOid, opts, performers, includeComposer, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 102 plays one work, followed by two booleans.
            case 102:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var work = (Zalsabex.Broker.Api.WorkBase)_cx.GetObject(r, ref pos);
                // The flags follow the work in this order: includeAllPerformers, then randomize.
                var includeAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                var randomize = RemotingUtils.ReadBoolean(r, ref pos);
                // Both flags are passed in the order they were read, which is the operation's
                // argument order.
                o.PlayWork(zone, playActionOid, opts, work, includeAllPerformers, randomize, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 103 is the list form of 102: integer, count, works, then the two flags.
            case 103:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // Works are cast to WorkBase, and nulls are dropped before PlayWorks sees the
                // list.
                var works = ReadList<Zalsabex.Broker.Api.WorkBase>(r, ref pos);
                var includeAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                var randomize = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayWorks(zone, playActionOid, opts, works, includeAllPerformers, randomize, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 104 plays one performance with a single boolean after it, and no randomize
            // flag.
            case 104:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var performance = (Zalsabex.Broker.Api.PerformanceBase)_cx.GetObject(r, ref pos);
                // One flag only. A client that sends a randomize boolean here would leave an
                // unread byte after the request.
                var includeAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayPerformance(zone, playActionOid, opts, performance, includeAllPerformers, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 105 is the list form of 104, with includeAllPerformers read after the list.
            case 105:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // Performances are cast to PerformanceBase inside ReadList.
                var performances = ReadList<Zalsabex.Broker.Api.PerformanceBase>(r, ref pos);
                var includeAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayPerformances(zone, playActionOid, opts, performances, includeAllPerformers, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 106 plays one composer, which is typed as PerformerBase, the same type
            // methods 100 and 101 use for performers.
            case 106:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // The composer is cast to PerformerBase. The wire does not distinguish a composer
                // reference from a performer reference.
                var composer = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
                // Composer requests carry excludeAllPerformers rather than includeAllPerformers,
                // followed by randomize.
                var excludeAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                var randomize = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayComposer(zone, playActionOid, opts, composer, excludeAllPerformers, randomize, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 107 is the list form of 106: integer, count, composers, excludeAllPerformers,
            // randomize.
            case 107:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                // Composers are read as PerformerBase items, the same as performers in method 101.
                var composers = ReadList<Zalsabex.Broker.Api.PerformerBase>(r, ref pos);
                var excludeAllPerformers = RemotingUtils.ReadBoolean(r, ref pos);
                var randomize = RemotingUtils.ReadBoolean(r, ref pos);
                o.PlayComposers(zone, playActionOid, opts, composers, excludeAllPerformers, randomize, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Methods 108 to 112 read one query-criteria object after the common prefix. The
            // criteria type is what distinguishes them.
            case 108:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // A criteria object of another type throws here, before any operation is started.
                var query = (Zalsabex.Broker.Api.AlbumQueryCriteria)_cx.GetObject(r, ref pos);
                o.PlayAlbumQuery(zone, playActionOid, opts, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 109 plays the results of a performer query.
            case 109:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var query = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                o.PlayPerformerQuery(zone, playActionOid, opts, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 110 has the same wire layout as 109. Only the method id tells which operation
            // runs.
            case 110:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // The composer query reuses PerformerQueryCriteria, as method 109 does. Only the
                // target operation differs.
                var query = (Zalsabex.Broker.Api.PerformerQueryCriteria)_cx.GetObject(r, ref pos);
                o.PlayComposerQuery(zone, playActionOid, opts, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 111 plays the results of a track query.
            case 111:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var query = (Zalsabex.Broker.Api.TrackQueryCriteria)_cx.GetObject(r, ref pos);
                o.PlayTrackQuery(zone, playActionOid, opts, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 112 plays the results of a work query.
            case 112:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var query = (Zalsabex.Broker.Api.WorkQueryCriteria)_cx.GetObject(r, ref pos);
                o.PlayWorkQuery(zone, playActionOid, opts, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 113 carries a folder reference in addition to its criteria, so it has one
            // more read than methods 108 to 112.
            case 113:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                // Folder item queries read the folder before the criteria.
                var folder = (Zalsabex.Broker.Api.Folder)_cx.GetObject(r, ref pos);
                // The criteria come last. Swapping the folder and criteria reads would throw
                // InvalidCastException on the first cast.
                var query = (Zalsabex.Broker.Api.FolderItemQueryCriteria)_cx.GetObject(r, ref pos);
                o.PlayFolderItemQuery(zone, playActionOid, opts, folder, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 114 has the same shape as 113, with a playlist in place of the folder.
            case 114:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                var opts = (Zalsabex.Broker.Api.PlayParameters)_cx.GetObject(r, ref pos);
                var playlist = (Zalsabex.Broker.Api.Playlist)_cx.GetObject(r, ref pos);
                // Playlist item queries read the playlist before the criteria.
                var query = (Zalsabex.Broker.Api.PlaylistItemQueryCriteria)_cx.GetObject(r, ref pos);
                // The playlist and criteria are passed in the order they were read.
                o.PlayPlaylistItemQuery(zone, playActionOid, opts, playlist, query, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 115 request: zone, sooid, channel. That is three reads in all.
            case 115:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                // Channel, channel-stream and swim requests carry no PlayParameters, so no opts
                // object is read between the action id and the payload.
                var channel = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                // This calls the PlayChannel overload without a stream argument.
                o.PlayChannel(zone, playActionOid, channel, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 116 adds a fourth read, the ChannelStream, after the channel.
            case 116:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                // The channel comes before the stream, the same order as in method 115, so the two
                // requests share their first three fields.
                var channel = (Zalsabex.Broker.Api.Channel)_cx.GetObject(r, ref pos);
                // This overload takes an extra ChannelStream after the channel. Method 115 calls
                // the same name without it.
                var stream = (Zalsabex.Broker.Api.ChannelStream)_cx.GetObject(r, ref pos);
                o.PlayChannel(zone, playActionOid, channel, stream, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 117 request: zone, sooid, then the swim parameters object.
            case 117:
            {
                var zone = (Zalsabex.Broker.Api.Zone)_cx.GetObject(r, ref pos);
                var playActionOid = RemotingUtils.ReadSooid(r, ref pos);
                // The swim parameters take the place of both opts and the payload that other Play
                // requests carry.
                var swimData = (Zalsabex.Broker.Api.SwimParameters)_cx.GetObject(r, ref pos);
                // Replies follow the same PlayFeedback pattern as every other Play operation.
                o.PlaySwim(zone, playActionOid, swimData, delegate(Result<Zalsabex.Broker.Api.PlayFeedback> result)
                {
                    if (result.IsSuccess)
                    {
                        using (var ms_result = new System.IO.MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms_result, false);
                            cb_result(new Result<byte[]>(ms_result.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // Method 118 reads no arguments, so pos is unchanged after it.
            case 118:
            {
                // Fire-and-forget like methods 81 to 84. No reply is produced here.
                o.StartSqueezeboxSniffer();
                break;
            }
            // Any id outside 78 to 118 reaches this branch, including negative ids. pos may be
            // left anywhere, since nothing here reads the buffer.
            default:
            {
                // Unknown ids throw instead of answering through cb_result, so the caller must
                // handle the exception.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
            }
        }
    }
}
