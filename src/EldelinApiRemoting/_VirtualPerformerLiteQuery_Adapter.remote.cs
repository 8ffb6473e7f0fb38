/*
 * Lets a VirtualPerformerLiteQuery be used across a remoting boundary through the ITypeAdapter
 * contract. Create and Populate build and fill client-side proxies, while Serialize writes the
 * query's state as tagged fields ending in a zero tag. Bind attaches handlers that encode Page and
 * DataChanged events and send them as numbered notifications, and Unbind detaches them. Call
 * decodes a numbered request from a byte buffer, runs the matching asynchronous query method and
 * encodes its outcome into the byte[] callback. Every step goes through the one IRemotingContext
 * given to the constructor.
 */
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.Broker;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;

public class Eldelin_Broker_Api_VirtualPerformerLiteQuery_Adapter
  : ITypeAdapter
{
  /// <summary>
  /// Shared by proxy creation, object encoding and decoding, and event notification, so all of them
  /// use the same remoting session.
  /// </summary>
  readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_VirtualPerformerLiteQuery_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// Returns a proxy bound to this context and the given object id; the proxy, not this adapter,
  /// holds the state afterwards.
  /// </summary>
  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy(_cx, oid);
  }

  /// <summary>
  /// Assumes obj came from Create; any other type makes the cast throw InvalidCastException.
  /// Reading starts at pos, and the proxy moves pos past what it consumed.
  /// </summary>
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var h = (Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy) obj;
    h.Populate(props, initial, r, ref pos);
  }

  /// <summary>
  /// Writes each field as a tag, then its value, in ascending tag order from 1 to 16, skipping any
  /// that are false, zero or null. For example, a query whose only non-default field is Count = 5
  /// writes tag 14, the integer 5 and then the closing tag 0.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    VirtualPerformerLiteQuery h = (VirtualPerformerLiteQuery) obj;
    if (h.SelectionContainsLibraryItems)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteBoolean(h.SelectionContainsLibraryItems, stream);
    }
    if (h.SelectionSupportsExport)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteBoolean(h.SelectionSupportsExport, stream);
    }
    if (h.SelectionSupportsComposerExport)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(h.SelectionSupportsComposerExport, stream);
    }
    if (h.SelectionAddableListenLaterItemsCount != 0)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteInteger(h.SelectionAddableListenLaterItemsCount, stream);
    }
    if (h.SelectionRemovableListenLaterItemsCount != 0)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteInteger(h.SelectionRemovableListenLaterItemsCount, stream);
    }
    if (h.SelectionEditableCount != 0)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteInteger(h.SelectionEditableCount, stream);
    }
    if (h.SelectionExportableCount != 0)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteInteger(h.SelectionExportableCount, stream);
    }
    if (h.SelectionComposerExportableCount != 0)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteInteger(h.SelectionComposerExportableCount, stream);
    }
    if (h.SelectionIsFavoriteCount != 0)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteInteger(h.SelectionIsFavoriteCount, stream);
    }
    if (h.SelectionIsBannedCount != 0)
    {
      RemotingUtils.WriteFlexInt(10, stream);
      RemotingUtils.WriteInteger(h.SelectionIsBannedCount, stream);
    }
    if (h.SelectionIsIdentifiedCount != 0)
    {
      RemotingUtils.WriteFlexInt(11, stream);
      RemotingUtils.WriteInteger(h.SelectionIsIdentifiedCount, stream);
    }
    if (h.SelectionPerformerTags != null)
    {
      RemotingUtils.WriteFlexInt(12, stream);
      _cx.PutObject(h.SelectionPerformerTags, stream, false);
    }
    if (h.SelectionComposerTags != null)
    {
      RemotingUtils.WriteFlexInt(13, stream);
      _cx.PutObject(h.SelectionComposerTags, stream, false);
    }
    if (h.Count != 0)
    {
      RemotingUtils.WriteFlexInt(14, stream);
      RemotingUtils.WriteInteger(h.Count, stream);
    }
    if (h.SelectedCount != 0)
    {
      RemotingUtils.WriteFlexInt(15, stream);
      RemotingUtils.WriteInteger(h.SelectedCount, stream);
    }
    if (h.Sections != null)
    {
      RemotingUtils.WriteFlexInt(16, stream);
      _cx.PutObject(h.Sections, stream, false);
    }
    // Tag 0 closes the field list and is written even when every field was skipped.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Handlers are converted from method groups on this instance, so Unbind's -= removes these same
  /// delegates, since delegates are equal when their target and method match.
  /// </summary>
  public void Bind(object obj)
  {
    VirtualPerformerLiteQuery h = (VirtualPerformerLiteQuery) obj;
    h.Page += ev_Page;
    h.DataChanged += ev_DataChanged;
  }

  public void Unbind(object obj)
  {
    VirtualPerformerLiteQuery h = (VirtualPerformerLiteQuery) obj;
    h.Page -= ev_Page;
    h.DataChanged -= ev_DataChanged;
  }

  /// <summary>
  /// The payload holds the page index, then a length-prefixed block with the element count followed
  /// by each element, sent as event 180 on behalf of the query that raised it.
  /// </summary>
  public void ev_Page(VirtualQuery<PerformerLite, PerformerBase> arg1, System.Int32 arg2, IList<VirtualQueryElement<PerformerLite>> arg3)
  {
    using (MemoryStream m = new MemoryStream())
    {
      RemotingUtils.WriteInteger(arg2, m);
      // BeginLengthPrefix returns a marker that EndLengthPrefix uses once the block is written, so
      // both calls must wrap exactly the count and the elements.
      var p = RemotingUtils.BeginLengthPrefix(m);
      RemotingUtils.WriteInteger(arg3.Count, m);
      foreach (var item in arg3)
      {
        _cx.PutObject(item, m, false);
      }
      RemotingUtils.EndLengthPrefix(m, p);
      _cx.NotifyEvent((object) arg1, 180, m.ToArray());
    }
  }

  /// <summary>
  /// Event 182 carries no payload, so only the id and the source query reach the other side.
  /// </summary>
  public void ev_DataChanged(VirtualQuery<PerformerLite, PerformerBase> obj)
  {
    _cx.NotifyEvent(obj, 182, RemotingUtils.EmptyBytes);
  }

  /// <summary>
  /// Arguments are read from r in the order the sender wrote them, with pos advancing after each
  /// read, so reordering the reads would misread every later one. Every branch that calls a query
  /// method answers through cb_result from that method's callback, not on return.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    VirtualPerformerLiteQuery h = (VirtualPerformerLiteQuery) obj;
    switch(methodid)
    {
      case 943:
      {
        var arg1 = RemotingUtils.ReadInteger(r, ref pos);
        h.RetainPage(arg1, result =>
        {
          // On success there is no return value, so an empty byte array reports completion. On
          // failure the byte[] result is built from the failed result and no value is encoded.
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 944:
      {
        var arg1 = RemotingUtils.ReadInteger(r, ref pos);
        h.ReleasePage(arg1, result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 945:
      {
        h.GetSelected(result =>
        {
          if (result.IsSuccess)
          {
            // The selected elements are encoded in the same layout as a Page event: a length
            // prefix, the count, then each object.
            using (MemoryStream m = new MemoryStream())
            {
              var p = RemotingUtils.BeginLengthPrefix(m);
              RemotingUtils.WriteInteger(result.Value.Count, m);
              foreach (var item in result.Value)
              {
                _cx.PutObject(item, m, false);
              }
              RemotingUtils.EndLengthPrefix(m, p);
              cb_result(new Base.Result<byte[]>(m.ToArray()));
            }
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 946:
      {
        h.SelectAll(result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 947:
      {
        h.SelectNone(result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 948:
      {
        // Reading this integer moves pos past the value placed before the element count, so the
        // count itself is read from the right position.
        var x = RemotingUtils.ReadInteger(r, ref pos);
        IEnumerable<VirtualQueryElement<PerformerLite>> arg1;
        {
          // The count sets the list's initial capacity, so it is bounded by the bytes left after
          // it before any allocation happens.
          var z = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
          var y = new List<VirtualQueryElement<PerformerLite>>(z);
          for (var i = 0; i < z; i++)
          {
            // Each element is decoded by the context and cast, so a decoded object of another type
            // throws InvalidCastException.
            var t = (VirtualQueryElement<PerformerLite>) _cx.GetObject(r, ref pos);
            y.Add(t);
          }
          arg1 = y;
        }
        h.Select(arg1, result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 949:
      {
        // Same layout as the Select branch: a leading integer, a checked count, then that many
        // context-encoded elements.
        var x = RemotingUtils.ReadInteger(r, ref pos);
        IEnumerable<VirtualQueryElement<PerformerLite>> arg1;
        {
          var z = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
          var y = new List<VirtualQueryElement<PerformerLite>>(z);
          for (var i = 0; i < z; i++)
          {
            var t = (VirtualQueryElement<PerformerLite>) _cx.GetObject(r, ref pos);
            y.Add(t);
          }
          arg1 = y;
        }
        h.Deselect(arg1, result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 950:
      {
        var arg1 = RemotingUtils.ReadInteger(r, ref pos);
        h.NumericIndexOf(arg1, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream m = new MemoryStream())
            {
              RemotingUtils.WriteInteger(result.Value, m);
              cb_result(new Base.Result<byte[]>(m.ToArray()));
            }
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 951:
      {
        var arg1 = RemotingUtils.ReadString(r, ref pos);
        // The cast accepts any integer, whether or not it names a defined AlphaIndexOfMode member.
        var arg2 = (AlphaIndexOfMode) RemotingUtils.ReadInteger(r, ref pos);
        h.AlphaIndexOf(arg1, arg2, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream m = new MemoryStream())
            {
              RemotingUtils.WriteInteger(result.Value, m);
              cb_result(new Base.Result<byte[]>(m.ToArray()));
            }
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 952:
      {
        // Decodes a list of char lists. Both the outer list and each inner list have their own
        // leading integer and a count that is checked against the bytes left at that point.
        var x = RemotingUtils.ReadInteger(r, ref pos);
        IList<IList<char>> arg1;
        {
          var id = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
          arg1 = new List<IList<char>>(id);
          for (var i = 0; i < id; i++)
          {
            var x1 = RemotingUtils.ReadInteger(r, ref pos);
            IList<char> id1;
            {
              // The inner count is checked against the position after the outer reads, so the
              // bound shrinks as decoding goes on.
              var v1 = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
              id1 = new List<char>(v1);
              for (var j = 0; j < v1; j++)
              {
                var k = RemotingUtils.ReadChar(r, ref pos);
                id1.Add(k);
              }
            }
            arg1.Add(id1);
          }
        }
        h.AlphaNavNextChars(arg1, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream m = new MemoryStream())
            {
              // Each result item is written with PutObject inside a length-prefixed block that
              // starts with its count.
              var p = RemotingUtils.BeginLengthPrefix(m);
              RemotingUtils.WriteInteger(result.Value.Count, m);
              foreach (var item in result.Value)
              {
                _cx.PutObject(item, m, false);
              }
              RemotingUtils.EndLengthPrefix(m, p);
              cb_result(new Base.Result<byte[]>(m.ToArray()));
            }
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 953:
      {
        // Same nested char-list layout as the AlphaNavNextChars branch, but the result is a single
        // integer.
        var x = RemotingUtils.ReadInteger(r, ref pos);
        IList<IList<char>> arg1;
        {
          var id = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
          arg1 = new List<IList<char>>(id);
          for (var i = 0; i < id; i++)
          {
            var x1 = RemotingUtils.ReadInteger(r, ref pos);
            IList<char> id1;
            {
              var v1 = CheckedCount(RemotingUtils.ReadInteger(r, ref pos), r, pos);
              id1 = new List<char>(v1);
              for (var j = 0; j < v1; j++)
              {
                var k = RemotingUtils.ReadChar(r, ref pos);
                id1.Add(k);
              }
            }
            arg1.Add(id1);
          }
        }
        h.AlphaNavIndexOf(arg1, result =>
        {
          if (result.IsSuccess)
          {
            using (MemoryStream m = new MemoryStream())
            {
              RemotingUtils.WriteInteger(result.Value, m);
              cb_result(new Base.Result<byte[]>(m.ToArray()));
            }
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 954:
      {
        // Both arguments come from the buffer in order: a context-encoded element, then a boolean.
        var arg1 = (VirtualQueryElement<PerformerLite>) _cx.GetObject(r, ref pos);
        var arg2 = RemotingUtils.ReadBoolean(r, ref pos);
        h.SelectToggle(arg1, arg2, result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 955:
      {
        // Two elements are read, then a boolean, in that order, before SelectRange is called.
        var arg1 = (VirtualQueryElement<PerformerLite>) _cx.GetObject(r, ref pos);
        var arg2 = (VirtualQueryElement<PerformerLite>) _cx.GetObject(r, ref pos);
        var arg3 = RemotingUtils.ReadBoolean(r, ref pos);
        h.SelectRange(arg1, arg2, arg3, result =>
        {
          if (result.IsSuccess)
          {
            cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          }
          else
          {
            cb_result(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 956:
      {
        ((IDisposable) h).Dispose();
        break;
      }
      default:
      {
        // An id outside 943 to 956 throws instead of calling back, so the error reaches the caller
        // of Call.
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
      }
    }
  }

  /// <summary>
  /// Rejects a count that is negative or larger than the bytes left after pos, before it is used as
  /// a list capacity. For example, with r.Length 20 and pos 12 the most allowed is 8, so a count of
  /// 9 throws InvalidDataException.
  /// </summary>
  private static int CheckedCount(int count, byte[] r, int pos)
  {
    if (count < 0 || count > r.Length - pos)
    {
      throw new InvalidDataException("element count out of range: " + count);
    }
    return count;
  }
}
