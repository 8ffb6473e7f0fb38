/*
 * Connects one query type to the remote side of a broker: it creates proxies by object id, passes
 * incoming property data to those proxies, writes the live object's properties as tagged fields,
 * forwards its two events, and decodes incoming method calls. Create and Populate work with proxy
 * instances, while Serialize, Bind, Unbind, the event handlers and Call cast to the real query
 * type. All encoding goes through the shared context _cx and the RemotingUtils read and write
 * helpers. Every read advances the caller's pos, so the field order on both sides must match
 * exactly. Events reach the remote side only between Bind and Unbind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Remoting {
    /// <summary>
    /// This is an adapter for type Eldelin.Broker.Api.VirtualQuery<Eldelin.Broker.Api.HistoryPlay,Eldelin.Broker.Api.HistoryPlayBase>
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        
        /// <summary>
        /// The single context shared by every member here: it builds proxies, encodes and decodes
        /// nested objects through PutObject and GetObject, and delivers events through NotifyEvent.
        /// </summary>
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        
        public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
            this._cx = cx;
        }
        
        /// <summary>
        /// Caps the initial list capacity by the bytes left after pos, so a large or corrupt size
        /// read from the message cannot force a huge allocation; a negative size gives 0. Example:
        /// size 1000 with 40 bytes left gives capacity 40. The loops still read the full size, so
        /// this only limits preallocation.
        /// </summary>
        private static int ListCapacity(int size, byte[] r, int pos) {
            // This also covers pos past the end of r. Example: r.Length 10 and pos 12 make
            // r.Length - pos equal to -2, so the capacity is 0 whatever size says.
            return Math.Max(0, Math.Min(size, r.Length - pos));
        }
        
        public object Create(long oid) {
            // The proxy gets the same context as this adapter plus the object id. Populate later
            // expects objects made here.
            return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy(_cx, oid);
        }
        
        /// <summary>
        /// The cast requires obj to be this adapter's proxy type; any other object throws
        /// InvalidCastException. Reading, and moving pos forward, is left entirely to the proxy's
        /// own Populate.
        /// </summary>
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy __obj = ((Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___Proxy)(obj));
            __obj.Populate(props, initial, r, ref pos);
        }
        
        /// <summary>
        /// Tags go out through WriteFlexInt and the two counts through WriteInteger. Example: Count
        /// 50, SelectedCount 0 and Sections null write tag 1, the integer 50, then tag 0, and tag 2
        /// is never written.
        /// </summary>
        public void Serialize(object obj, System.IO.Stream stream) {
            Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> __obj = ((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)(obj));
            // Each property is written as a field tag then its value, and a property at its
            // default (zero count, null sections) is skipped entirely; the reader has to treat a
            // missing tag as the default.
            if ((__obj.Count != 0)) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(__obj.Count, stream);
            }
            // SelectedCount uses tag 2 and is skipped at 0, just like Count.
            if ((__obj.SelectedCount != 0)) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(__obj.SelectedCount, stream);
            }
            // Sections is encoded as a nested object by the context rather than inline, under tag
            // 3.
            if ((__obj.Sections != null)) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                _cx.PutObject(__obj.Sections, stream, false);
            }
            // Tag 0 ends the property list, so 0 can never be used as a property tag and this must
            // come after every property.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }
        
        /// <summary>
        /// The handlers are instance methods of this adapter, so the events keep this adapter alive
        /// for as long as the query holds them.
        /// </summary>
        public void Bind(object obj) {
            Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> __obj = ((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)(obj));
            // Bind and Unbind must subscribe and remove the same handlers, or events keep firing
            // to the remote side after the object is unbound.
            __obj.Page += ev_Page;
            __obj.DataChanged += ev_DataChanged;
        }
        
        public void Unbind(object obj) {
            Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> __obj = ((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)(obj));
            // Removing a method group only matches a delegate with the same target and method.
            // Unbind therefore has to run on the same adapter instance that ran Bind, or the
            // handlers stay attached.
            __obj.Page -= ev_Page;
            __obj.DataChanged -= ev_DataChanged;
        }
        
        /// <summary>
        /// Event payload is the page number followed by a length-prefixed element list. The prefix
        /// is opened before the count and closed after the last element, so the reader can skip the
        /// whole list without decoding it.
        /// </summary>
        public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> arg1, int arg2, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> arg3) {
            // The payload is built in a local MemoryStream and sent as one byte array, so nothing
            // is sent if encoding throws partway through.
            using (MemoryStream _event = new MemoryStream()) {
                // The page number sits outside the length prefix, so the prefix covers only the
                // count and the elements. Example: page 3 with two elements gives the integer 3,
                // the prefix, count 2, then two encoded objects.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg2, _event);
                int _lengthPrefixPos2 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(_event);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg3.Count, _event);
                foreach(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> _item2 in arg3) {
                    // Each element is encoded by the context, which in turn uses the element
                    // adapter's tag layout.
                    _cx.PutObject(_item2, _event, false);
                }
                // This has to run after the last element so the prefix records the full list
                // length.
                Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(_event, _lengthPrefixPos2);
                // 218 is the page event id and 220 the data-changed id; they must match what the
                // remote proxy expects for these events.
                _cx.NotifyEvent(arg1, 218, _event.ToArray());
            }
        }
        
        /// <summary>
        /// The handler's signature must match the DataChanged event so that Bind and Unbind can
        /// attach and remove it.
        /// </summary>
        public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> obj) {
            // Data-changed carries no arguments, so the shared empty byte array is sent instead of
            // building a stream.
            _cx.NotifyEvent(obj, 220, Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes);
        }
        
        /// <summary>
        /// Decodes the arguments for methodid from r, advancing pos, then runs the method. Most
        /// replies go through cb_result asynchronously from the method's own callback. Arguments
        /// must be read in exactly the order the caller wrote them.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase> __obj = ((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)(obj));
            // Ids 1153 to 1166 each map to one query method. Every case decodes its arguments from
            // r first and only then calls the method.
            switch (methodid) {
                case 1153:
                    // Retain Page
                    int index = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // On success the reply is an empty payload. On failure the failed result is
                    // wrapped so its error reaches the caller instead of a value.
                    __obj.RetainPage(index, delegate(Base.Result result) {
                                // The reply is sent from inside RetainPage's callback, so
                                // cb_result runs whenever that callback runs, not necessarily
                                // before Call returns.
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1154:
                    // Release Page
                    int index2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // This follows the same pattern as 1153: one integer argument and an empty
                    // reply on success.
                    __obj.ReleasePage(index2, delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1155:
                    // Get Selected
                    __obj.GetSelected(delegate(Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistoryPlayBase>> result) {
                                if (result.IsSuccess) {
                                    // The reply is encoded inside the callback, so encoding
                                    // happens only once GetSelected completes. ToArray copies the
                                    // bytes out before the stream is disposed.
                                    using (MemoryStream mem = new MemoryStream())
                                    {
                                        int _lengthPrefixPos3 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem);
                                        // An empty selection still produces a valid reply: the
                                        // prefix followed by count 0 and no elements.
                                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, mem);
                                        foreach(Zalsabex.Broker.Api.HistoryPlayBase _item3 in result.Value) {
                                            _cx.PutObject(_item3, mem, false);
                                        }
                                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(mem, _lengthPrefixPos3);
                                        cb_result(new Result<byte[]>(mem.ToArray()));
                                    }
                                }
                                else {
                                    // The failed result is passed through as it is, so no list
                                    // bytes are produced on failure.
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1156:
                    // Select All
                    __obj.SelectAll(delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1157:
                    // Select None
                    __obj.SelectNone(delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1158:
                    // Select
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // The count comes straight from the message and can be negative or larger than
                    // the data; only the preallocation below is capped.
                    int Item3_5_size = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // Example: a count of 3 with 100 bytes left after pos preallocates 3 slots,
                    // since the smaller value wins.
                    System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> Item3_5 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>(ListCapacity(Item3_5_size, r, pos));
                    // The loop runs Item3_5_size times whatever capacity was chosen. Each
                    // GetObject call advances pos, so a size larger than the data makes the read
                    // fail instead of silently stopping.
                    for (int Item3_5_i = 0; (Item3_5_i < Item3_5_size); Item3_5_i = (Item3_5_i + 1)) {
                        // GetObject returns object, and the cast throws InvalidCastException if
                        // the decoded value is some other type.
                        Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> Item3_5_item = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(_cx.GetObject(r, ref pos)));
                        Item3_5.Add(Item3_5_item);
                    }
                    // Select receives the whole decoded list at once, after every element has been
                    // read.
                    __obj.Select(Item3_5, delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1159:
                    // Deselect
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // Deselect decodes its list exactly like Select: a dropped integer, the count,
                    // then that many objects.
                    int Item3_6_size = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> Item3_6 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>(ListCapacity(Item3_6_size, r, pos));
                    for (int Item3_6_i = 0; (Item3_6_i < Item3_6_size); Item3_6_i = (Item3_6_i + 1)) {
                        Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> Item3_6_item = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(_cx.GetObject(r, ref pos)));
                        Item3_6.Add(Item3_6_item);
                    }
                    __obj.Deselect(Item3_6, delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1160:
                    // Numeric IndexOf
                    int value_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // The index argument is a plain integer, and a successful reply is one integer
                    // written with WriteInteger.
                    __obj.NumericIndexOf(value_1, delegate(Result<int> result) {
                                if (result.IsSuccess) {
                                    using (MemoryStream mem2 = new MemoryStream())
                                    {
                                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, mem2);
                                        cb_result(new Result<byte[]>(mem2.ToArray()));
                                    }
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1161:
                    // AlphaIndexOf
                    string value_2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    // The mode arrives as a plain integer and is cast to the enum without a range
                    // check, so any integer value gets through.
                    Zalsabex.Broker.Api.AlphaIndexOfMode value1 = ((Zalsabex.Broker.Api.AlphaIndexOfMode)(Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos)));
                    // The reply holds one integer, encoded the same way as for NumericIndexOf.
                    __obj.AlphaIndexOf(value_2, value1, delegate(Result<int> result) {
                                if (result.IsSuccess) {
                                    using (MemoryStream mem3 = new MemoryStream())
                                    {
                                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, mem3);
                                        cb_result(new Result<byte[]>(mem3.ToArray()));
                                    }
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1162:
                    // AlphaNavNextChars
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // This is a list of char lists, and each level has its own dropped integer and
                    // count. Example: inner lists "ab" and "c" arrive as a dropped integer, 2,
                    // then a dropped integer, 2, 'a', 'b', then a dropped integer, 1, 'c'.
                    int Item3_9_size = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    System.Collections.Generic.IList<System.Collections.Generic.IList<char>> Item3_9 = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>(ListCapacity(Item3_9_size, r, pos));
                    for (int Item3_i = 0; (Item3_i < Item3_9_size); Item3_i = (Item3_i + 1)) {
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        int Item3_item_size = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        // Each inner list's capacity is capped using the pos at that moment, so
                        // later lists see fewer remaining bytes.
                        System.Collections.Generic.IList<char> Item3_item = new System.Collections.Generic.List<char>(ListCapacity(Item3_item_size, r, pos));
                        for (int Item3_item_i = 0; (Item3_item_i < Item3_item_size); Item3_item_i = (Item3_item_i + 1)) {
                            // Chars are read one at a time with ReadChar, and each read advances
                            // pos.
                            char Item3_item_item = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                            Item3_item.Add(Item3_item_item);
                        }
                        Item3_9.Add(Item3_item);
                    }
                    // The reply is a list of histogram items encoded as nested objects through the
                    // context.
                    __obj.AlphaNavNextChars(Item3_9, delegate(Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>>> result) {
                                if (result.IsSuccess) {
                                    using (MemoryStream mem4 = new MemoryStream())
                                    {
                                        // The histogram result uses the same length-prefixed list
                                        // layout as the page event.
                                        int _lengthPrefixPos5 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(mem4);
                                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, mem4);
                                        foreach(Zalsabex.Broker.Api.HistogramItem<char> _item5 in result.Value) {
                                            _cx.PutObject(_item5, mem4, false);
                                        }
                                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(mem4, _lengthPrefixPos5);
                                        cb_result(new Result<byte[]>(mem4.ToArray()));
                                    }
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1163:
                    // AlphaNavIndexOf
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int Item3_11_size = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    System.Collections.Generic.IList<System.Collections.Generic.IList<char>> Item3_11 = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>(ListCapacity(Item3_11_size, r, pos));
                    // This decodes the arguments exactly like 1162, but the reply is a single
                    // integer rather than a list.
                    for (int Item3_i_1 = 0; (Item3_i_1 < Item3_11_size); Item3_i_1 = (Item3_i_1 + 1)) {
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        int Item3_item_size_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        System.Collections.Generic.IList<char> Item3_item_1 = new System.Collections.Generic.List<char>(ListCapacity(Item3_item_size_1, r, pos));
                        for (int Item3_item_i_1 = 0; (Item3_item_i_1 < Item3_item_size_1); Item3_item_i_1 = (Item3_item_i_1 + 1)) {
                            char Item3_item_item_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                            Item3_item_1.Add(Item3_item_item_1);
                        }
                        Item3_11.Add(Item3_item_1);
                    }
                    __obj.AlphaNavIndexOf(Item3_11, delegate(Result<int> result) {
                                if (result.IsSuccess) {
                                    using (MemoryStream mem5 = new MemoryStream())
                                    {
                                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, mem5);
                                        cb_result(new Result<byte[]>(mem5.ToArray()));
                                    }
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1164:
                    // Select Toggle
                    Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> item = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(_cx.GetObject(r, ref pos)));
                    bool isSelected = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    __obj.SelectToggle(item, isSelected, delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1165:
                    // Select Range
                    Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> begin = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(_cx.GetObject(r, ref pos)));
                    Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay> end = ((Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>)(_cx.GetObject(r, ref pos)));
                    bool isSelected_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    __obj.SelectRange(begin, end, isSelected_1, delegate(Base.Result result) {
                                if (result.IsSuccess) {
                                    cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                                }
                                else {
                                    cb_result(new Result<byte[]>(result));
                                }
                            });
                    break;
                case 1166:
                    // Dispose
                    ((System.IDisposable)__obj).Dispose();
                    break;
                default:
                    // An unrecognised method id is raised as an exception to the caller rather
                    // than reported through cb_result.
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
            }
        }
    }
}
