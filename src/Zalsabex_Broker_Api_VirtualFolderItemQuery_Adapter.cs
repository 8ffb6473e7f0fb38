/*
 * Connects a VirtualFolderItemQuery to the remoting layer. It creates proxies for object ids,
 * writes the query's state as tagged fields, and forwards the query's Page and DataChanged events
 * as encoded notifications. It also decodes numbered method calls into calls on the query. Each
 * call or event path builds a byte payload in a MemoryStream and passes it to the IRemotingContext
 * given at construction, through either a result callback or an event notification. Bind must run
 * before events are forwarded, and Unbind on the same object detaches them. Arguments are read by
 * advancing one shared position, so their order in the bytes matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;

public class Zalsabex_Broker_Api_VirtualFolderItemQuery_Adapter : ITypeAdapter
{
  /// <summary>
  /// Set once in the constructor. Every object reference in payloads goes through its PutObject or
  /// GetObject, and events go through its DispatchEvent and NotifyEvent.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Zalsabex_Broker_Api_VirtualFolderItemQuery_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// Populate casts to the proxy type, so it works only on objects made here.
  /// </summary>
  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy(_cx, oid);
  }

  /// <summary>
  /// Caps a list's initial capacity at the bytes left after pos, so a large or negative count read
  /// from the input reserves at most the buffer's remaining size. For example, count 1000 with a
  /// 50-byte array and pos 10 gives 40, and a count of -3 gives 0. Only the capacity is capped: the
  /// read loops still run count times.
  /// </summary>
  private static int BoundedCapacity(int count, byte[] r, int pos)
  {
    return Math.Max(0, Math.Min(count, r.Length - pos));
  }

  /// <summary>
  /// Hands decoding to the proxy, which reads from the array and moves pos past what it consumed.
  /// Any other object type makes the cast throw InvalidCastException.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var proxy = (Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy)obj;

    proxy.Populate(props, initial, r, ref pos);
  }

  /// <summary>
  /// Writes each non-default property as a flex-int tag followed by its value, then a 0 tag to end
  /// the record. Booleans are written only when true, integers only when non-zero and references
  /// only when non-null, so a reader must treat a missing tag as the default. For example, a query
  /// whose only set value is FileCount 5 yields tag 18, the integer 5, then tag 0.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    VirtualFolderItemQuery o = (VirtualFolderItemQuery)obj;

    if (o.SelectionContainsLibraryItems)
    {
      RemotingUtils.WriteFlexInt( 1, stream);
      RemotingUtils.WriteBoolean(o.SelectionContainsLibraryItems, stream);
    }

    if (o.SelectionContainsLocalItems)
    {
      RemotingUtils.WriteFlexInt( 2, stream);
      RemotingUtils.WriteBoolean(o.SelectionContainsLocalItems, stream);
    }

    if (o.SelectionSupportsExport)
    {
      RemotingUtils.WriteFlexInt( 3, stream);
      RemotingUtils.WriteBoolean(o.SelectionSupportsExport, stream);
    }

    if (o.SelectionSupportsAddToLibrary)
    {
      RemotingUtils.WriteFlexInt( 4, stream);
      RemotingUtils.WriteBoolean(o.SelectionSupportsAddToLibrary, stream);
    }

    if (o.SelectionEditableCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 5, stream);
      RemotingUtils.WriteInteger(o.SelectionEditableCount, stream);
    }

    if (o.SelectionExportableCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 6, stream);
      RemotingUtils.WriteInteger(o.SelectionExportableCount, stream);
    }

    if (o.SelectionIsFavoriteCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 7, stream);
      RemotingUtils.WriteInteger(o.SelectionIsFavoriteCount, stream);
    }

    if (o.SelectionIsBannedCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 8, stream);
      RemotingUtils.WriteInteger(o.SelectionIsBannedCount, stream);
    }

    if (o.SelectionIsHiddenCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 9, stream);
      RemotingUtils.WriteInteger(o.SelectionIsHiddenCount, stream);
    }

    if (o.SelectionNotIsHiddenCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 10, stream);
      RemotingUtils.WriteInteger(o.SelectionNotIsHiddenCount, stream);
    }

    if (o.SelectionIsPlayableCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 11, stream);
      RemotingUtils.WriteInteger(o.SelectionIsPlayableCount, stream);
    }

    if (o.SelectionIsIdentifiedCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 12, stream);
      RemotingUtils.WriteInteger(o.SelectionIsIdentifiedCount, stream);
    }

    // Unlike the scalar fields, this value is written by the context's PutObject rather than by
    // RemotingUtils, so its encoding is whatever the context produces for object references.
    if (o.SelectionTags != null)
    {
      RemotingUtils.WriteFlexInt( 13, stream);
      _cx.PutObject(o.SelectionTags, stream, false);
    }

    if (o.SelectionContainsTracks)
    {
      RemotingUtils.WriteFlexInt( 14, stream);
      RemotingUtils.WriteBoolean(o.SelectionContainsTracks, stream);
    }

    if (o.SelectionContainsFolders)
    {
      RemotingUtils.WriteFlexInt( 15, stream);
      RemotingUtils.WriteBoolean(o.SelectionContainsFolders, stream);
    }

    if (o.SelectionContainsSkippedFiles)
    {
      RemotingUtils.WriteFlexInt( 16, stream);
      RemotingUtils.WriteBoolean(o.SelectionContainsSkippedFiles, stream);
    }

    if (o.SelectionContainsAuxFiles)
    {
      RemotingUtils.WriteFlexInt( 17, stream);
      RemotingUtils.WriteBoolean(o.SelectionContainsAuxFiles, stream);
    }

    if (o.FileCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 18, stream);
      RemotingUtils.WriteInteger(o.FileCount, stream);
    }

    if (o.FolderCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 19, stream);
      RemotingUtils.WriteInteger(o.FolderCount, stream);
    }

    if (o.SelectedTrackCountRecursive != default(int))
    {
      RemotingUtils.WriteFlexInt( 20, stream);
      RemotingUtils.WriteInteger(o.SelectedTrackCountRecursive, stream);
    }

    // Tags 21 to 23 are read through the VirtualQuery<FolderItem, FolderItem> view of the object,
    // so the base type's Count, SelectedCount and Sections are the members written.
    if (((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Count != default(int))
    {
      RemotingUtils.WriteFlexInt( 21, stream);
      RemotingUtils.WriteInteger(((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Count, stream);
    }

    if (((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).SelectedCount != default(int))
    {
      RemotingUtils.WriteFlexInt( 22, stream);
      RemotingUtils.WriteInteger(((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).SelectedCount, stream);
    }

    if (((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Sections != null)
    {
      RemotingUtils.WriteFlexInt( 23, stream);
      _cx.PutObject(((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Sections, stream, false);
    }

    // The terminator is written even when no field was, so an all-default query serializes to just
    // this single tag.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Subscribes both handlers. From then on, each Page or DataChanged event raised by the query is
  /// forwarded through the context until Unbind runs.
  /// </summary>
  public void Bind(object obj)
  {
    VirtualFolderItemQuery o = (VirtualFolderItemQuery)obj;

    ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Page += ev_Page;
    ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).DataChanged += ev_DataChanged;
  }

  /// <summary>
  /// Delegates made from the same method on this same adapter instance compare equal, so these
  /// removals match what Bind added. Removing a handler that was never added leaves the event
  /// unchanged.
  /// </summary>
  public void Unbind(object obj)
  {
    VirtualFolderItemQuery o = (VirtualFolderItemQuery)obj;

    ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Page -= ev_Page;
    ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).DataChanged -= ev_DataChanged;
  }

  /// <summary>
  /// Encodes a Page event as the page number arg2, then a length-prefixed block holding the element
  /// count and each element. It then notifies with arg1 as the source and event id 171. The work
  /// runs inside the lambda given to DispatchEvent, so the payload reflects arg3 as it stands when
  /// that lambda runs.
  /// </summary>
  public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem> arg1, int arg2, IList<VirtualQueryElement<FolderItem>> arg3)
  {
    _cx.DispatchEvent(() =>
    {
      using (MemoryStream stream = new MemoryStream())
      {
        RemotingUtils.WriteInteger(arg2, stream);

        // The prefix covers only the count and the elements, not the page number already written.
        // EndLengthPrefix must later receive this same stream and the value returned here.
        var lenOffsetStream = RemotingUtils.BeginLengthPrefix(stream);

        RemotingUtils.WriteInteger(((ICollection<VirtualQueryElement<FolderItem>>)arg3).Count, stream);

        foreach (var element in arg3)
        {
          _cx.PutObject(element, stream, false);
        }

        RemotingUtils.EndLengthPrefix(stream, lenOffsetStream);

        _cx.NotifyEvent(arg1, 171, stream.ToArray());
      }
    });
  }

  /// <summary>
  /// DataChanged carries no data, so only the source, event id 173 and an empty payload are sent.
  /// </summary>
  public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem> obj)
  {
    _cx.DispatchEvent(() =>
    {
      _cx.NotifyEvent(obj, 173, RemotingUtils.EmptyBytes);
    });
  }

  /// <summary>
  /// Reads the arguments for methodid from the array starting at pos, in the order each method
  /// takes them, then calls the method and reports through cb_result. On success the result is
  /// encoded as empty bytes, a single integer, or a length-prefixed count plus elements, depending
  /// on the method. On failure the failed result is wrapped so its failure reaches the caller
  /// without any payload.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    VirtualFolderItemQuery o = (VirtualFolderItemQuery)obj;

    switch (methodid)
    {
      case 929: //Zalsabex.Broker.Api.VirtualFolderItemQuery:GetSelectedTracksRecursive
      
        o.GetSelectedTracksRecursive(result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              // Lists are returned as a length prefix around the count and the elements, each
              // written by PutObject. Every list result in this switch has this same shape.
              var lenOffsetStream = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);

              foreach (var element in result.Value)
              {
                _cx.PutObject(element, stream, false);
              }

              RemotingUtils.EndLengthPrefix(stream, lenOffsetStream);

              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            // Wrapping the failed result passes its failure into a byte result without encoding
            // any value.
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 930: //Zalsabex.Broker.Api.VirtualFolderItemQuery:GetTracksRecursive
      
        o.GetTracksRecursive(result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              var lenOffsetStream = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);

              foreach (var element in result.Value)
              {
                _cx.PutObject(element, stream, false);
              }

              RemotingUtils.EndLengthPrefix(stream, lenOffsetStream);

              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 931: //Zalsabex.Broker.Api.VirtualQuery:RetainPage(1)
      {
        // The page number is the only argument, and pos moves past it before RetainPage is called.
        var int_page = RemotingUtils.ReadInteger(r, ref pos); //page

        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).RetainPage(int_page, result =>
        {
          if (result.IsSuccess)
          {
            // A successful RetainPage has no value, so an empty payload signals completion.
            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      }
      case 932: //Zalsabex.Broker.Api.VirtualQuery:ReleasePage(1)
      {
        var int_page = RemotingUtils.ReadInteger(r, ref pos); //page

        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).ReleasePage(int_page, result =>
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
      case 933: //Zalsabex.Broker.Api.VirtualQuery:GetSelected
      
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).GetSelected(result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              var lenOffsetStream = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);

              foreach (var element in result.Value)
              {
                _cx.PutObject(element, stream, false);
              }

              RemotingUtils.EndLengthPrefix(stream, lenOffsetStream);

              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 934: //Zalsabex.Broker.Api.VirtualQuery:SelectAll
      
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).SelectAll(result =>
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
      case 935: //Zalsabex.Broker.Api.VirtualQuery:SelectNone
      
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).SelectNone(result =>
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
      case 936: //Zalsabex.Broker.Api.VirtualQuery:Select
      {
        // Select's arguments are a leading integer read only to advance pos, then a count, then
        // that many object references.
        int len_detail = RemotingUtils.ReadInteger(r, ref pos); 
        IEnumerable<VirtualQueryElement<FolderItem>> detail;

        var __item = RemotingUtils.ReadInteger(r, ref pos);
        var __result = new List<VirtualQueryElement<FolderItem>>(BoundedCapacity(__item, r, pos));

        for (var __n = 0; __n < __item; ++__n)
        {
          var _e = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos);

          // References that decode to null are dropped, so detail can hold fewer elements than the
          // count. For example, a count of 3 with one null gives a list of 2.
          if (_e != null)
            __result.Add(_e);
        }

        detail = __result;

        
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Select(detail, result =>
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
      case 937: //Zalsabex.Broker.Api.VirtualQuery:Deselect
      {
        int len_items = RemotingUtils.ReadInteger(r, ref pos); 
        IEnumerable<VirtualQueryElement<FolderItem>> items;

        var __item = RemotingUtils.ReadInteger(r, ref pos);
        var __result = new List<VirtualQueryElement<FolderItem>>(BoundedCapacity(__item, r, pos));

        for (var __n = 0; __n < __item; ++__n)
        {
          // Decoded the same way as Select: null references are skipped, so items may be shorter
          // than the count read.
          var _e = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos);

          if (_e != null)
            __result.Add(_e);
        }

        items = __result;

        
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).Deselect(items, result =>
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
      case 938: //Zalsabex.Broker.Api.VirtualQuery:NumericIndexOf(1)

        // The only argument is an integer, and the integer result is written back with no length
        // prefix.
        int int_idx = RemotingUtils.ReadInteger(r, ref pos); //idx

        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).NumericIndexOf(int_idx, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              RemotingUtils.WriteInteger(result.Value, stream);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 939: //Zalsabex.Broker.Api.VirtualQuery:AlphaIndexOf(2)

        var string_indexChars = RemotingUtils.ReadString(r, ref pos); //indexChars
        // The mode is read as an integer and cast to AlphaIndexOfMode. The cast does not check the
        // value, so integers that match no enum member are passed on unchanged.
        var enum_mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos); //mode

        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).AlphaIndexOf(string_indexChars, enum_mode, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              RemotingUtils.WriteInteger(result.Value, stream);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      case 940: //Zalsabex.Broker.Api.VirtualQuery:AlphaNavNextChars
      {
        // The outer list starts with an integer read only to advance pos, then a count. Each entry
        // then has another such integer, a character count and that many characters. For example,
        // count 2 with entries of 1 and 3 characters gives two inner lists of those sizes.
        var int_chars_length = RemotingUtils.ReadInteger(r, ref pos); 
        IList<IList<char>> chars;

        var __item = RemotingUtils.ReadInteger(r, ref pos);
        var __result = new List<IList<char>>(BoundedCapacity(__item, r, pos));

        for (var __n = 0; __n < __item; ++__n)
        {
          var __n_length = RemotingUtils.ReadInteger(r, ref pos); 

          IList<char> _e;

          var __charCount = RemotingUtils.ReadInteger(r, ref pos);
          // Inner capacity is capped in the same way as the outer list, using the position reached
          // so far.
          var __chars = new List<char>(BoundedCapacity(__charCount, r, pos));

          for (var __c = 0; __c < __charCount; ++__c)
          {
            char __value = RemotingUtils.ReadChar(r, ref pos);
            __chars.Add(__value);
          }

          _e = __chars;
          __result.Add(_e);
        }

        chars = __result;

        
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).AlphaNavNextChars(chars, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              var lenOffsetStream = RemotingUtils.BeginLengthPrefix(stream);
              RemotingUtils.WriteInteger(result.Value.Count, stream);

              foreach (var element in result.Value)
              {
                _cx.PutObject(element, stream, false);
              }

              RemotingUtils.EndLengthPrefix(stream, lenOffsetStream);

              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      }
      case 941: //Zalsabex.Broker.Api.VirtualQuery:AlphaNavIndexOf
      {
        // Decoded exactly like AlphaNavNextChars, but the result is a single integer rather than a
        // list.
        var int_indexChars_length = RemotingUtils.ReadInteger(r, ref pos); 
        IList<IList<char>> indexChars;

        var __item = RemotingUtils.ReadInteger(r, ref pos);
        var __result = new List<IList<char>>(BoundedCapacity(__item, r, pos));

        for (var __n = 0; __n < __item; ++__n)
        {
          var __n_length = RemotingUtils.ReadInteger(r, ref pos); 

          IList<char> _e;

          var __charCount = RemotingUtils.ReadInteger(r, ref pos);
          var __chars = new List<char>(BoundedCapacity(__charCount, r, pos));

          for (var __c = 0; __c < __charCount; ++__c)
          {
            char __value = RemotingUtils.ReadChar(r, ref pos);
            __chars.Add(__value);
          }

          _e = __chars;
          __result.Add(_e);
        }

        indexChars = __result;

        
        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).AlphaNavIndexOf(indexChars, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream stream = new MemoryStream())
            {
              RemotingUtils.WriteInteger(result.Value, stream);
              cb_result(new Result<byte[]>(stream.ToArray()));
            }
          }
          else
          {
            cb_result(new Result<byte[]>(result));
          }
        });
        break;
      }
      case 942: //Zalsabex.Broker.Api.VirtualQuery:SelectToggle
      {
        // The element reference comes first and the shift flag after it. Reading them in another
        // order would misread the argument bytes.
        var ref_detail = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos); //detail
        var bool_shift = RemotingUtils.ReadBoolean(r, ref pos); //shift

        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).SelectToggle(ref_detail, bool_shift, result =>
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
      case 943: //Zalsabex.Broker.Api.VirtualQuery:SelectRange(3)
      {
        // The start and end references are read in that order, before the shift flag.
        var ref_startDetail = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos); //startDetail
        var ref_endDetail = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos); //endDetail
        var bool_shift = RemotingUtils.ReadBoolean(r, ref pos); //shift

        ((Zalsabex.Broker.Api.VirtualQuery<FolderItem, FolderItem>)o).SelectRange(ref_startDetail, ref_endDetail, bool_shift, result =>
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
      // Dispose runs synchronously, and cb_result is not called in this branch.
      case 944: //System.IDisposable:Dispose
      
        ((IDisposable)o).Dispose();
        break;

      default:
        // Any method id not listed above ends in this exception instead of a result.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }
}
