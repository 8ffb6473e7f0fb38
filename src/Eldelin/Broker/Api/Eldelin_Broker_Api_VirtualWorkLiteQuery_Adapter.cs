//AUTO-GENERATED FILE, DO NOT HAND EDIT!

namespace Eldelin.Broker.Api
{
	#pragma warning disable 0109

	/// <summary>
	/// Bridges a VirtualWorkLiteQuery and the remoting layer. Create builds client proxies,
	/// Serialize writes the query's state, Bind and Unbind attach and detach event forwarding, and
	/// Call dispatches incoming method requests by numeric id. All wire work goes through the
	/// shared IRemotingContext.
	/// </summary>
	public class Eldelin_Broker_Api_VirtualWorkLiteQuery_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		/// <summary>
		/// Shared remoting context that every method uses to write nested objects (PutObject), read
		/// them back (GetObject) and raise events (NotifyEvent).
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Eldelin_Broker_Api_VirtualWorkLiteQuery_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}

		/// <summary>
		/// Wraps the remote object id in a proxy bound to the same context, so calls made on the
		/// proxy go back through this adapter's remoting channel.
		/// </summary>
		public object Create(long oid)
		{
			return new Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy(_cx, oid);
		}

		/// <summary>
		/// Passes all decoding to the proxy. The caller's pos is passed by ref, so the proxy moves
		/// the shared read cursor forward past the properties it consumes.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			global::Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy obj2 = (global::Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy)obj;
			obj2.Populate(props, initial, r, ref pos);
		}

		/// <summary>
		/// Writes each property as a tag/value pair (tags 1 to 10) and skips any property still at
		/// its default of false, 0 or null, so a missing tag stands for that default. For example,
		/// with Count = 5 and everything else at default, the output is tag 8, integer 5, then tag
		/// 0.
		/// </summary>
		public void Serialize(object obj, System.IO.Stream stream)
		{
			global::Zalsabex.Broker.Api.VirtualWorkLiteQuery obj2 = (global::Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;

			if (obj2.SelectionContainsLibraryItems != false)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj2.SelectionContainsLibraryItems, stream);
			}

			if (obj2.SelectionSupportsExport != false)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(obj2.SelectionSupportsExport, stream);
			}

			if (obj2.SelectionEditableCount != 0)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj2.SelectionEditableCount, stream);
			}

			if (obj2.SelectionExportableCount != 0)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj2.SelectionExportableCount, stream);
			}

			if (obj2.SelectionIsFavoriteCount != 0)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj2.SelectionIsFavoriteCount, stream);
			}

			if (obj2.SelectionIsBannedCount != 0)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj2.SelectionIsBannedCount, stream);
			}

			// Reference-typed properties are written through the context rather than as plain
			// values, so the nested object is encoded by its own adapter.
			if (obj2.SelectionTags != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				_cx.PutObject(obj2.SelectionTags, stream, false);
			}

			if (obj2.Count != 0)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj2.Count, stream);
			}

			if (obj2.SelectedCount != 0)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(obj2.SelectedCount, stream);
			}

			if (obj2.Sections != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				_cx.PutObject(obj2.Sections, stream, false);
			}

			// Tag 0 is used by no property and is always written last, so it marks the end of the
			// field list even when every property was skipped.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}

		/// <summary>
		/// Subscribes this adapter's handlers so that Page and DataChanged raised on the real query
		/// are forwarded to the remote side. Each Bind needs a matching Unbind, or the query keeps
		/// a reference to this adapter.
		/// </summary>
		public void Bind(object obj)
		{
			global::Zalsabex.Broker.Api.VirtualWorkLiteQuery obj2 = (global::Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
			obj2.Page += ev_Page;
			obj2.DataChanged += ev_DataChanged;
		}

		/// <summary>
		/// Removes the same method-group handlers that Bind added. Because delegates from the same
		/// instance method and target compare equal, the subscription is undone.
		/// </summary>
		public void Unbind(object obj)
		{
			global::Zalsabex.Broker.Api.VirtualWorkLiteQuery obj2 = (global::Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
			obj2.Page -= ev_Page;
			obj2.DataChanged -= ev_DataChanged;
		}

		/// <summary>
		/// Encodes a page event as the page index, then a length-prefixed block holding the element
		/// count followed by each element. For page 2 with three elements, that is integer 2, the
		/// prefix, integer 3, then three objects. The bytes are sent as event 177 with the query as
		/// the source.
		/// </summary>
		public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> arg1, int arg2, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> arg3)
		{
			using (System.IO.MemoryStream memory_stream = new System.IO.MemoryStream())
			{
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg2, memory_stream);
					// BeginLengthPrefix returns the position of a placeholder, and EndLengthPrefix
					// later fills it with the size of everything written in between. The two calls
					// must bracket the count and the elements exactly.
					int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory_stream);
							Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg3.Count, memory_stream);
							foreach(var value in arg3)
							{
								_cx.PutObject(value, memory_stream, false);
							}
						Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory_stream, pos);
				_cx.NotifyEvent(arg1, 177, memory_stream.ToArray());
			}
		}
		/// <summary>
		/// This event has no arguments beyond the source query, so only the event id 179 and an
		/// empty payload are sent.
		/// </summary>
		public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase> obj)
		{
			_cx.NotifyEvent(obj, 179, Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes);
		}


		/// <summary>
		/// Reads the arguments for methodid from r, starting at pos and in wire order, then calls
		/// the matching query method. Every result arrives through cb_result as a byte array. On
		/// success that array is empty for commands and holds the encoded value for queries. On
		/// failure the failed result is wrapped and passed on in place of a payload.
		/// </summary>
		public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
		{
			global::Zalsabex.Broker.Api.VirtualWorkLiteQuery obj2 = (global::Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
			switch(methodid)
			{
				case 929:
				{
					int pageIndex = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					// The case returns right after starting the asynchronous call, and the reply
					// is produced only when the query invokes the lambda.
					obj2.RetainPage(pageIndex, result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							// Wraps the failed result so the caller gets the failure instead of an
							// empty success payload.
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 930:
				{
					int pageIndex = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					obj2.ReleasePage(pageIndex, result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 931:
				{
					// The selected elements are sent back with the same length-prefix, count and
					// elements layout that ev_Page uses.
					obj2.GetSelected(result =>
					{
						if (result.IsSuccess)
						{
							using (System.IO.MemoryStream memory_stream = new System.IO.MemoryStream()) 
							{
									int pos2 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory_stream);
									Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memory_stream);
									foreach(var value in result.Value)
									{
										_cx.PutObject(value, memory_stream, false);
									}
								Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory_stream, pos2);
								cb_result(new Base.Result<byte[]>(memory_stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 932:
				{
					obj2.SelectAll(result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 933:
				{
					obj2.SelectNone(result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 934:
				{
					// Arguments are read in the order page index, element count, then each element
					// through GetObject. Each read moves pos forward, so this order must match the
					// sender exactly. Only the decoded items are passed to Select.
					int pageIndex = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> items;
						int len0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
						items = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>();
						for(var z0 = 0; z0 < len0; z0++)
						{
			global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> item;
								item = (global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
							items.Add((global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)item);
						}
					obj2.Select(items, result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 935:
				{
					// Uses the same wire layout as the Select case, but the decoded items go to
					// Deselect.
					int pageIndex = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> items;
						int len0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
						items = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>();
						for(var z0 = 0; z0 < len0; z0++)
						{
			global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> item;
								item = (global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
							items.Add((global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)item);
						}
					obj2.Deselect(items, result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 936:
				{
					int wordIndex = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					// The integer result is written into a fresh stream and sent back as the whole
					// payload.
					obj2.NumericIndexOf(wordIndex, result =>
					{
						if (result.IsSuccess)
						{
							using (System.IO.MemoryStream memory_stream = new System.IO.MemoryStream()) 
							{
								Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, memory_stream);
								cb_result(new Base.Result<byte[]>(memory_stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 937:
				{
					string text = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
						// The mode is sent as an integer and cast straight to AlphaIndexOfMode, so
						// its numeric values must match on both ends.
						global::Zalsabex.Broker.Api.AlphaIndexOfMode mode = (global::Zalsabex.Broker.Api.AlphaIndexOfMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					obj2.AlphaIndexOf(text, mode, result =>
					{
						if (result.IsSuccess)
						{
							using (System.IO.MemoryStream memory_stream = new System.IO.MemoryStream()) 
							{
								Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, memory_stream);
								cb_result(new Base.Result<byte[]>(memory_stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 938:
				{
					// This leading integer is read only to move pos forward. The count that
					// follows is what sets the number of character sets.
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					System.Collections.Generic.IList<System.Collections.Generic.IList<char>> charSets;
						int len0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
						charSets = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>();
						for(var z0 = 0; z0 < len0; z0++)
						{
								// Each inner list also carries a leading integer that is skipped,
								// followed by its own count and then that many characters read
								// with ReadChar.
								Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			System.Collections.Generic.IList<char> item;
								int len1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
								item = new System.Collections.Generic.List<char>();
								for(var z1 = 0; z1 < len1; z1++)
								{
				char currTerm;
								currTerm = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
									item.Add(currTerm);
								}
							charSets.Add((System.Collections.Generic.IList<char>)item);
						}
					obj2.AlphaNavNextChars(charSets, result =>
					{
						if (result.IsSuccess)
						{
							using (System.IO.MemoryStream memory_stream = new System.IO.MemoryStream()) 
							{
									// The returned collection is encoded as a length-prefixed
									// block: count, then each element written through the context.
									int pos2 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memory_stream);
									Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memory_stream);
									foreach(var value in result.Value)
									{
										_cx.PutObject(value, memory_stream, false);
									}
								Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(memory_stream, pos2);
								cb_result(new Base.Result<byte[]>(memory_stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 939:
				{
					// Uses the same nested character-list layout as the AlphaNavNextChars case,
					// but returns a single integer instead of a collection.
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					System.Collections.Generic.IList<System.Collections.Generic.IList<char>> phoneticCharSets;
						int len0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
						phoneticCharSets = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>();
						for(var z0 = 0; z0 < len0; z0++)
						{
								Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			System.Collections.Generic.IList<char> item;
								int len1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); 
								item = new System.Collections.Generic.List<char>();
								for(var z1 = 0; z1 < len1; z1++)
								{
				char currTerm;
								currTerm = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
									item.Add(currTerm);
								}
							phoneticCharSets.Add((System.Collections.Generic.IList<char>)item);
						}
					obj2.AlphaNavIndexOf(phoneticCharSets, result =>
					{
						if (result.IsSuccess)
						{
							using (System.IO.MemoryStream memory_stream = new System.IO.MemoryStream()) 
							{
								Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, memory_stream);
								cb_result(new Base.Result<byte[]>(memory_stream.ToArray()));
							}
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 940:
				{
					global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> item;
						// Reads the element first and the flag second, and passes both to
						// SelectToggle.
						item = (global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
					bool value = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					obj2.SelectToggle(item, value, result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 941:
				{
					global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> start;
						// Reads the start and end elements in that order, then the flag, and
						// passes all three to SelectRange.
						start = (global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
					global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite> end;
						end = (global::Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
					bool value = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					obj2.SelectRange(start, end, value, result =>
					{
						if (result.IsSuccess)
						{
							cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
						}
						else
						{
							cb_result(new Base.Result<byte[]>(result));
						}
					});
					return;
				}
				case 942:
				{
					// Disposes the wrapped query right away and returns without calling cb_result,
					// so no reply payload is produced for this id.
					obj2.Dispose();
					return;
				}
				default: 
				{
					// Any id outside 929 to 942 ends the dispatch with an exception that names the
					// id.
					throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
				}
			}
		}
	}
}
