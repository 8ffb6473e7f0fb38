/*
 * Adapts VirtualQuery<PlaylistItem, PlaylistItemBase> for remoting. Create and Populate hand
 * remote references to a proxy, and Serialize writes the query's counts and sections as tagged
 * properties. Bind and Unbind attach and detach handlers that forward the Page and DataChanged
 * events through the context as event ids 226 and 228. Call decodes the arguments of a numbered
 * method from the request buffer, advancing pos in the order they were written. It then invokes
 * the matching asynchronous method on the query and encodes its outcome into the byte result
 * passed to cb_result.
 */
namespace Eldelin.Broker.Api
{
  using global::System;
  using global::System.IO;
  using global::System.Collections.Generic;
  using global::Base;
  using global::Zalsabex.Broker.Api;
  using global::Zalsabex.Broker.Api.Remote;
  using global::Zalsabex.Broker.Remoting;

  public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___Adapter: Zalsabex.Broker.Remoting.ITypeAdapter
  {
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___Adapter (IRemotingContext cx)
    {
      _cx = cx;
    }

    public object Create(long oid)
    {
      return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___Proxy (_cx, oid);
    }

    /// <summary>
    /// obj must be a proxy from Create; the proxy reads its properties from r and moves pos past
    /// them.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
      Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___Proxy proxy = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___Proxy) obj;
      proxy.Populate (props, initial, r, ref pos);
    }

    /// <summary>
    /// Zero counts and a null Sections are skipped, so tags 1 to 3 appear only for non-default
    /// values, and tag 0 always ends the record. For example, Count 5, SelectedCount 0 and null
    /// Sections write tag 1, the integer 5, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
      VirtualQuery<PlaylistItem, PlaylistItemBase> serializee = (VirtualQuery<PlaylistItem, PlaylistItemBase>) obj;

      if (serializee.Count != 0) {
        RemotingUtils.WriteFlexInt (1, stream);
        RemotingUtils.WriteInteger (serializee.Count, stream);
      }

      if (serializee.SelectedCount != 0) {
        RemotingUtils.WriteFlexInt (2, stream);
        RemotingUtils.WriteInteger (serializee.SelectedCount, stream);
      }

      if (serializee.Sections != null) {
        RemotingUtils.WriteFlexInt (3, stream);
         _cx.PutObject (serializee.Sections, stream, false);
      }

      RemotingUtils.WriteFlexInt (0, stream); // end of properties
    }

    /// <summary>
    /// Without this call the query's Page and DataChanged events are never forwarded to the
    /// context.
    /// </summary>
    public void Bind(object obj)
    {
      VirtualQuery<PlaylistItem, PlaylistItemBase> datasource = (VirtualQuery<PlaylistItem, PlaylistItemBase>) obj;
      datasource.Page += new Action<VirtualQuery<PlaylistItem,PlaylistItemBase>,Int32,IList<VirtualQueryElement<PlaylistItem>>>(ev_Page);
      datasource.DataChanged += new Action<VirtualQuery<PlaylistItem,PlaylistItemBase>>(ev_DataChanged);
    }

    /// <summary>
    /// Removal works with new delegate instances because delegates compare by target and method, so
    /// it detaches the handlers added by Bind only when called on this same adapter instance.
    /// </summary>
    public void Unbind(object obj)
    {
      VirtualQuery<PlaylistItem, PlaylistItemBase> datasource = (VirtualQuery<PlaylistItem, PlaylistItemBase>) obj;
      datasource.Page -= new Action<VirtualQuery<PlaylistItem,PlaylistItemBase>,Int32,IList<VirtualQueryElement<PlaylistItem>>>(ev_Page);
      datasource.DataChanged -= new Action<VirtualQuery<PlaylistItem,PlaylistItemBase>>(ev_DataChanged);
    }

    /// <summary>
    /// The payload is the page number, then a length-prefixed block holding the element count and
    /// each element written through the context.
    /// </summary>
    public void ev_Page(VirtualQuery<PlaylistItem,PlaylistItemBase> arg1, Int32 arg2, IList<VirtualQueryElement<PlaylistItem>> arg3)
    {
      using (MemoryStream args = new MemoryStream ()) {
        RemotingUtils.WriteInteger (arg2, args);
        // The position returned here is passed to EndLengthPrefix after the list, so the two calls
        // bracket the count and all elements.
        int lengthPos = RemotingUtils.BeginLengthPrefix(args);
        RemotingUtils.WriteInteger (arg3.Count, args);
        foreach (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> arg in arg3){
           _cx.PutObject(arg, args, false);
        }
        RemotingUtils.EndLengthPrefix (args, lengthPos);

        _cx.NotifyEvent (arg1, 226, args.ToArray ());
      }
    }

    /// <summary>
    /// DataChanged carries no arguments, so event 228 is sent with the shared empty payload.
    /// </summary>
    public void ev_DataChanged(VirtualQuery<PlaylistItem,PlaylistItemBase> obj)
    {
      _cx.NotifyEvent (obj, 228, RemotingUtils.EmptyBytes);
    }

    /// <summary>
    /// Clamps a count read from the request to the range from zero to the bytes left in r. A large
    /// or negative count therefore cannot request a huge or invalid list capacity, and the list
    /// still grows if more elements arrive. For example, length 1000 with r.Length 50 and pos 20
    /// gives 30, and length -3 gives 0, which keeps the List constructor from throwing.
    /// </summary>
    private static int InitialCapacity(int length, byte[] r, int pos)
    {
      return Math.Max(0, Math.Min(length, r.Length - pos));
    }

    /// <summary>
    /// Each branch reads its arguments from r in the order the caller wrote them, because every
    /// Read call advances pos. Results come back through cb_result: an empty array for methods
    /// without a value, an encoded value otherwise, and a failed Result&lt;byte[]&gt; carrying the
    /// original failure when the query reports an error.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
      VirtualQuery<PlaylistItem,PlaylistItemBase> target = (VirtualQuery<PlaylistItem,PlaylistItemBase>) obj;

      switch (methodid) {
          // RetainPage, and ReleasePage under 1182, take only a page number and answer with an
          // empty payload on success.
          case 1181: {
            int page = RemotingUtils.ReadInteger (r, ref pos);

            target.RetainPage (page, delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          case 1182: {
            int page = RemotingUtils.ReadInteger (r, ref pos);

            target.ReleasePage (page, delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // The selected items are returned as a length-prefixed block holding the count and each
          // item written through the context, the same layout ev_Page uses for its list.
          case 1183: {
            target.GetSelected (delegate(Result<IList<PlaylistItemBase>> result) {
                if (result.IsSuccess) {
                  using(MemoryStream __args=new MemoryStream()) {
                    int lengthPos = RemotingUtils.BeginLengthPrefix(__args);
                    RemotingUtils.WriteInteger(result.Value.Count, __args);
                    foreach (PlaylistItemBase arg in result.Value){
                                          _cx.PutObject(arg, __args, false);
                    }
                    RemotingUtils.EndLengthPrefix(__args, lengthPos);cb_result(new Result<byte[]>(__args.ToArray()));
                  }
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // SelectAll, and SelectNone under 1185, take no arguments, so nothing is read from r.
          case 1184: {
            target.SelectAll (delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          case 1185: {
            target.SelectNone (delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // The element list arrives as a length prefix, then an element count, then each element
          // decoded by the context; Deselect under 1187 reads the same layout.
          case 1186: {
            int __current_object_length = RemotingUtils.ReadInteger(r, ref pos);
            IEnumerable<VirtualQueryElement<PlaylistItem>> elements;
            {
              int length = RemotingUtils.ReadInteger(r, ref pos);
              var list = new List<VirtualQueryElement<PlaylistItem>>(InitialCapacity(length, r, pos));
              // The loop runs once per declared element regardless of the clamped capacity, so a
              // short capacity only means the list grows while reading.
              for (int i = 0; i < length; ++i) {
                Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> element = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>)_cx.GetObject (r, ref pos);
                list.Add(element);
              }
              elements = list;
            }

            target.Select (elements, delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          case 1187: {
            int __current_object_length = RemotingUtils.ReadInteger(r, ref pos);
            IEnumerable<VirtualQueryElement<PlaylistItem>> elements;
            {
              int length = RemotingUtils.ReadInteger(r, ref pos);
              var list = new List<VirtualQueryElement<PlaylistItem>>(InitialCapacity(length, r, pos));
              for (int i = 0; i < length; ++i) {
                Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> element = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>)_cx.GetObject (r, ref pos);
                list.Add(element);
              }
              elements = list;
            }

            target.Deselect (elements, delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // The single integer result is written as the whole payload, with no length prefix.
          case 1188: {
            int item = RemotingUtils.ReadInteger (r, ref pos);

            target.NumericIndexOf (item, delegate(Result<int> result) {
                if (result.IsSuccess) {
                  using(MemoryStream __args=new MemoryStream()) {RemotingUtils.WriteInteger(result.Value, __args);cb_result(new Result<byte[]>(__args.ToArray()));}

                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          case 1189: {
            // The mode follows the string and is read as an integer cast straight to
            // AlphaIndexOfMode.
            string item = RemotingUtils.ReadString (r, ref pos);
            Zalsabex.Broker.Api.AlphaIndexOfMode mode=(Zalsabex.Broker.Api.AlphaIndexOfMode)RemotingUtils.ReadInteger(r,ref pos);

            target.AlphaIndexOf (item, mode, delegate(Result<int> result) {
                if (result.IsSuccess) {
                  using(MemoryStream __args=new MemoryStream()) {RemotingUtils.WriteInteger(result.Value, __args);cb_result(new Result<byte[]>(__args.ToArray()));}

                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // The stack is a list of char lists, and each level is framed as a length prefix
          // followed by a count. For example, [[a], [b, c]] reads the outer prefix and count 2,
          // then prefix, 1, a, then prefix, 2, b, c.
          case 1190: {
            int __current_object_length = RemotingUtils.ReadInteger(r, ref pos);
            IList<IList<char>> stack;
            {
              int length = RemotingUtils.ReadInteger(r, ref pos);
              stack=new List<IList<char>>(InitialCapacity(length, r, pos));
              for (int i = 0; i < length; ++i) {
                int __current_object_length2 = RemotingUtils.ReadInteger(r, ref pos);
                IList<char> list;
                {
                  int length2 = RemotingUtils.ReadInteger(r, ref pos);
                  list = new List<char>(InitialCapacity(length2, r, pos));
                  for (int j = 0; j < length2; ++j) {
                    Char element = RemotingUtils.ReadChar(r, ref pos);
                    list.Add(element);
                  }
                }
                stack.Add(list);
              }
            }

            // The histogram items are sent in the same length-prefixed layout of a count followed
            // by objects that GetSelected uses.
            target.AlphaNavNextChars (stack, delegate(Result<IList<HistogramItem<char>>> result) {
                if (result.IsSuccess) {
                  using(MemoryStream __args=new MemoryStream()) {
                    int lengthPos = RemotingUtils.BeginLengthPrefix(__args);
                    RemotingUtils.WriteInteger(result.Value.Count, __args);
                    foreach (Zalsabex.Broker.Api.HistogramItem<char> arg in result.Value){
                                          _cx.PutObject(arg, __args, false);
                    }
                    RemotingUtils.EndLengthPrefix(__args, lengthPos);cb_result(new Result<byte[]>(__args.ToArray()));
                  }
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // Reads the same nested stack layout as 1190 but returns a single integer index.
          case 1191: {
            int __current_object_length = RemotingUtils.ReadInteger(r, ref pos);
            IList<IList<char>> stack;
            {
              int length = RemotingUtils.ReadInteger(r, ref pos);
              stack=new List<IList<char>>(InitialCapacity(length, r, pos));
              for (int i = 0; i < length; ++i) {
                int __current_object_length2 = RemotingUtils.ReadInteger(r, ref pos);
                IList<char> list;
                {
                  int length2 = RemotingUtils.ReadInteger(r, ref pos);
                  list = new List<char>(InitialCapacity(length2, r, pos));
                  for (int j = 0; j < length2; ++j) {
                    Char element = RemotingUtils.ReadChar(r, ref pos);
                    list.Add(element);
                  }
                }
                stack.Add(list);
              }
            }

            target.AlphaNavIndexOf (stack, delegate(Result<int> result) {
                if (result.IsSuccess) {
                  using(MemoryStream __args=new MemoryStream()) {RemotingUtils.WriteInteger(result.Value, __args);cb_result(new Result<byte[]>(__args.ToArray()));}

                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // The element reference comes first and the select flag second; SelectRange under 1193
          // likewise reads start, then end, then the flag.
          case 1192: {
            VirtualQueryElement<PlaylistItem> element;
            element=(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>)_cx.GetObject(r,ref pos);
            bool select = RemotingUtils.ReadBoolean (r, ref pos);

            target.SelectToggle (element, select, delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          case 1193: {
            VirtualQueryElement<PlaylistItem> start;
            VirtualQueryElement<PlaylistItem> end;
            start=(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>)_cx.GetObject(r,ref pos);
            end=(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>)_cx.GetObject(r,ref pos);
            bool select = RemotingUtils.ReadBoolean (r, ref pos);

            target.SelectRange (start, end, select, delegate(Result result) {
                if (result.IsSuccess) {
                  cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                } else {
                  cb_result(new Result<byte[]>(result));
                }
            });

            break;
        }

          // Disposes the query directly; cb_result is not invoked for this id.
          case 1194: {
            ((IDisposable) target).Dispose ();
            break;
        }

        // Unknown ids throw, so the exception leaves Call rather than being reported through
        // cb_result.
        default:
           throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid.ToString()+"");
      }
    }
  }
}
