using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy : SharedObject<Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy, RemotingThread>, IReferenceTypeProxy, VirtualHistoryPlayQuery, VirtualQuery<HistoryPlay, HistoryPlayBase>, System.IDisposable
	{
		/// <summary>
		/// Remoting context that every call (CallMethod), object decode (GetObject) and object
		/// encode (PutObject) goes through; it is set once in the constructor and shared by copies
		/// made in Copy.
		/// </summary>
		private readonly IRemotingContext _cx;
		/// <summary>
		/// Identifier of the remote object, passed as the first argument of every CallMethod so the
		/// call is aimed at this particular query.
		/// </summary>
		private readonly long _oid;
		/// <summary>
		/// The backing fields below are written only by Reset and Populate; each is tied to one
		/// LocalId in Populate's switch (this one to 1, the next to 2, and so on down to 17 for
		/// sections), and each explicit property returns one of them through Read.
		/// </summary>
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslibraryitems;
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslocalitems;
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsexport;
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsaddtolibrary;
		private int _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioneditablecount;
		private int _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionexportablecount;
		private int _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisfavoritecount;
		private int _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisbannedcount;
		private int _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionishiddencount;
		private int _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionnotishiddencount;
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisalltidal;
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallqobuz;
		private bool _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallkkbox;
		/// <summary>
		/// Tag histogram object decoded through the context for LocalId 14; after Reset it holds
		/// its default until a record carries it again.
		/// </summary>
		private DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectiontags;
		/// <summary>
		/// Total and selected element counts (LocalIds 15 and 16) back the generic VirtualQuery
		/// side of the interface rather than the history-specific one.
		/// </summary>
		private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count;
		private int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount;
		/// <summary>
		/// Section list decoded through the context for LocalId 17, exposed as the generic Sections
		/// property.
		/// </summary>
		private DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections;
		
		/// <summary>
		/// Only code in the same assembly can create one; every backing field keeps its default
		/// until Populate fills it.
		/// </summary>
		internal Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}
		
		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the same context, object id and DataList
		/// references, and only the value-typed fields are duplicated.
		/// </summary>
		protected override Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy Copy()
		{
			var h = (Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy)MemberwiseClone();
			return h;
		}
		
		/// <summary>
		/// Exposes the context and object id to remoting code that sees this object only as
		/// IReferenceTypeProxy.
		/// </summary>
		IRemotingContext IReferenceTypeProxy.Context
		{
			get { return _cx; }
		}
		
		long IReferenceTypeProxy.ObjectId
		{
			get { return _oid; }
		}
		
		/// <summary>
		/// Sets every backing field back to its default; Populate calls this on updates so a
		/// property missing from the incoming record reads as the default instead of keeping an
		/// older value.
		/// </summary>
		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslibraryitems = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslocalitems = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsexport = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsaddtolibrary = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioneditablecount = default(int);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionexportablecount = default(int);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisfavoritecount = default(int);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisbannedcount = default(int);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionishiddencount = default(int);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionnotishiddencount = default(int);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisalltidal = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallqobuz = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallkkbox = default(bool);
			_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectiontags = default(DataList<HistogramItem<TagLite>>);
			_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count = default(int);
			_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount = default(int);
			_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections = default(DataList<VirtualQuerySection>);
		}
		
		/// <summary>
		/// Decodes one property record from r starting at pos and leaves pos just past it. The
		/// record is a run of flex-int keys, each an index into props whose LocalId picks the field
		/// and the reader; key 0 ends the run, so props[0] is never consulted. For example, if
		/// props[4].LocalId is 15, key 4 is followed by an integer that becomes Count.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// On an update, WriteBarrier(false) runs before Reset wipes the fields; the initial
			// fill skips both and writes straight over the defaults.
			if (!initial) {
				WriteBarrier(false);
				Reset();
			}
			int i;
			while (0 != (i = RemotingUtils.ReadFlexInt(r, ref pos))) {
				var p = props[i];
				switch (p.LocalId)
				{
				case 1:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslocalitems = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsaddtolibrary = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 8:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 9:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionishiddencount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 10:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionnotishiddencount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 11:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisalltidal = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 12:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallqobuz = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 13:
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallkkbox = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 14:
					// Object-valued properties are decoded by the context rather than read inline;
					// the cast throws InvalidCastException if the decoded object is of another
					// type.
					_backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectiontags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
					break;
				case 15:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 16:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 17:
					_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
					break;
				// A mapping with an unrecognized LocalId still has a value in the stream, so Skip
				// consumes those bytes; otherwise the next loop pass would read value bytes as a
				// key.
				default:
					p.Skip(r, ref pos);
					break;
				}
			}
			// Changed is raised only for updates and only after every field in the record has been
			// stored, so handlers see the whole new state; the initial fill raises nothing.
			if (!initial) {
				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent,(h)=>h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)this));
			}
		}
		
		/// <summary>
		/// Dispatches a server notification by event id, reading its arguments from r at pos. Any
		/// id other than 162 or 164 throws MissingEventException.
		/// </summary>
		void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			switch (eid)
			{
			case 162:// VirtualQuery<HistoryPlay>.Page
				{
					// Page payload: page number, then an integer that is read and dropped, then an
					// element count and that many elements, the same int-then-count-then-objects
					// layout that GetSelected reads from its reply.
					var arg_arg2 = RemotingUtils.ReadInteger(r, ref pos);
					RemotingUtils.ReadInteger(r, ref pos);
					var __tmp1 = RemotingUtils.ReadInteger(r, ref pos);
					// The count presizes the list; a count of 0 yields an empty list, which is
					// still handed to the handlers.
					var arg_arg3 = new System.Collections.Generic.List<VirtualQueryElement<HistoryPlay>>(__tmp1);
					for (int __j0=0;__j0<__tmp1;__j0++) {
						var __tmp0=(VirtualQueryElement<HistoryPlay>)_cx.GetObject(r, ref pos);
						arg_arg3.Add(__tmp0);
					}
					FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent,(h)=>h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)this, arg_arg2, arg_arg3));
				}
				break;
			// DataChanged carries no arguments, so nothing is read and pos is left where it was.
			case 164:// VirtualQuery<HistoryPlay>.DataChanged
				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent,(h)=>h((Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.HistoryPlay,Zalsabex.Broker.Api.HistoryPlayBase>)this));
				break;
			default:
				throw new MissingEventException("unknown event id: "+eid);
			}
		}
		
		/// <summary>
		/// The three explicit events below store handlers through AddHandler and RemoveHandler
		/// under the static keys declared at the end of the class, and are reachable only through
		/// the VirtualQuery interface.
		/// </summary>
		event System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>, int, System.Collections.Generic.IList<VirtualQueryElement<HistoryPlay>>> VirtualQuery<HistoryPlay, HistoryPlayBase>.Page
		{
			add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent,value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent,value); }
		}
		
		event System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>> VirtualQuery<HistoryPlay, HistoryPlayBase>.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent,value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent,value); }
		}
		
		event System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>> VirtualQuery<HistoryPlay, HistoryPlayBase>.DataChanged
		{
			add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent,value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent,value); }
		}
		
		/// <summary>
		/// Every command follows one pattern: Post a delegate that receives a ClientContext, encode
		/// arguments into a MemoryStream, send its bytes with CallMethod under a fixed method
		/// number (857 here, up through 870 for Dispose), and post the outcome to the callback on
		/// that ClientContext. With a null callback the call is still sent but its outcome is
		/// dropped.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.RetainPage(int pagen, Base.ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					RemotingUtils.WriteInteger(pagen, __outs);
					_cx.CallMethod(_oid, 857, __outs.ToArray(), delegate (Result<byte[]> result) {
						// new Result(result) keeps only success or failure from the reply; no
						// reply bytes are decoded for this command.
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Sends the page number under 858, the counterpart of RetainPage's 857.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.ReleasePage(int pagen, Base.ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					RemotingUtils.WriteInteger(pagen, __outs);
					_cx.CallMethod(_oid, 858, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Sends an empty argument block under 859 and decodes the reply as a list of
		/// HistoryPlayBase.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.GetSelected(ResultCallback<System.Collections.Generic.IList<HistoryPlayBase>> cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					_cx.CallMethod(_oid, 859, __outs.ToArray(), delegate (Result<byte[]> result) {
						// On success the reply is read from offset 0: one integer dropped, then
						// the element count, then each element decoded through the context. On
						// failure the failed result is wrapped in the list-typed Result so the
						// callback sees the error instead of a value.
						if (result.IsSuccess) {
							var i=0;
							var r=result.Value;
							RemotingUtils.ReadInteger(r, ref i);
							var __tmp2 = RemotingUtils.ReadInteger(r, ref i);
							var ret = new System.Collections.Generic.List<HistoryPlayBase>(__tmp2);
							for (int __j0=0;__j0<__tmp2;__j0++) {
								var __tmp0=(HistoryPlayBase)_cx.GetObject(r, ref i);
								ret.Add(__tmp0);
							}
							if (cb_result != null) clientcx.Post(()=>cb_result(new Base.Result<System.Collections.Generic.IList<HistoryPlayBase>>(ret)));
						} else {
							if (cb_result != null) clientcx.Post(()=>cb_result(new Base.Result<System.Collections.Generic.IList<HistoryPlayBase>>(result)));
						}
					});
				}
			});
		}
		
		/// <summary>
		/// SelectAll (860) and SelectNone (861) send an empty argument block and report only
		/// success or failure.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.SelectAll(ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					_cx.CallMethod(_oid, 860, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.SelectNone(ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					_cx.CallMethod(_oid, 861, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Encodes the elements as a length-prefixed block holding the count and then each element
		/// written by PutObject. The sequence is enumerated twice, once by Count() and once by
		/// foreach, so it must yield the same items both times for the written count to match the
		/// elements that follow.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.Select(System.Collections.Generic.IEnumerable<VirtualQueryElement<HistoryPlay>> elements, ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					var __l1=RemotingUtils.BeginLengthPrefix(__outs);
					RemotingUtils.WriteInteger(elements.Count(), __outs);
					foreach (var __u0 in elements) {
						_cx.PutObject(__u0, __outs, false);
					}
					RemotingUtils.EndLengthPrefix(__outs,__l1);
					_cx.CallMethod(_oid, 862, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Same encoding as Select, sent under 863 instead of 862.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.Deselect(System.Collections.Generic.IEnumerable<VirtualQueryElement<HistoryPlay>> elements, ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					var __l1=RemotingUtils.BeginLengthPrefix(__outs);
					RemotingUtils.WriteInteger(elements.Count(), __outs);
					foreach (var __u0 in elements) {
						_cx.PutObject(__u0, __outs, false);
					}
					RemotingUtils.EndLengthPrefix(__outs,__l1);
					_cx.CallMethod(_oid, 863, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Sends one integer under 864 and returns the integer reply through index; a failure
		/// reaches the callback as a failed Result&lt;int&gt;.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.NumericIndexOf(int value, ResultCallback<int> index)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					RemotingUtils.WriteInteger(value, __outs);
					_cx.CallMethod(_oid, 864, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (result.IsSuccess) {
							var i=0;
							var r=result.Value;
							var ret=RemotingUtils.ReadInteger(r, ref i);
							if (index != null) clientcx.Post(()=>index(new Base.Result<int>(ret)));
						} else {
							if (index != null) clientcx.Post(()=>index(new Base.Result<int>(result)));
						}
					});
				}
			});
		}
		
		/// <summary>
		/// The string goes first, then mode cast to its integer value; this write order is the
		/// argument order on the wire, and the integer reply is decoded the same way as
		/// NumericIndexOf.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.AlphaIndexOf(string value, Zalsabex.Broker.Api.AlphaIndexOfMode mode, ResultCallback<int> index)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					RemotingUtils.WriteString(value, __outs);
					RemotingUtils.WriteInteger((int)mode, __outs);
					_cx.CallMethod(_oid, 865, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (result.IsSuccess) {
							var i=0;
							var r=result.Value;
							var ret=RemotingUtils.ReadInteger(r, ref i);
							if (index != null) clientcx.Post(()=>index(new Base.Result<int>(ret)));
						} else {
							if (index != null) clientcx.Post(()=>index(new Base.Result<int>(result)));
						}
					});
				}
			});
		}
		
		/// <summary>
		/// Encodes prefix as nested length-prefixed blocks: an outer count, then for each inner
		/// list its own prefix, count and chars. For [['a','b'],['c']] that is outer count 2, inner
		/// count 2 with 'a' and 'b', then inner count 1 with 'c'.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.AlphaNavNextChars(System.Collections.Generic.IList<System.Collections.Generic.IList<char>> prefix, ResultCallback<System.Collections.Generic.IList<HistogramItem<char>>> chars)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					var __l1=RemotingUtils.BeginLengthPrefix(__outs);
					RemotingUtils.WriteInteger(prefix.Count, __outs);
					foreach (var __u0 in prefix) {
						var __l2=RemotingUtils.BeginLengthPrefix(__outs);
						RemotingUtils.WriteInteger(__u0.Count, __outs);
						foreach (var __u1 in __u0) {
							RemotingUtils.WriteChar(__u1, __outs);
						}
						RemotingUtils.EndLengthPrefix(__outs,__l2);
					}
					RemotingUtils.EndLengthPrefix(__outs,__l1);
					// Reply decoding matches GetSelected: one integer dropped, a count, then that
					// many HistogramItem<char> objects from the context.
					_cx.CallMethod(_oid, 866, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (result.IsSuccess) {
							var i=0;
							var r=result.Value;
							RemotingUtils.ReadInteger(r, ref i);
							var __tmp2 = RemotingUtils.ReadInteger(r, ref i);
							var ret = new System.Collections.Generic.List<HistogramItem<char>>(__tmp2);
							for (int __j0=0;__j0<__tmp2;__j0++) {
								var __tmp0=(HistogramItem<char>)_cx.GetObject(r, ref i);
								ret.Add(__tmp0);
							}
							if (chars != null) clientcx.Post(()=>chars(new Base.Result<System.Collections.Generic.IList<HistogramItem<char>>>(ret)));
						} else {
							if (chars != null) clientcx.Post(()=>chars(new Base.Result<System.Collections.Generic.IList<HistogramItem<char>>>(result)));
						}
					});
				}
			});
		}
		
		/// <summary>
		/// Encodes prefix exactly as AlphaNavNextChars does but sends it under 867 and expects a
		/// single integer back.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.AlphaNavIndexOf(System.Collections.Generic.IList<System.Collections.Generic.IList<char>> prefix, ResultCallback<int> index)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					var __l1=RemotingUtils.BeginLengthPrefix(__outs);
					RemotingUtils.WriteInteger(prefix.Count, __outs);
					foreach (var __u0 in prefix) {
						var __l2=RemotingUtils.BeginLengthPrefix(__outs);
						RemotingUtils.WriteInteger(__u0.Count, __outs);
						foreach (var __u1 in __u0) {
							RemotingUtils.WriteChar(__u1, __outs);
						}
						RemotingUtils.EndLengthPrefix(__outs,__l2);
					}
					RemotingUtils.EndLengthPrefix(__outs,__l1);
					_cx.CallMethod(_oid, 867, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (result.IsSuccess) {
							var i=0;
							var r=result.Value;
							var ret=RemotingUtils.ReadInteger(r, ref i);
							if (index != null) clientcx.Post(()=>index(new Base.Result<int>(ret)));
						} else {
							if (index != null) clientcx.Post(()=>index(new Base.Result<int>(result)));
						}
					});
				}
			});
		}
		
		/// <summary>
		/// Sends the element through PutObject followed by the isrange flag, under 868, and reports
		/// only success or failure.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.SelectToggle(VirtualQueryElement<HistoryPlay> api_e, bool isrange, Base.ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					_cx.PutObject(api_e, __outs, false);
					RemotingUtils.WriteBoolean(isrange, __outs);
					_cx.CallMethod(_oid, 868, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Writes both end elements in the order given, then val, under 869; no reply data is
		/// decoded.
		/// </summary>
		void VirtualQuery<HistoryPlay, HistoryPlayBase>.SelectRange(VirtualQueryElement<HistoryPlay> api_e1, VirtualQueryElement<HistoryPlay> api_e2, bool val, Base.ResultCallback cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					_cx.PutObject(api_e1, __outs, false);
					_cx.PutObject(api_e2, __outs, false);
					RemotingUtils.WriteBoolean(val, __outs);
					_cx.CallMethod(_oid, 869, __outs.ToArray(), delegate (Result<byte[]> result) {
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/// <summary>
		/// Sends 870 with an empty argument block and no reply handler, so success or failure is
		/// never reported to the caller.
		/// </summary>
		void System.IDisposable.Dispose()
		{
			Post(delegate(ClientContext clientcx) {
				using (var __outs=new System.IO.MemoryStream()) {
					_cx.CallMethod(_oid, 870, __outs.ToArray());
				}
			});
		}
		
		/// <summary>
		/// Each property below reads one backing field through Read, passing a lambda over self
		/// rather than the field itself; its value is whatever the latest Populate stored, or the
		/// default after Reset.
		/// </summary>
		bool VirtualHistoryPlayQuery.SelectionContainsLibraryItems
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslibraryitems); }
		}
		
		bool VirtualHistoryPlayQuery.SelectionContainsLocalItems
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioncontainslocalitems); }
		}
		
		bool VirtualHistoryPlayQuery.SelectionSupportsExport
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsexport); }
		}
		
		bool VirtualHistoryPlayQuery.SelectionSupportsAddToLibrary
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionsupportsaddtolibrary); }
		}
		
		int VirtualHistoryPlayQuery.SelectionEditableCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectioneditablecount); }
		}
		
		int VirtualHistoryPlayQuery.SelectionExportableCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionexportablecount); }
		}
		
		int VirtualHistoryPlayQuery.SelectionIsFavoriteCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisfavoritecount); }
		}
		
		int VirtualHistoryPlayQuery.SelectionIsBannedCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisbannedcount); }
		}
		
		int VirtualHistoryPlayQuery.SelectionIsHiddenCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionishiddencount); }
		}
		
		int VirtualHistoryPlayQuery.SelectionNotIsHiddenCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionnotishiddencount); }
		}
		
		/// <summary>
		/// These three flags are LocalIds 11 to 13, each a plain boolean read from the record.
		/// </summary>
		bool VirtualHistoryPlayQuery.SelectionIsAllTidal
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisalltidal); }
		}
		
		bool VirtualHistoryPlayQuery.SelectionIsAllQobuz
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallqobuz); }
		}
		
		bool VirtualHistoryPlayQuery.SelectionIsAllKKBox
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectionisallkkbox); }
		}
		
		DataList<HistogramItem<TagLite>> VirtualHistoryPlayQuery.SelectionTags
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualHistoryPlayQuery_selectiontags); }
		}
		
		/// <summary>
		/// Count, SelectedCount and Sections satisfy the generic VirtualQuery interface and are
		/// filled by LocalIds 15, 16 and 17.
		/// </summary>
		int VirtualQuery<HistoryPlay, HistoryPlayBase>.Count
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___count); }
		}
		
		int VirtualQuery<HistoryPlay, HistoryPlayBase>.SelectedCount
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___selectedcount); }
		}
		
		DataList<VirtualQuerySection> VirtualQuery<HistoryPlay, HistoryPlayBase>.Sections
		{
			get { return Read((Eldelin_Broker_Api_VirtualHistoryPlayQuery_Proxy self) => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___sections); }
		}
		
		/// <summary>
		/// The event keys are static, so every instance uses the same three objects; FireEvent,
		/// AddHandler and RemoveHandler receive the key along with the handler or the invoker.
		/// </summary>
		private static Event<System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>, int, System.Collections.Generic.IList<VirtualQueryElement<HistoryPlay>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___PageEvent = new Event<System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>, int, System.Collections.Generic.IList<VirtualQueryElement<HistoryPlay>>>>();
		private static Event<System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___ChangedEvent = new Event<System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>>>();
		private static Event<System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_HistoryPlay__Eldelin_Broker_Api_HistoryPlayBase___DataChangedEvent = new Event<System.Action<VirtualQuery<HistoryPlay, HistoryPlayBase>>>();
	}
}
