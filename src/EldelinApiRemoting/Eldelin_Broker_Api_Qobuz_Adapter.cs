/*
 * Connects the remoting layer to the Qobuz account type. Create makes a proxy that holds only the
 * context and an object id, and Populate passes incoming bytes to that proxy. Serialize writes the
 * real object's fields as tag and value pairs, and Call decodes a method's arguments by numeric
 * id, runs the method and turns its Result into reply bytes. Every read shares one byte array and
 * a position passed by reference, so each step must consume exactly what the sender wrote, in the
 * same order, or every later read goes out of step. Nested objects, both in Serialize and in
 * replies, are encoded through the shared context's PutObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using Eldelin.Broker.Api;

/// <summary>
/// Adapts the account object to the remoting layer. It builds proxies, fills them from incoming
/// bytes, writes the account state as tagged fields, and dispatches remote method calls by numeric
/// id.
/// </summary>
public class Eldelin_Broker_Api_Qobuz_Adapter : ITypeAdapter
{
    /// <summary>
    /// The context is the adapter's only state. Create passes it to each proxy, and Serialize and
    /// every reply path in Call use it to encode nested objects.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Only the context is stored. Each method works from its own arguments, so one adapter
    /// instance creates and serves any number of proxies.
    /// </summary>
    public Eldelin_Broker_Api_Qobuz_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }
    
    /// <summary>
    /// Reads a list length and rejects it if it is negative or larger than the number of bytes
    /// still unread. For example, with 10 bytes left after the count, 11 is rejected. Because of
    /// this check, a bad length throws here instead of forcing a huge list allocation before any
    /// element is read.
    /// </summary>
    private static int ReadCount(byte[] r, ref int pos)
    {
        // ReadInteger moves pos past the count itself, so the bound below measures only the bytes
        // that could hold the elements.
        int count = RemotingUtils.ReadInteger(r, ref pos);
        // "r.Length - pos" cannot overflow, because pos stays within the buffer while reading. A
        // count of zero passes and produces an empty list.
        if(count < 0 || count > r.Length - pos)
            throw new InvalidDataException("invalid list length: "+count.ToString());
        return count;
    }
    
    /// <summary>
    /// Proxies carry only the context and object id. Their state arrives later through Populate.
    /// </summary>
    public object /* <Zalsabex.Broker.Api.Qobuz> */ Create(long oid)
    {
        // The adapter keeps no reference to the proxy it returns. The oid is what links the proxy
        // to its remote object.
        return new Eldelin_Broker_Api_Qobuz_Proxy(_cx,oid);
    }
    
    /// <summary>
    /// Reads from r starting at pos and advances pos past what the proxy consumed. The caller keeps
    /// reading from the updated position.
    /// </summary>
    public void Populate(PropertyMapping[] props, object /* <Zalsabex.Broker.Api.Qobuz> */ obj, bool initial, byte[] r, ref int pos)
    {
        // The cast expects an object made by Create on this adapter type. Anything else throws
        // InvalidCastException before any byte is read, so pos is left unchanged.
        var proxy = (Eldelin_Broker_Api_Qobuz_Proxy)obj;
        
        // props and initial are passed through untouched. The proxy decides which fields to read
        // and how far pos moves.
        proxy.Populate(props, initial, r, ref pos);
    }
    
    /// <summary>
    /// Writes each field as a flex-int tag followed by its value, and ends with tag 0. A field
    /// still at its default (enum default, null or false) is left out entirely, so the reader has
    /// to treat a missing tag as that default. The tag numbers 1 to 5 are the wire ids and must not
    /// be renumbered or reused.
    /// </summary>
    public void Serialize(object /* <Zalsabex.Broker.Api.Qobuz> */ obj, Stream stream)
    {
        // A wrong object type throws InvalidCastException here, before any byte is written, so the
        // stream is left untouched.
        var qobuz = (Zalsabex.Broker.Api.Qobuz) obj;
        // LoginStatus is sent as its integer value. An enum's default is numeric 0, so only a
        // status of 0 is skipped. For example, a status with value 2 is written as tag 1 and then
        // integer 2.
        if(qobuz.LoginStatus!=default(LoginStatus))
        {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteInteger((int)qobuz.LoginStatus,stream);
        }
        // An empty username is not null and is still written with tag 2. Only a null username is
        // left out.
        if(qobuz.Username!=null)
        {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteString(qobuz.Username,stream);
        }
        // Only true is written. A false value is signalled by the absence of tag 3.
        if(qobuz.SupportsDesiredStreamFormat)
        {
            RemotingUtils.WriteFlexInt(3,stream);
            // The value written here is always true, because this branch runs only when the flag
            // is set.
            RemotingUtils.WriteBoolean(qobuz.SupportsDesiredStreamFormat,stream);
        }
        // The tag is written before PutObject, so the reader knows which field the nested object's
        // bytes belong to.
        if(qobuz.AvailableDesiredStreamFormat!=null)
        {
            RemotingUtils.WriteFlexInt(4,stream);
            // The nested object goes through the context so that it is encoded with its own
            // registered adapter.
            _cx.PutObject(qobuz.AvailableDesiredStreamFormat,stream,false);
        }
        // DesiredStreamFormat follows the same rule as LoginStatus: it is sent as an integer, and
        // value 0 is not sent at all.
        if(qobuz.DesiredStreamFormat!=default(QobuzStreamFormat))
        {
            RemotingUtils.WriteFlexInt(5,stream);
            RemotingUtils.WriteInteger((int)qobuz.DesiredStreamFormat,stream);
        }
        // Tag 0 ends the field list, so no field may ever use 0 as its tag.
        RemotingUtils.WriteFlexInt(0,stream);
    }
    
    /// <summary>
    /// Nothing is attached on bind or detached on unbind for this type.
    /// </summary>
    public void Bind(object /* <Zalsabex.Broker.Api.Qobuz> */ obj)
    {
    }
    
    /// <summary>
    /// Also empty, matching Bind, so binding and then unbinding leave the object exactly as it was.
    /// </summary>
    public void Unbind(object /* <Zalsabex.Broker.Api.Qobuz> */ obj)
    {
    }
    
    /// <summary>
    /// Decodes the arguments for methodid from r at pos, in exactly the order the caller wrote
    /// them, then invokes the method. Every method that takes a callback answers through cb_result
    /// exactly once. A success with no value returns EmptyBytes. A failure forwards the original
    /// Result so its error reaches the caller unchanged.
    /// </summary>
    public void Call(object /* <Zalsabex.Broker.Api.Qobuz> */ obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so a wrong object type throws InvalidCastException even
        // when the method id is unknown.
        var qobuz = (Zalsabex.Broker.Api.Qobuz) obj;
        // In every case, all reads from r finish before the target method is invoked, so pos
        // already has its final value when any callback runs.
        switch(methodid)
        {
            // Calls with no return value reply with an empty byte array on success, so the caller
            // can tell a completed call from a failed one.
            case 1033: {
                // RetryLogin takes no arguments, so nothing is read from r and pos stays where the
                // caller left it.
                qobuz.RetryLogin(delegate(Result result)
                {
                    if(result.IsSuccess)
                        cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1034: {
                        // A single boolean is the whole argument list. The reply has the same
                        // empty-or-error shape as RetryLogin.
                        bool disabled = RemotingUtils.ReadBoolean(r, ref pos);
                qobuz.SetDisabled(disabled,delegate(Result result)
                {
                    if(result.IsSuccess)
                        cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1035: {
                        // email is read before password. Both are strings, so if the two reads
                        // were swapped nothing would fail on the wire, but each value would reach
                        // the other parameter.
                        string email = RemotingUtils.ReadString(r, ref pos);
                        string password = RemotingUtils.ReadString(r, ref pos);
                // Both strings are passed on exactly as read. This adapter does no trimming and no
                // empty check.
                qobuz.Login(email,password,delegate(Result result)
                {
                    if(result.IsSuccess)
                        cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            // ClearLogin, SyncLibrary and SyncPlaylists never invoke cb_result in this adapter.
            case 1036: {
                // Nothing is read from r. Because there is no callback, an exception from
                // ClearLogin leaves Call directly and is not wrapped in a Result.
                qobuz.ClearLogin();
                break;
            }
            case 1037: {
                // Same shape as 1036: no arguments are read and no reply is sent.
                qobuz.SyncLibrary();
                break;
            }
            case 1038: {
                // Same shape as 1036 and 1037: no arguments and no reply.
                qobuz.SyncPlaylists();
                break;
            }
            case 1039: {
                        // The integer is cast to the enum without any range check, so values
                        // outside the defined members pass through as they are.
                        QobuzStreamFormat format = (Zalsabex.Broker.Api.QobuzStreamFormat) RemotingUtils.ReadInteger(r, ref pos);
                // Any rejection of an out-of-range format can only come back through
                // SetDesiredStreamFormat's Result, because this adapter does no check of its own.
                qobuz.SetDesiredStreamFormat(format,delegate(Result result)
                {
                    if(result.IsSuccess)
                        cb_result.Invoke(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1040: {
                        // The performer id is one long. Cases 1041 and 1042 read the same single
                        // long before calling GetAlbum and GetWork.
                        long id = RemotingUtils.ReadLong(r, ref pos);
                qobuz.GetPerformer(id,delegate(Result<Performer> result)
                {
                    if(result.IsSuccess)
                    {
                        // A single result object is serialized through the context into a fresh
                        // buffer, and that buffer becomes the reply payload.
                        using(var outstream = new MemoryStream())
                        {
                            // Every PutObject call in this adapter passes false as its third
                            // argument, here and in Serialize alike.
                            _cx.PutObject(result.Value,outstream,false);
                            // MemoryStream.ToArray returns a copy, so the reply bytes stay valid
                            // after the using block disposes the stream.
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1041: {
                        // Same layout as 1040: one long id in, one object out.
                        long id = RemotingUtils.ReadLong(r, ref pos);
                // The album is encoded as a single object by its own adapter through the context,
                // with no count or length prefix added here.
                qobuz.GetAlbum(id,delegate(Result<Album> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1042: {
                        // Same layout as 1040 and 1041: one long id.
                        long id = RemotingUtils.ReadLong(r, ref pos);
                // Only a successful result is encoded. A failure carries just the error, with no
                // payload.
                qobuz.GetWork(id,delegate(Result<Work> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1043: {
                        // Unlike 1040 to 1042, this id is a string, so the sender must write it as
                        // a string and not as a long.
                        string id = RemotingUtils.ReadString(r, ref pos);
                qobuz.GetGenres(id,delegate(Result<System.Collections.Generic.IList<QobuzGenre>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            // List replies are written as a length prefix, then the element count,
                            // then each element. EndLengthPrefix fills in the prefix once the
                            // element bytes are known. The order matters: the prefix has to be
                            // begun before anything is written and ended after the last item.
                            int mark = RemotingUtils.BeginLengthPrefix(outstream);
                            // The count comes from the list just before the loop writes its items,
                            // so the two agree. For example, two genres give the prefix, integer
                            // 2, then two encoded objects.
                            RemotingUtils.WriteInteger(result.Value.Count,outstream);
                            foreach(var item in result.Value)
                            {
                                // Each genre goes through the context, so it is encoded by its own
                                // registered adapter.
                                _cx.PutObject(item,outstream,false);
                            }
                            // ToArray runs after EndLengthPrefix, so the reply bytes already
                            // contain the completed prefix.
                            RemotingUtils.EndLengthPrefix(outstream,mark);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            // The id list is read as a leading integer, which is discarded, then a checked count,
            // then that many longs.
            case 1044: {
                        // This value is read only to move pos forward so that the count which
                        // follows lines up.
                        RemotingUtils.ReadInteger(r, ref pos);
                        // The list is created with the checked count as its capacity. The loop
                        // below uses Capacity as its bound, so exactly that many elements are
                        // read.
                        var idlist = new List<long>(ReadCount(r, ref pos));
                        // Capacity equals the count passed to the constructor, and nothing is
                        // added before this loop. A count of zero reads no elements.
                        for(int i=0;i<idlist.Capacity;i++)
                        {idlist.Add(RemotingUtils.ReadLong(r, ref pos));}
                // For a count of 3, the argument bytes are the discarded integer, then 3, then
                // three longs, and idlist holds those longs in the order they were sent.
                qobuz.GetWorkLites(idlist,delegate(Result<IList<WorkLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            // Same reply layout as 1043: prefix, count, then each WorkLite in list
                            // order.
                            int mark = RemotingUtils.BeginLengthPrefix(outstream);
                            RemotingUtils.WriteInteger(result.Value.Count,outstream);
                            foreach(var item in result.Value)
                            {
                                _cx.PutObject(item,outstream,false);
                            }
                            RemotingUtils.EndLengthPrefix(outstream,mark);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            // The paged catalogue calls from 1045 to 1059 all share one argument layout: offset,
            // limit, a discarded integer, a checked count, then that many filter strings. offset
            // and limit are forwarded without validation.
            case 1045: {
                        // offset is read first and limit second. Both are plain integers, and
                        // swapping them would not fail to decode.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        // Read and dropped so that the filter count is taken from the correct
                        // position.
                        RemotingUtils.ReadInteger(r, ref pos);
                        // Filters are held as IList but built as List, which is why the loop casts
                        // back to reach Capacity and Add.
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        // For a count of 2, the loop runs with i at 0 and then 1 and reads two
                        // strings, so the filters keep the sender's order.
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // PartialList results are serialized as one object, so they carry no outer count
                // like the IList replies do.
                qobuz.GetNewAlbums(offset,limit,filters,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            // The whole page is one PutObject call, so its adapter decides how the
                            // page's items and any extra page data are laid out.
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1046: {
                        // Same argument layout as 1045. Only the called method differs.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // This also returns a page of AlbumLite, encoded as one object, just like 1045.
                qobuz.GetStillTrendingAlbums(offset,limit,filters,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1047: {
                        // Same layout again: offset, limit, the discarded integer, the count, then
                        // the strings.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Same AlbumLite page reply as 1045 and 1046.
                qobuz.GetPressAwardsAlbums(offset,limit,filters,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1048: {
                        // Argument decoding is identical to 1045, so a change to that layout has
                        // to be made in every case from 1045 to 1059.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Last of the first group of AlbumLite page methods. The next run of cases returns
                // Playlist pages.
                qobuz.GetTopAlbums(offset,limit,filters,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1049: {
                        // Same layout as 1045. From here through 1057 the reply is a page of
                        // Playlist instead of AlbumLite.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // The page is written as one object through the context, with no outer count, the
                // same as the AlbumLite pages.
                qobuz.GetAllEditorPickPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1050: {
                        // Same offset, limit, discarded integer, count and filter layout.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Same Playlist page reply as 1049.
                qobuz.GetNewPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1051: {
                        // Same argument layout as 1045 to 1050.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Playlist page reply, encoded as one object.
                qobuz.GetFocusPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1052: {
                        // Same layout: two integers, a discarded integer, a checked count, then
                        // the strings.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Same Playlist page reply shape.
                qobuz.GetListeningWithPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1053: {
                        // Same argument layout as the other paged catalogue calls.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Playlist page reply, written through the context as a single object.
                qobuz.GetLabelStoriesPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1054: {
                        // Same argument layout as 1045.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Same Playlist page reply.
                qobuz.GetMoodPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1055: {
                        // Same argument layout as 1045.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Same Playlist page reply.
                qobuz.GetArtistPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1056: {
                        // Same argument layout as 1045.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Same Playlist page reply.
                qobuz.GetEventPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1057: {
                        // Same argument layout as 1045. This is the last case in the run that
                        // returns Playlist pages.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // Playlist page reply, encoded as one object.
                qobuz.GetHiFiAudioPartnerPlaylists(offset,limit,filters,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1058: {
                        // Same argument layout as 1045. This case and 1059 return AlbumLite pages
                        // again.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // AlbumLite page reply, matching 1045 to 1048.
                qobuz.GetQobuzissimesAlbums(offset,limit,filters,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1059: {
                        // Last case with the filter layout. 1060 onward reads only offset and
                        // limit.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                        RemotingUtils.ReadInteger(r, ref pos);
                        IList<string> filters = new List<string>(ReadCount(r, ref pos));
                        for(int i=0;i<((List<string>)filters).Capacity;i++)
                        {string filter = RemotingUtils.ReadString(r, ref pos);
                        ((List<string>)filters).Add(filter);}
                // AlbumLite page reply, encoded as one object.
                qobuz.GetIdealDiscographyAlbums(offset,limit,filters,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            // Methods 1060 to 1063 take only offset and limit, with no filter list, so the reader
            // must not expect the discarded integer or the count here.
            case 1060: {
                        // Only two integers are read, so the next request's bytes would line up
                        // wrongly if the sender also wrote a filter count here.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                // Playlist page reply, the same encoding as the catalogue calls.
                qobuz.GetMyPlaylists(offset,limit,delegate(Result<PartialList<Playlist>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1061: {
                        // Same two-integer layout as 1060.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                // The page items are PerformerLite. The page is still a single object written
                // through the context.
                qobuz.GetFavoriteArtists(offset,limit,delegate(Result<PartialList<PerformerLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1062: {
                        // Same two-integer layout as 1060.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                // AlbumLite page reply.
                qobuz.GetFavoriteAlbums(offset,limit,delegate(Result<PartialList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1063: {
                        // Same two-integer layout as 1060.
                        int offset = RemotingUtils.ReadInteger(r, ref pos);
                        int limit = RemotingUtils.ReadInteger(r, ref pos);
                // TrackLite page reply, encoded as one object.
                qobuz.GetFavoriteTracks(offset,limit,delegate(Result<PartialList<TrackLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            _cx.PutObject(result.Value,outstream,false);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            // Unlike the paged calls, this returns a plain list, written with the same
            // length-prefix, count and items layout as 1043 and 1044.
            case 1064: {
                        // The artist id is one long, read the same way as the ids in 1040 to 1042.
                        long artistid = RemotingUtils.ReadLong(r, ref pos);
                qobuz.GetPerformerMainAlbumLites(artistid,delegate(Result<IList<AlbumLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            // A plain list needs the prefix and the count written here, because
                            // there is no page object to carry them.
                            int mark = RemotingUtils.BeginLengthPrefix(outstream);
                            RemotingUtils.WriteInteger(result.Value.Count,outstream);
                            foreach(var item in result.Value)
                            {
                                _cx.PutObject(item,outstream,false);
                            }
                            RemotingUtils.EndLengthPrefix(outstream,mark);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            case 1065: {
                // This is the only argument in the adapter read with ReadSooid, so the sender must
                // write the playlist id with the matching encoding.
                Sooid playlistid = RemotingUtils.ReadSooid(r, ref pos);
                // Same list reply layout as 1064, with TrackLite items.
                qobuz.GetPlaylistTrackLites(playlistid,delegate(Result<IList<TrackLite>> result)
                {
                    if(result.IsSuccess)
                    {
                        using(var outstream = new MemoryStream())
                        {
                            int mark = RemotingUtils.BeginLengthPrefix(outstream);
                            RemotingUtils.WriteInteger(result.Value.Count,outstream);
                            foreach(var item in result.Value)
                            {
                                _cx.PutObject(item,outstream,false);
                            }
                            RemotingUtils.EndLengthPrefix(outstream,mark);
                            cb_result.Invoke(new Result<byte[]>(outstream.ToArray()));
                        }
                    }
                    else
                        cb_result.Invoke(new Result<byte[]>(result));
                });
                break;
            }
            // An id with no case throws before any callback runs, so cb_result is never invoked
            // for an unknown method.
            default : {
                // pos is not moved, so any argument bytes after an unknown method id stay unread
                // when the exception leaves Call.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString());
            }
        }
    }
}
