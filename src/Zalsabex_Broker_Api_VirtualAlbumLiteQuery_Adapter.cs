/*
 * Connects a query object of the broker API to the remoting layer. Create and Populate build and
 * fill a client-side proxy from an object id and incoming bytes. Serialize writes the server-side
 * query's state as tagged fields. Bind and Unbind attach and detach handlers that forward the
 * query's Page and DataChanged events to the remote side. Call decodes a method id and its
 * arguments from a byte buffer, invokes the matching asynchronous method and encodes its outcome
 * into the result callback. Every step encodes through RemotingUtils and the shared context _cx.
 */
using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Zalsabex;
using System.Collections.Generic;
using System;
using MusicDb;
using System.Linq;
using System.IO;
using Messaging;
using Zalsabex.Broker.Api;
using Base;

public class Zalsabex_Broker_Api_VirtualAlbumLiteQuery_Adapter : ITypeAdapter
{
  /// <summary>
  /// Shared by every member: used to encode and decode objects, to dispatch event work and to send
  /// event notifications.
  /// </summary>
  private readonly IRemotingContext _cx;
  public Zalsabex_Broker_Api_VirtualAlbumLiteQuery_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }
  /// <summary>
  /// Returns a new proxy tied to this context and the given object id; the adapter keeps no
  /// per-object state.
  /// </summary>
  public object Create (long oid)
  {
    return new Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy(_cx,oid);
  }
  public void Populate (PropertyMapping[]props,object obj,bool initial,byte[]r,ref int pos)
  {
    // The cast throws if obj is not that proxy type; the proxy reads from r and advances the
    // caller's pos through the ref parameter.
    var h = (Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy)obj;
    h.Populate(props,initial,r,ref pos);
  }
  /// <summary>
  /// Each field is written only when it differs from its default (false, 0 or null), as its tag
  /// number 1 to 17 followed by the value, and a tag 0 ends the record, so a reader must treat
  /// absent tags as defaults. For example, a query whose only non-default field is Count = 5 is
  /// written as tag 15, integer 5, tag 0.
  /// </summary>
  public void Serialize (object obj,Stream stream)
  {
    var h = (Zalsabex.Broker.Api.VirtualAlbumLiteQuery)obj;
    if (h.SelectionContainsLibraryItems) {
      RemotingUtils.WriteFlexInt(1,stream);
      // Inside this branch the value written is always true, since false values are skipped.
      RemotingUtils.WriteBoolean(h.SelectionContainsLibraryItems,stream);
    }
    if (h.SelectionContainsLocalItems) {
      RemotingUtils.WriteFlexInt(2,stream);
      RemotingUtils.WriteBoolean(h.SelectionContainsLocalItems,stream);
    }
    if (h.SelectionSupportsExport) {
      RemotingUtils.WriteFlexInt(3,stream);
      RemotingUtils.WriteBoolean(h.SelectionSupportsExport,stream);
    }
    if (h.SelectionSupportsAddToLibrary) {
      RemotingUtils.WriteFlexInt(4,stream);
      RemotingUtils.WriteBoolean(h.SelectionSupportsAddToLibrary,stream);
    }
    // Any non-zero count is written, negative ones included; zero is left to the default.
    if (h.SelectionAddableListenLaterItemsCount != (int)0L) {
      RemotingUtils.WriteFlexInt(5,stream);
      RemotingUtils.WriteInteger(h.SelectionAddableListenLaterItemsCount,stream);
    }
    if (h.SelectionRemovableListenLaterItemsCount != (int)0L) {
      RemotingUtils.WriteFlexInt(6,stream);
      RemotingUtils.WriteInteger(h.SelectionRemovableListenLaterItemsCount,stream);
    }
    if (h.SelectionEditableCount != (int)0L) {
      RemotingUtils.WriteFlexInt(7,stream);
      RemotingUtils.WriteInteger(h.SelectionEditableCount,stream);
    }
    if (h.SelectionExportableCount != (int)0L) {
      RemotingUtils.WriteFlexInt(8,stream);
      RemotingUtils.WriteInteger(h.SelectionExportableCount,stream);
    }
    if (h.SelectionIsFavoriteCount != (int)0L) {
      RemotingUtils.WriteFlexInt(9,stream);
      RemotingUtils.WriteInteger(h.SelectionIsFavoriteCount,stream);
    }
    if (h.SelectionIsBannedCount != (int)0L) {
      RemotingUtils.WriteFlexInt(10,stream);
      RemotingUtils.WriteInteger(h.SelectionIsBannedCount,stream);
    }
    if (h.SelectionIsHiddenCount != (int)0L) {
      RemotingUtils.WriteFlexInt(11,stream);
      RemotingUtils.WriteInteger(h.SelectionIsHiddenCount,stream);
    }
    if (h.SelectionNotIsHiddenCount != (int)0L) {
      RemotingUtils.WriteFlexInt(12,stream);
      RemotingUtils.WriteInteger(h.SelectionNotIsHiddenCount,stream);
    }
    if (h.SelectionIsIdentifiedCount != (int)0L) {
      RemotingUtils.WriteFlexInt(13,stream);
      RemotingUtils.WriteInteger(h.SelectionIsIdentifiedCount,stream);
    }
    if (h.SelectionTags != null) {
      RemotingUtils.WriteFlexInt(14,stream);
      // Reference-typed fields are encoded through the context rather than RemotingUtils, and only
      // when non-null.
      _cx.PutObject((object)h.SelectionTags,stream,false);
    }
    if (h.Count != (int)0L) {
      RemotingUtils.WriteFlexInt(15,stream);
      RemotingUtils.WriteInteger(h.Count,stream);
    }
    if (h.SelectedCount != (int)0L) {
      RemotingUtils.WriteFlexInt(16,stream);
      RemotingUtils.WriteInteger(h.SelectedCount,stream);
    }
    if (h.Sections != null) {
      RemotingUtils.WriteFlexInt(17,stream);
      _cx.PutObject((object)h.Sections,stream,false);
    }
    // Terminator tag marking the end of the field list.
    RemotingUtils.WriteFlexInt(0,stream);
  }
  /// <summary>
  /// Each Bind adds the handlers again, so binding the same object twice without an Unbind in
  /// between would forward every event twice.
  /// </summary>
  public void Bind (object obj)
  {
    var h = (Zalsabex.Broker.Api.VirtualAlbumLiteQuery)obj;
    h.Page += ev_Page;
    h.DataChanged += ev_DataChanged;
  }
  public void Unbind (object obj)
  {
    var h = (Zalsabex.Broker.Api.VirtualAlbumLiteQuery)obj;
    h.Page -= ev_Page;
    h.DataChanged -= ev_DataChanged;
  }
  /// <summary>
  /// Sends event id 174 with arg1 as its source. The payload is the page number followed by a
  /// length-prefixed block that holds the element count and then each element. The encoding runs
  /// inside the lambda passed to DispatchEvent, not in the caller's thread of control.
  /// </summary>
  public void ev_Page(VirtualQuery<AlbumLite, AlbumBase> arg1, int arg2, IList<VirtualQueryElement<AlbumLite>> arg3)
  {
    _cx.DispatchEvent(()=>{using(MemoryStream stream=new MemoryStream()) {
        RemotingUtils.WriteInteger( arg2, stream );
        // The position returned here is handed to EndLengthPrefix once all elements are written,
        // so the block's length is recorded after its size is known.
        var prefixpos=RemotingUtils.BeginLengthPrefix(stream);
    RemotingUtils.WriteInteger(arg3.Count,stream);
    foreach(var x in arg3)
    {
      _cx.PutObject((object)x,stream,false);
    }
        RemotingUtils.EndLengthPrefix(stream,prefixpos);
        _cx.NotifyEvent((object)arg1,174,stream.ToArray());
      }
    });
  }
  /// <summary>
  /// Sends event id 176 with obj as its source and an empty payload.
  /// </summary>
  public void ev_DataChanged(VirtualQuery<AlbumLite, AlbumBase> obj)
  {
    _cx.DispatchEvent(()=>{
      _cx.NotifyEvent((object)obj,176,RemotingUtils.EmptyBytes);
    });
  }
  /// <summary>
  /// Clamps a count read from the wire to the bytes left after pos and to no less than zero, and
  /// uses the result only as an initial list capacity. For example, a count of 1,000,000 with 40
  /// bytes left gives 40, and a count of -3 gives 0.
  /// </summary>
  private static int ListCapacity(int count, byte[] r, int pos)
  {
    return Math.Max(0, Math.Min(count, r.Length - pos));
  }
  /// <summary>
  /// Arguments are read from r starting at pos in the order each case expects. On success cb_result
  /// receives the encoded return value, or empty bytes for methods without one; on failure it
  /// receives a Result built from the failed result.
  /// </summary>
  public void Call (object obj,int methodid,byte[]r,ref int pos,ResultCallback<byte[]> cb_result)
  {
    var h = (Zalsabex.Broker.Api.VirtualAlbumLiteQuery)obj;
    switch(methodid)
    {
      // Takes one integer argument, the page number.
      case 945/*RetainPage*/:
        int page = RemotingUtils.ReadInteger(r,ref pos);
        h.RetainPage(page,(Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 946/*ReleasePage*/:
        int page1 = RemotingUtils.ReadInteger(r,ref pos);
        h.ReleasePage(page1,(Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 947/*GetSelected*/:
        // On success the list is encoded like the ev_Page block: a length prefix, then the count,
        // then each item through the context.
        h.GetSelected((Result<IList<AlbumBase>> result)=>{
          if(result.IsSuccess) {
            using(MemoryStream stream4=new MemoryStream()) {
              var prefixpos=RemotingUtils.BeginLengthPrefix(stream4);
              RemotingUtils.WriteInteger(result.Value.Count,stream4);
              foreach(var x in result.Value )
              {
                _cx.PutObject((object)x,stream4,false);
              }
              RemotingUtils.EndLengthPrefix(stream4,prefixpos);
              cb_result(new Result<byte[]>(stream4.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 948/*SelectAll*/:
        h.SelectAll((Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 949/*SelectNone*/:
        h.SelectNone((Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 950/*Select*/:
        // A leading integer is read and discarded before the element count. GetObject results that
        // are null are left out, so the list passed on can be shorter than n.
        RemotingUtils.ReadInteger(r,ref pos);
        IEnumerable<VirtualQueryElement<AlbumLite>> elements;
        int n=RemotingUtils.ReadInteger(r,ref pos);
        var l=new List<VirtualQueryElement<AlbumLite>>(ListCapacity(n,r,pos));
        for(int i=0;i<n;i++)
        {
          var x = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r,ref pos);
          if(x!=null)l.Add(x);
        }
        elements=l;
        h.Select(elements,(Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 951/*Deselect*/:
        // Uses the same argument layout as Select: a discarded integer, a count, then that many
        // objects, with nulls dropped.
        RemotingUtils.ReadInteger(r,ref pos);
        IEnumerable<VirtualQueryElement<AlbumLite>> elements1;
        int n1=RemotingUtils.ReadInteger(r,ref pos);
        var l1=new List<VirtualQueryElement<AlbumLite>>(ListCapacity(n1,r,pos));
        for(int i1=0;i1<n1;i1++)
        {
          var x1 = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r,ref pos);
          if(x1!=null)l1.Add(x1);
        }
        elements1=l1;
        h.Deselect(elements1,(Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 952/*NumericIndexOf*/:
        // Takes one integer; the integer it produces is returned as a four-byte-style WriteInteger
        // value in a fresh stream.
        int numericIndex = RemotingUtils.ReadInteger(r,ref pos);
        h.NumericIndexOf(numericIndex,(Result<int> result)=>{
          if(result.IsSuccess) {
            using(MemoryStream stream14=new MemoryStream()) {
              RemotingUtils.WriteInteger(result.Value,stream14);
              cb_result(new Result<byte[]>(stream14.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 953/*AlphaIndexOf*/:
        string query = RemotingUtils.ReadString(r,ref pos);
        // The mode arrives as an integer and is cast to AlphaIndexOfMode after the string argument
        // is read.
        AlphaIndexOfMode mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r,ref pos);
        h.AlphaIndexOf(query,mode,(Result<int> result)=>{
          if(result.IsSuccess) {
            using(MemoryStream stream18=new MemoryStream()) {
              RemotingUtils.WriteInteger(result.Value,stream18);
              cb_result(new Result<byte[]>(stream18.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 954/*AlphaNavNextChars*/:
        // Decodes a list of character lists. The outer list is a discarded integer and a count;
        // each inner list is again a discarded integer, a count and that many characters read with
        // ReadChar.
        RemotingUtils.ReadInteger(r,ref pos);
        IList<IList<char>> query1=null;
        int n2=RemotingUtils.ReadInteger(r,ref pos);
        query1=new List<IList<char>>(ListCapacity(n2,r,pos));
        for(int i2=0;i2<n2;i2++)
        {
          RemotingUtils.ReadInteger(r,ref pos);
          IList<char> e;
          int n3=RemotingUtils.ReadInteger(r,ref pos);
          e=new List<char>(ListCapacity(n3,r,pos));
          for(int i3=0;i3<n3;i3++)
          {
            char x2=RemotingUtils.ReadChar(r,ref pos);
            e.Add(x2);
          }
          query1.Add(e);
        }
        // On success the histogram items are encoded as a length-prefixed block with their count
        // followed by each item through the context.
        h.AlphaNavNextChars(query1,(Result<IList<HistogramItem<char>>> result)=>{
          if(result.IsSuccess) {
            using(MemoryStream stream23=new MemoryStream()) {
              var prefixpos=RemotingUtils.BeginLengthPrefix(stream23);
              RemotingUtils.WriteInteger(result.Value.Count,stream23);
              foreach(var x in result.Value )
              {
                _cx.PutObject((object)x,stream23,false);
              }
              RemotingUtils.EndLengthPrefix(stream23,prefixpos);
              cb_result(new Result<byte[]>(stream23.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 955/*AlphaNavIndexOf*/:
        // Uses the same nested character-list layout as AlphaNavNextChars.
        RemotingUtils.ReadInteger(r,ref pos);
        IList<IList<char>> path=null;
        int n4=RemotingUtils.ReadInteger(r,ref pos);
        path=new List<IList<char>>(ListCapacity(n4,r,pos));
        for(int i4=0;i4<n4;i4++)
        {
          RemotingUtils.ReadInteger(r,ref pos);
          IList<char> e1;
          int n5=RemotingUtils.ReadInteger(r,ref pos);
          e1=new List<char>(ListCapacity(n5,r,pos));
          for(int i5=0;i5<n5;i5++)
          {
            char x3=RemotingUtils.ReadChar(r,ref pos);
            e1.Add(x3);
          }
          path.Add(e1);
        }
        h.AlphaNavIndexOf(path,(Result<int> result)=>{
          if(result.IsSuccess) {
            using(MemoryStream stream33=new MemoryStream()) {
              RemotingUtils.WriteInteger(result.Value,stream33);
              cb_result(new Result<byte[]>(stream33.ToArray()));
            }
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 956/*SelectToggle*/:
        // The element is decoded through the context first, then the boolean follows it in the
        // buffer.
        VirtualQueryElement<AlbumLite> element=(VirtualQueryElement<AlbumLite>)_cx.GetObject(r,ref pos);
        bool selected = RemotingUtils.ReadBoolean(r,ref pos);
        h.SelectToggle(element,selected,(Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 957/*SelectRange*/:
        // Two elements are read in order, the range's first end and then its second, before the
        // boolean.
        VirtualQueryElement<AlbumLite> element1=(VirtualQueryElement<AlbumLite>)_cx.GetObject(r,ref pos);
        VirtualQueryElement<AlbumLite> element2=(VirtualQueryElement<AlbumLite>)_cx.GetObject(r,ref pos);
        bool selected1 = RemotingUtils.ReadBoolean(r,ref pos);
        h.SelectRange(element1,element2,selected1,(Result result)=>{
          if(result.IsSuccess) {
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      // Calls Dispose and returns without invoking cb_result.
      case 958/*Dispose*/:
        h.Dispose();
        break;
      default:
        // Any method id outside 945 to 958 ends here and throws.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
