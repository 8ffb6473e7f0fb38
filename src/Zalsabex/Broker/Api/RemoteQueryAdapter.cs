/*
 * Bridges a Query<T> to the remoting context. Create and Populate hand decoding to
 * RemoteQueryProxy, and Serialize writes a query's count and elements. Bind and Unbind attach or
 * detach handlers that forward element additions and removals as events. Call decodes a numbered
 * remote method, runs the query's asynchronous operation and encodes its result through cb_result.
 * All element encoding goes through _cx.PutObject, and event and method numbers must agree with
 * the peer that decodes them.
 */
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalsabex.Broker.Api
{
	public class RemoteQueryAdapter<T, THREAD> : ITypeAdapter where T : class
	{
		private readonly IRemotingContext _cx;
		public RemoteQueryAdapter(IRemotingContext cx)
		{ _cx = cx; }
		public object Create(long oid)
		{ return new RemoteQueryProxy<T, THREAD>(_cx, oid); }
		public void Populate(PropertyMapping[] props, object obj, bool initial,
			byte[] r, ref int pos)
		{
			((RemoteQueryProxy<T, THREAD>)obj).Populate(props, initial, r, ref pos);
		}

		public void Serialize(object obj, Stream stream)
		{
			Query<T> q = (Query<T>)obj;
			int count = 0;
			// A nonzero count is written as tag 1 and the value, and tag 0 then ends the header;
			// for Count 3 the stream holds 1, 3, 0 and then three objects.
			if (q.Count != 0)
			{
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteInteger(count = q.Count, stream);
			}
			RemotingUtils.WriteFlexInt(0, stream);
			int icount = 0;
			foreach (T t in q)
			{
				_cx.PutObject(t, stream, false);
				icount++;
			}
			// Guards against enumeration yielding a different number of elements than Count
			// reported; for example, Count 0 with two enumerated items throws after both were
			// written.
			if (icount != count)
				throw new InvalidOperationException(String.Format("bad serialization of query: count {0} != icount {1}", count, icount));
		}

		public void Bind(object obj)
		{
			Query<T> q = (Query<T>)obj;
			q.ElementAdded += ev_ElementAdded;
			q.ElementRemoved += ev_ElementRemoved;
		}

		/// <summary>
		/// Removes the same handler instances Bind added, so it must be given the same query object
		/// to detach them.
		/// </summary>
		public void Unbind(object obj)
		{
			Query<T> q = (Query<T>)obj;
			q.ElementAdded -= ev_ElementAdded;
			q.ElementRemoved -= ev_ElementRemoved;
		}

		public void ev_ElementAdded(Query<T> arg1, T arg2)
		{
			// The element is encoded inside the delegate, at the time DispatchEvent runs it, and
			// sent under event id 10001; removals use 10002.
			_cx.DispatchEvent(delegate
			{
				using (MemoryStream s = new MemoryStream())
				{
					_cx.PutObject(arg2, s, false);
					_cx.NotifyEvent(arg1, 10001, s.ToArray());
				}
			});
		}

		public void ev_ElementRemoved(Query<T> arg1, T arg2)
		{
			_cx.DispatchEvent(delegate
			{
				using (MemoryStream s = new MemoryStream())
				{
					_cx.PutObject(arg2, s, false);
					_cx.NotifyEvent(arg1, 10002, s.ToArray());
				}
			});
		}

		/// <summary>
		/// Arguments are read from r in the order the caller wrote them. Each case then either
		/// calls cb_result once with the encoded value or wraps a failed result and passes it on.
		/// </summary>
		public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
		{
			Query<T> q = (Query<T>)obj;
			switch (methodid)
			{
				case 10001:
					{
						int pos_ = RemotingUtils.ReadInteger(r, ref pos);
						q.NumericIndexOf(pos_, delegate(Base.Result<int> result)
						{
							if (result.IsSuccess)
							{
								using (MemoryStream o = new MemoryStream())
								{
									RemotingUtils.WriteInteger(result.Value, o);
									cb_result(new Base.Result<byte[]>(o.ToArray()));
								}
								return;
							}
							cb_result(new Base.Result<byte[]>(result));
						});
						return;
					}
				case 10006:
					{
						// Decodes a list of character lists: an outer count, then for each list
						// its length and its characters, so 2, 1, 'a', 0 gives [['a'], []].
						int ctxtcnt = RemotingUtils.ReadInteger(r, ref pos);
						List<IList<char>> l = new List<IList<char>>();
						for (int i = 0; i < ctxtcnt; i++)
						{
							List<char> l2 = new List<char>();
							int l2cnt = RemotingUtils.ReadInteger(r, ref pos);
							for (int j = 0; j < l2cnt; j++)
							{
								char ch = RemotingUtils.ReadChar(r, ref pos);
								l2.Add(ch);
							}
							l.Add(l2);
						}
						q.AlphaNavNextChars(l, delegate(Base.Result<IList<HistogramItem<char>>> result)
						{
							if (result.IsSuccess)
							{
								using (MemoryStream o = new MemoryStream())
								{
									// The reply is the histogram length followed by each character
									// and its count.
									RemotingUtils.WriteInteger(result.Value.Count, o);
									foreach (HistogramItem<char> c in result.Value)
									{
										RemotingUtils.WriteChar(c.Value, o);
										RemotingUtils.WriteInteger(c.Count, o);
									}
									cb_result(new Base.Result<byte[]>(o.ToArray()));
								}
								return;
							}
							cb_result(new Base.Result<byte[]>(result));
						});
						return;
					}
				case 10005:
					{
						// Same argument layout as method 10006, but the reply is a single index.
						int ctxtcnt = RemotingUtils.ReadInteger(r, ref pos);
						List<IList<char>> l = new List<IList<char>>();
						for (int i = 0; i < ctxtcnt; i++)
						{
							List<char> l2 = new List<char>();
							int l2cnt = RemotingUtils.ReadInteger(r, ref pos);
							for (int j = 0; j < l2cnt; j++)
							{
								char ch = RemotingUtils.ReadChar(r, ref pos);
								l2.Add(ch);
							}
							l.Add(l2);
						}
						q.AlphaNavIndexOf(l, delegate(Base.Result<int> result)
						{
							if (result.IsSuccess)
							{
								using (MemoryStream o = new MemoryStream())
								{
									RemotingUtils.WriteInteger(result.Value, o);
									cb_result(new Base.Result<byte[]>(o.ToArray()));
								}
								return;
							}
							cb_result(new Base.Result<byte[]>(result));
						});
						return;
					}
				case 10002:
					{
						string prefix = RemotingUtils.ReadString(r, ref pos);
						AlphaIndexOfMode mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);
						q.AlphaIndexOf(prefix, mode, delegate(Base.Result<int> result)
						{
							if (result.IsSuccess)
							{
								using (MemoryStream o = new MemoryStream())
								{
									RemotingUtils.WriteInteger(result.Value, o);
									cb_result(new Base.Result<byte[]>(o.ToArray()));
								}
								return;
							}
							cb_result(new Base.Result<byte[]>(result));
						});
						return;
					}
				case 10003:
					// Dispose returns without calling cb_result, so this method sends no encoded
					// reply.
					q.Dispose();
					return;
				default:
					throw new RemotingException("unknown method id: " + methodid.ToString());
			}
		}
	}
}
