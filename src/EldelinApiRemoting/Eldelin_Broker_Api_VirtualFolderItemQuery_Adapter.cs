/*
 * Exposes VirtualFolderItemQuery objects to a remoting layer. It creates proxies by object id,
 * writes query state as a tagged property stream, forwards query events, and runs numbered method
 * calls. Serialize writes each non-default property as a numeric tag followed by its value, and
 * ends with tag 0. Bind hooks the Page and DataChanged events so that ev_Page and ev_DataChanged
 * can encode their payloads and pass them to the context's NotifyEvent; Unbind removes them. Call
 * decodes arguments from a byte buffer, invokes the query method asynchronously, and sends the
 * encoded result or the failure to the caller's callback.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Implements ITypeAdapter for one API type; every method casts its object argument to either the
/// proxy type or VirtualFolderItemQuery, so a wrong object type fails with InvalidCastException.
/// </summary>
public class Eldelin_Broker_Api_VirtualFolderItemQuery_Adapter:ITypeAdapter
{
    /// <summary>
    /// The remoting context that encodes and decodes object references (PutObject/GetObject) and
    /// delivers events; all calls and event handlers on this adapter share it.
    /// </summary>
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_VirtualFolderItemQuery_Adapter(IRemotingContext cx)
    {
        _cx=cx;
    }
    /// <summary>
    /// Caps list preallocation at the number of bytes left after pos, so a large count read from
    /// the buffer cannot reserve more slots than the input could fill. For example, size 1000 with
    /// r.Length 50 and pos 10 gives 40; a negative size or a null buffer gives 0. This sets
    /// capacity only, and the read loops still run the full count.
    /// </summary>
    private static int InitialCapacity(int size,byte[] r,int pos)
    {
        int remaining=r==null ? 0 : Math.Max(0,r.Length-pos);
        return Math.Max(0,Math.Min(size,remaining));
    }
    /// <summary>
    /// Builds a new proxy bound to this adapter's context and the given object id; no existing
    /// instance is looked up here.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy(_cx,oid);
    }
    /// <summary>
    /// Delegates decoding to the proxy, which reads property data from r starting at pos and
    /// advances pos through the ref parameter.
    /// </summary>
    public void Populate(PropertyMapping []props,object obj,bool initial,byte[] r,ref int pos)
    {
        var h=(Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy)obj;
        h.Populate(props,initial,r,ref pos);
    }
    public void Serialize(object obj,Stream stream)
    {
        var h=(VirtualFolderItemQuery)obj;
        // Boolean flags are written only when true, so a false flag adds nothing to the stream;
        // each written flag is its tag followed by the boolean value.
        if(h.SelectionContainsLibraryItems) {
            RemotingUtils.WriteFlexInt(1,stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsLibraryItems,stream);
        }
        if(h.SelectionContainsLocalItems) {
            RemotingUtils.WriteFlexInt(2,stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsLocalItems,stream);
        }
        if(h.SelectionSupportsExport) {
            RemotingUtils.WriteFlexInt(3,stream);
            RemotingUtils.WriteBoolean(h.SelectionSupportsExport,stream);
        }
        if(h.SelectionSupportsAddToLibrary) {
            RemotingUtils.WriteFlexInt(4,stream);
            RemotingUtils.WriteBoolean(h.SelectionSupportsAddToLibrary,stream);
        }
        // Integer counts are written only when nonzero; for example, a SelectionEditableCount of 3
        // writes tag 5 and then 3, while 0 writes nothing.
        if(h.SelectionEditableCount!=0) {
            RemotingUtils.WriteFlexInt(5,stream);
            RemotingUtils.WriteInteger(h.SelectionEditableCount,stream);
        }
        if(h.SelectionExportableCount!=0) {
            RemotingUtils.WriteFlexInt(6,stream);
            RemotingUtils.WriteInteger(h.SelectionExportableCount,stream);
        }
        if(h.SelectionIsFavoriteCount!=0) {
            RemotingUtils.WriteFlexInt(7,stream);
            RemotingUtils.WriteInteger(h.SelectionIsFavoriteCount,stream);
        }
        if(h.SelectionIsBannedCount!=0) {
            RemotingUtils.WriteFlexInt(8,stream);
            RemotingUtils.WriteInteger(h.SelectionIsBannedCount,stream);
        }
        if(h.SelectionIsHiddenCount!=0) {
            RemotingUtils.WriteFlexInt(9,stream);
            RemotingUtils.WriteInteger(h.SelectionIsHiddenCount,stream);
        }
        if(h.SelectionNotIsHiddenCount!=0) {
            RemotingUtils.WriteFlexInt(10,stream);
            RemotingUtils.WriteInteger(h.SelectionNotIsHiddenCount,stream);
        }
        if(h.SelectionIsPlayableCount!=0) {
            RemotingUtils.WriteFlexInt(11,stream);
            RemotingUtils.WriteInteger(h.SelectionIsPlayableCount,stream);
        }
        if(h.SelectionIsIdentifiedCount!=0) {
            RemotingUtils.WriteFlexInt(12,stream);
            RemotingUtils.WriteInteger(h.SelectionIsIdentifiedCount,stream);
        }
        // Object-valued properties are written through the context's PutObject, and only when they
        // are not null.
        if(h.SelectionTags!=null) {
            RemotingUtils.WriteFlexInt(13,stream);
            _cx.PutObject(h.SelectionTags,stream,false);
        }
        // Tags 14 to 17 follow the same true-only rule as the flags above.
        if(h.SelectionContainsTracks) {
            RemotingUtils.WriteFlexInt(14,stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsTracks,stream);
        }
        if(h.SelectionContainsFolders) {
            RemotingUtils.WriteFlexInt(15,stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsFolders,stream);
        }
        if(h.SelectionContainsSkippedFiles) {
            RemotingUtils.WriteFlexInt(16,stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsSkippedFiles,stream);
        }
        if(h.SelectionContainsAuxFiles) {
            RemotingUtils.WriteFlexInt(17,stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsAuxFiles,stream);
        }
        // Tags 18 to 22 follow the same nonzero-only rule as the counts above.
        if(h.FileCount!=0) {
            RemotingUtils.WriteFlexInt(18,stream);
            RemotingUtils.WriteInteger(h.FileCount,stream);
        }
        if(h.FolderCount!=0) {
            RemotingUtils.WriteFlexInt(19,stream);
            RemotingUtils.WriteInteger(h.FolderCount,stream);
        }
        if(h.SelectedTrackCountRecursive!=0) {
            RemotingUtils.WriteFlexInt(20,stream);
            RemotingUtils.WriteInteger(h.SelectedTrackCountRecursive,stream);
        }
        if(h.Count!=0) {
            RemotingUtils.WriteFlexInt(21,stream);
            RemotingUtils.WriteInteger(h.Count,stream);
        }
        if(h.SelectedCount!=0) {
            RemotingUtils.WriteFlexInt(22,stream);
            RemotingUtils.WriteInteger(h.SelectedCount,stream);
        }
        // Sections is the last property, with tag 23, written only when it is not null.
        if(h.Sections!=null) {
            RemotingUtils.WriteFlexInt(23,stream);
            _cx.PutObject(h.Sections,stream,false);
        }
        // The property tags run from 1 upward, so 0 marks the end of the property list; a query
        // whose properties all hold default values serializes to this terminator alone.
        RemotingUtils.WriteFlexInt(0,stream);
    }
    /// <summary>
    /// Adds this adapter's handlers to the query's events. Under C# event semantics, binding the
    /// same query twice makes each event notify twice, and each Unbind removes only one
    /// subscription.
    /// </summary>
    public void Bind(object obj)
    {
        var h=(VirtualFolderItemQuery)obj;
        h.Page+=ev_Page;
        h.DataChanged+=ev_DataChanged;
    }
    public void Unbind(object obj)
    {
        var h=(VirtualFolderItemQuery)obj;
        h.Page-=ev_Page;
        h.DataChanged-=ev_DataChanged;
    }
    /// <summary>
    /// Encodes a page event as the page number arg2, followed by a length-prefixed block holding
    /// the element count and each element as an object reference. The block is then sent as event
    /// 0xAB for the query arg1.
    /// </summary>
    public void ev_Page(VirtualQuery<FolderItem, FolderItem> arg1,int arg2,IList<VirtualQueryElement<FolderItem>> arg3)
    {
        using(var stream=new MemoryStream()) {
            RemotingUtils.WriteInteger(arg2,stream);
            // plen is the marker returned by BeginLengthPrefix, and EndLengthPrefix needs it to
            // complete the prefix once the count and elements have been written.
            int plen=RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(arg3.Count,stream);
            foreach(var v in arg3) {
                _cx.PutObject(v,stream,false);
            }
            RemotingUtils.EndLengthPrefix(stream,plen);
            _cx.NotifyEvent(arg1,0xAB,stream.ToArray());
        }
    }
    /// <summary>
    /// DataChanged carries no data, so event 0xAD is sent with the shared empty payload.
    /// </summary>
    public void ev_DataChanged(VirtualQuery<FolderItem, FolderItem> obj)
    {
        _cx.NotifyEvent(obj,0xAD,RemotingUtils.EmptyBytes);
    }
    /// <summary>
    /// Arguments are read from r in declaration order, starting at pos, which advances as each one
    /// is read. The decoding happens synchronously before the query method runs, while the result
    /// callback may fire later. Each success or failure that a query method reports is passed to
    /// cb_result exactly as the method reports it.
    /// </summary>
    public void Call(object obj,int methodid,byte[] r,ref int pos,ResultCallback<byte[]> cb_result)
    {
        var h=(VirtualFolderItemQuery)obj;
        switch(methodid) {
        // List results use one shape here and in the other list-returning cases: a length-prefixed
        // block holding the count and then one object reference per item.
        case 0x383: // Eldelin.Broker.Api.VirtualFolderItemQuery.GetSelectedTracksRecursive()
            h.GetSelectedTracksRecursive(result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        int plen=RemotingUtils.BeginLengthPrefix(stream);
                        RemotingUtils.WriteInteger(result.Value.Count,stream);
                        foreach(var v in result.Value) {
                            _cx.PutObject(v,stream,false);
                        }
                        RemotingUtils.EndLengthPrefix(stream,plen);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    // A failed result is wrapped into a Result<byte[]> through its constructor, so
                    // the failure travels to the caller in place of a payload.
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        case 0x384: // Eldelin.Broker.Api.VirtualFolderItemQuery.GetTracksRecursive()
            h.GetTracksRecursive(result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        int plen=RemotingUtils.BeginLengthPrefix(stream);
                        RemotingUtils.WriteInteger(result.Value.Count,stream);
                        foreach(var v in result.Value) {
                            _cx.PutObject(v,stream,false);
                        }
                        RemotingUtils.EndLengthPrefix(stream,plen);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        // RetainPage and ReleasePage each read one integer page argument; on success they reply
        // with the shared empty byte array, since the methods return no value.
        case 0x385: // Eldelin.Broker.Api.VirtualFolderItemQuery.RetainPage(int)
          {
            int arg1=RemotingUtils.ReadInteger(r,ref pos);
            h.RetainPage(arg1,result=>{
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Mirrors RetainPage, with the same argument and the same empty success reply.
        case 0x386: // Eldelin.Broker.Api.VirtualFolderItemQuery.ReleasePage(int)
          {
            int arg1=RemotingUtils.ReadInteger(r,ref pos);
            h.ReleasePage(arg1,result=>{
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Takes no arguments; returns the selected elements in the same length-prefixed list shape
        // as the recursive track queries.
        case 0x387: // Eldelin.Broker.Api.VirtualFolderItemQuery.GetSelected()
            h.GetSelected(result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        int plen=RemotingUtils.BeginLengthPrefix(stream);
                        RemotingUtils.WriteInteger(result.Value.Count,stream);
                        foreach(var v in result.Value) {
                            _cx.PutObject(v,stream,false);
                        }
                        RemotingUtils.EndLengthPrefix(stream,plen);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        // SelectAll and SelectNone take no arguments and reply with empty bytes on success.
        case 0x388: // Eldelin.Broker.Api.VirtualFolderItemQuery.SelectAll()
            h.SelectAll(result=>{
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        case 0x389: // Eldelin.Broker.Api.VirtualFolderItemQuery.SelectNone()
            h.SelectNone(result=>{
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
        case 0x38A: // Eldelin.Broker.Api.VirtualFolderItemQuery.Select()
          {
            // An incoming list starts with a size integer, which is read and discarded, then the
            // element count, then each element. For example, a count of 2 leads to two GetObject
            // calls, each advancing pos past one element.
            RemotingUtils.ReadInteger(r,ref pos); // skip size
            int _size0=RemotingUtils.ReadInteger(r,ref pos);
            // Capacity is bounded by InitialCapacity, so a count that is corrupt or too large
            // cannot force a large allocation before the elements are read.
            var arg1=new List<VirtualQueryElement<FolderItem>>(InitialCapacity(_size0,r,pos));
            for(int _i0=0; _i0<_size0; _i0++) {
                var arg2=(VirtualQueryElement<FolderItem>)_cx.GetObject(r,ref pos);
                arg1.Add(arg2);
            }
            h.Select(arg1,
                result=>{
                    if(result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
                }
            );
            break;
          }
        // Decodes its list exactly as Select does, then passes it to Deselect.
        case 0x38B: // Eldelin.Broker.Api.VirtualFolderItemQuery.Deselect()
          {
            RemotingUtils.ReadInteger(r,ref pos); // skip size
            int _size0=RemotingUtils.ReadInteger(r,ref pos);
            var arg1=new List<VirtualQueryElement<FolderItem>>(InitialCapacity(_size0,r,pos));
            for(int _i0=0; _i0<_size0; _i0++) {
                var arg2=(VirtualQueryElement<FolderItem>)_cx.GetObject(r,ref pos);
                arg1.Add(arg2);
            }
            h.Deselect(arg1,
                result=>{
                    if(result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else {
                        cb_result(new Result<byte[]>(result));
                    }
                }
            );
            break;
          }
        // A single integer result is written directly, with no length prefix, unlike the list
        // results.
        case 0x38C: // Eldelin.Broker.Api.VirtualFolderItemQuery.NumericIndexOf(int)
          {
            int arg1=RemotingUtils.ReadInteger(r,ref pos);
            h.NumericIndexOf(arg1,result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        RemotingUtils.WriteInteger(result.Value,stream);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Reads the string first and then the mode. The integer is cast to AlphaIndexOfMode
        // without a range check, as C# enum casts allow any underlying value.
        case 0x38D: // Eldelin.Broker.Api.VirtualFolderItemQuery.AlphaIndexOf(string, AlphaIndexOfMode)
          {
            var arg1=RemotingUtils.ReadString(r,ref pos);
            var arg2=(AlphaIndexOfMode)RemotingUtils.ReadInteger(r,ref pos);
            h.AlphaIndexOf(arg1,arg2,result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        RemotingUtils.WriteInteger(result.Value,stream);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Reads a list of character lists, in which each inner list carries its own discarded size
        // and its own count. For example, [[a,b],[c]] arrives as size, 2, size, 2, a, b, size, 1,
        // c.
        case 0x38E: // Eldelin.Broker.Api.VirtualFolderItemQuery.AlphaNavNextChars(IList<IList<char>>)
          {
            RemotingUtils.ReadInteger(r,ref pos); // skip size
            int _size0=RemotingUtils.ReadInteger(r,ref pos);
            var arg1=new List<IList<char>>(InitialCapacity(_size0,r,pos));
            for(int _i0=0; _i0<_size0; _i0++) {
                RemotingUtils.ReadInteger(r,ref pos); // skip size
                int _size1=RemotingUtils.ReadInteger(r,ref pos);
                // The inner capacity is bounded the same way as the outer one, using the position
                // reached at that point.
                var arg2=new List<char>(InitialCapacity(_size1,r,pos));
                for(int _i1=0; _i1<_size1; _i1++) {
                    var arg3=RemotingUtils.ReadChar(r,ref pos);
                    arg2.Add(arg3);
                }
                arg1.Add(arg2);
            }
            h.AlphaNavNextChars(arg1,result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        int plen=RemotingUtils.BeginLengthPrefix(stream);
                        RemotingUtils.WriteInteger(result.Value.Count,stream);
                        foreach(var v in result.Value) {
                            _cx.PutObject(v,stream,false);
                        }
                        RemotingUtils.EndLengthPrefix(stream,plen);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Decodes the same nested character-list argument as AlphaNavNextChars, but returns a
        // single integer instead of a list.
        case 0x38F: // Eldelin.Broker.Api.VirtualFolderItemQuery.AlphaNavIndexOf(IList<IList<char>>)
          {
            RemotingUtils.ReadInteger(r,ref pos); // skip size
            int _size0=RemotingUtils.ReadInteger(r,ref pos);
            var arg1=new List<IList<char>>(InitialCapacity(_size0,r,pos));
            for(int _i0=0; _i0<_size0; _i0++) {
                RemotingUtils.ReadInteger(r,ref pos); // skip size
                int _size1=RemotingUtils.ReadInteger(r,ref pos);
                var arg2=new List<char>(InitialCapacity(_size1,r,pos));
                for(int _i1=0; _i1<_size1; _i1++) {
                    var arg3=RemotingUtils.ReadChar(r,ref pos);
                    arg2.Add(arg3);
                }
                arg1.Add(arg2);
            }
            h.AlphaNavIndexOf(arg1,result=>{
                if(result.IsSuccess) {
                    using(var stream=new MemoryStream()) {
                        RemotingUtils.WriteInteger(result.Value,stream);
                        cb_result(new Result<byte[]>(stream.ToArray()));
                    }
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Reads one element reference and then a boolean, in that order, before calling
        // SelectToggle.
        case 0x390: // Eldelin.Broker.Api.VirtualFolderItemQuery.SelectToggle(VirtualQueryElement<FolderItem>, bool)
          {
            var arg1=(VirtualQueryElement<FolderItem>)_cx.GetObject(r,ref pos);
            var arg2=RemotingUtils.ReadBoolean(r,ref pos);
            h.SelectToggle(arg1,arg2,result=>{
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Reads two element references and then a boolean; the order of the two elements on the
        // wire sets the order in which they are passed to SelectRange.
        case 0x391: // Eldelin.Broker.Api.VirtualFolderItemQuery.SelectRange(VirtualQueryElement<FolderItem>, VirtualQueryElement<FolderItem>, bool)
          {
            var arg1=(VirtualQueryElement<FolderItem>)_cx.GetObject(r,ref pos);
            var arg2=(VirtualQueryElement<FolderItem>)_cx.GetObject(r,ref pos);
            var arg3=RemotingUtils.ReadBoolean(r,ref pos);
            h.SelectRange(arg1,arg2,arg3,result=>{
                if(result.IsSuccess) {
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                }
                else {
                    cb_result(new Result<byte[]>(result));
                }
            });
            break;
          }
        // Disposes the query through IDisposable; this branch does not invoke cb_result.
        case 0x392: // Eldelin.Broker.Api.VirtualFolderItemQuery.close()
            ((IDisposable)h).Dispose();
            break;
        // An id outside the handled range throws the remoting library's MissingMethodException,
        // not the System one, with the numeric id in the message.
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
