/*
 * Mirrors a remote album query object on the client side. It caches the remote object's selection
 * flags, counts, tags and sections, refreshes them from property messages, and forwards method
 * calls and events across a remoting context. Populate decodes a property message into the backing
 * fields and, after the first load, raises Changed. NotifyEvent decodes pushed Page and
 * DataChanged events and raises them to subscribers. Every interface method writes its arguments
 * into a byte buffer inside Post, sends them with CallMethod under a fixed method id to the object
 * named by _oid, and posts any decoded result back to the caller's context.
 */
namespace Zalsabex.Broker.Api
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Linq;

	using Eldelin.Broker;
	using Zalsabex.Broker.Api;
	using Zalsabex.Broker.Remoting;
	using Eldelin.Concurrency;

	using Base;

	public class Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy : SharedObject<Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy, RemotingThread>,
		IReferenceTypeProxy,
		VirtualAlbumLiteQuery,
		VirtualQuery<AlbumLite,AlbumBase>,
		System.IDisposable
	{
		/// <summary>
		/// Remoting context that carries every call to the remote side, and that decodes
		/// (GetObject) and encodes (PutObject) object references found in messages.
		/// </summary>
		readonly IRemotingContext _cx;
		/// <summary>
		/// Identifier of the remote object. It is passed as the first argument of every CallMethod,
		/// so each call made by this proxy targets the same remote instance.
		/// </summary>
		readonly long _oid;
		
		/*-** property vars ***---------------------------------------------------------------------**/
		bool _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslibraryitems;
		/// <summary>
		/// Backing fields hold the last values received through Populate. Reset returns them to
		/// their defaults, so between a reset and the next message the flags read false and the
		/// counts read 0.
		/// </summary>
		bool _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslocalitems;
		bool _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsexport;
		bool _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsaddtolibrary;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionaddablelistenlateritemscount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionremovablelistenlateritemscount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioneditablecount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionexportablecount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisfavoritecount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisbannedcount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionishiddencount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionnotishiddencount;
		int _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisidentifiedcount;
		/// <summary>
		/// Reference-typed values are decoded with _cx.GetObject rather than read as primitives,
		/// and they are null until a message supplies them.
		/// </summary>
		DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectiontags;
		/// <summary>
		/// The last three fields come from the VirtualQuery interface rather than the
		/// album-specific one, and Populate fills them from keys 15 to 17.
		/// </summary>
		int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count;
		int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount;
		DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections;

		/// <summary>
		/// Only stores the context and object id. No property values are loaded here, so every
		/// getter returns its default until Populate runs.
		/// </summary>
		internal Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		/// <summary>
		/// The three Event objects are static, so every proxy instance shares one key object per
		/// event. They are the keys handed to AddHandler, RemoveHandler and FireEvent.
		/// </summary>
		static readonly Event<Action<VirtualQuery<AlbumLite, AlbumBase>,Int32,IList<VirtualQueryElement<AlbumLite>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent = new Event<Action<VirtualQuery<AlbumLite, AlbumBase>,Int32,IList<VirtualQueryElement<AlbumLite>>>>();
		static readonly Event<Action<VirtualQuery<AlbumLite, AlbumBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent = new Event<Action<VirtualQuery<AlbumLite, AlbumBase>>>();
		static readonly Event<Action<VirtualQuery<AlbumLite, AlbumBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent = new Event<Action<VirtualQuery<AlbumLite, AlbumBase>>>();

		/// <summary>
		/// MemberwiseClone makes a shallow copy. The clone shares _cx, _oid and the same DataList
		/// references as the source, while the bool and int fields are copied by value.
		/// </summary>
		protected override Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy Copy()
		{
			var h = (Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy) MemberwiseClone();
			return h;
		}

		/// <summary>
		/// Exposes the context and object id through the IReferenceTypeProxy interface, for code
		/// that handles this object as a generic proxy.
		/// </summary>
		IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
		long IReferenceTypeProxy.ObjectId { get { return _oid; } }

		/// <summary>
		/// Sets all seventeen backing fields to their type defaults: false, 0 or null. Populate
		/// calls this before a non-initial update so that any property absent from that message
		/// does not keep a stale value.
		/// </summary>
		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslibraryitems = default(bool);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslocalitems = default(bool);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsexport = default(bool);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsaddtolibrary = default(bool);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionaddablelistenlateritemscount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionremovablelistenlateritemscount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioneditablecount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionexportablecount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisfavoritecount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisbannedcount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionishiddencount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionnotishiddencount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisidentifiedcount = default(int);
			_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectiontags = default(DataList<HistogramItem<TagLite>>);
			_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count = default(int);
			_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount = default(int);
			_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections = default(DataList<VirtualQuerySection>);
		}

		/// <summary>
		/// Decodes one property message from r, starting at pos and advancing it. Each entry is a
		/// flex-int key, which indexes props, followed by that property's value, and a key of 0
		/// ends the message. Example: a non-initial message holding the key of the "count" mapping,
		/// then 42, then 0 leaves Count at 42, resets every other field to its default, and then
		/// raises Changed once.
		/// </summary>
		internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos)
		{
			// reset all members to default
			if (!initial)
			{
				// WriteBarrier and Reset run only for updates after the first load. An initial
				// load writes straight into freshly constructed fields, which already hold their
				// defaults.
				WriteBarrier(false);
				Reset();
			}
			
			Int32 k;
			// The loop depends on the message ending with a 0 key. pos is passed by ref, so each
			// value reader leaves it at the start of the next key.
			while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				// The wire key is not the switch value. The key selects a PropertyMapping, and the
				// mapping's LocalId picks which field receives the value.
				PropertyMapping p = props[k];
				switch (p.LocalId)
				{
					case 1: // selectioncontainslibraryitems
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 2: // selectioncontainslocalitems
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslocalitems = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 3: // selectionsupportsexport
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 4: // selectionsupportsaddtolibrary
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsaddtolibrary = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 5: // selectionaddablelistenlateritemscount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionaddablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 6: // selectionremovablelistenlateritemscount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionremovablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 7: // selectioneditablecount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 8: // selectionexportablecount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 9: // selectionisfavoritecount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 10: // selectionisbannedcount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 11: // selectionishiddencount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionishiddencount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 12: // selectionnotishiddencount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionnotishiddencount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 13: // selectionisidentifiedcount
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisidentifiedcount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 14: // selectiontags
						_backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectiontags = (DataList<HistogramItem<TagLite>>) _cx.GetObject(r, ref pos);
						break;
					case 15: // count
						_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 16: // selectedcount
						_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 17: // sections
						_backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections = (DataList<VirtualQuerySection>) _cx.GetObject(r, ref pos);
						break;
					// A LocalId with no matching case still has its value consumed through p.Skip.
					// This keeps pos aligned for the entries that follow.
					default:
						p.Skip(r, ref pos);
						break;
				}
			}
			// Changed is raised only after the whole message has been applied, so handlers see all
			// of the new values together. No event is raised on the initial load.
			if (!initial)
			{
				FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent, h => h(this));
			}
		}

		/// <summary>
		/// Decodes an event pushed by the remote object. eid selects the layout of the payload that
		/// follows in r at pos.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
		{
			switch (eid)
			{
				case 174: /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.Page */
				{
					Int32 _arg2 = RemotingUtils.ReadInteger(r, ref pos); /* pageN */
					// Before the element count, the list carries a leading integer that is read
					// and dropped. It sits in the same position that BeginLengthPrefix fills on
					// the sending side. For example, a page of 3 elements reads pageN, the dropped
					// integer, 3, and then three objects.
					RemotingUtils.ReadInteger(r, ref pos);
					Int32 _arg3_length = RemotingUtils.ReadInteger(r, ref pos);
					// The decoded count is used as the initial capacity, and then exactly that
					// many objects are read with GetObject.
					var _arg3 = new List<VirtualQueryElement<AlbumLite>>(_arg3_length);
					for (Int32 j = 0; j < _arg3_length; j++)
					{
						var _arg3_elmt = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos);
						_arg3.Add(_arg3_elmt);
					}
					FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent, h => h(this, _arg2 /* pageN */, _arg3));
					break;
				}
				case 176: /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.DataChanged */
				{
					FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent, h => h(this));
					break;
				}
				// Any id other than 174 or 176 throws. The rest of the payload is not consumed.
				default:
					throw new MissingEventException("unknown event id: " + eid);
			}
		}
		
		/*-** events ***----------------------------------------------------------------------------**/
		event Action<VirtualQuery<AlbumLite, AlbumBase>,Int32,IList<VirtualQueryElement<AlbumLite>>> VirtualQuery<AlbumLite, AlbumBase>.Page
		{
			// The accessors only register or unregister handlers with the base against the shared
			// static keys. Subscribing sends no call to the remote object.
			add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___PageEvent, value); }
		}
		
		event Action<VirtualQuery<AlbumLite, AlbumBase>> VirtualQuery<AlbumLite, AlbumBase>.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___ChangedEvent, value); }
		}
		
		event Action<VirtualQuery<AlbumLite, AlbumBase>> VirtualQuery<AlbumLite, AlbumBase>.DataChanged
		{
			add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___DataChangedEvent, value); }
		}
		
		/*-** property ***--------------------------------------------------------------------------**/
		bool VirtualAlbumLiteQuery.SelectionContainsLibraryItems { get { return Read<bool>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslibraryitems); } }
		bool VirtualAlbumLiteQuery.SelectionContainsLocalItems { get { return Read<bool>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioncontainslocalitems); } }
		bool VirtualAlbumLiteQuery.SelectionSupportsExport { get { return Read<bool>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsexport); } }
		bool VirtualAlbumLiteQuery.SelectionSupportsAddToLibrary { get { return Read<bool>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionsupportsaddtolibrary); } }
		int VirtualAlbumLiteQuery.SelectionAddableListenLaterItemsCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionaddablelistenlateritemscount); } }
		int VirtualAlbumLiteQuery.SelectionRemovableListenLaterItemsCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionremovablelistenlateritemscount); } }
		int VirtualAlbumLiteQuery.SelectionEditableCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectioneditablecount); } }
		int VirtualAlbumLiteQuery.SelectionExportableCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionexportablecount); } }
		int VirtualAlbumLiteQuery.SelectionIsFavoriteCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisfavoritecount); } }
		int VirtualAlbumLiteQuery.SelectionIsBannedCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisbannedcount); } }
		int VirtualAlbumLiteQuery.SelectionIsHiddenCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionishiddencount); } }
		int VirtualAlbumLiteQuery.SelectionNotIsHiddenCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionnotishiddencount); } }
		int VirtualAlbumLiteQuery.SelectionIsIdentifiedCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectionisidentifiedcount); } }
		/// <summary>
		/// Returns the reference last decoded from key 14. The value is null before the first
		/// message and after any update that leaves the tags out.
		/// </summary>
		DataList<HistogramItem<TagLite>> VirtualAlbumLiteQuery.SelectionTags { get { return Read<DataList<HistogramItem<TagLite>>>(h => h._backing__Eldelin_Broker_Api_VirtualAlbumLiteQuery_selectiontags); } }
		/// <summary>
		/// Count and SelectedCount are filled from keys 15 and 16 of a property message. They
		/// change only when Populate runs, not when a selection method is called.
		/// </summary>
		int VirtualQuery<AlbumLite, AlbumBase>.Count { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___count); } }
		int VirtualQuery<AlbumLite, AlbumBase>.SelectedCount { get { return Read<int>(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___selectedcount); } }
		DataList<VirtualQuerySection> VirtualQuery<AlbumLite, AlbumBase>.Sections { get { return Read<DataList<VirtualQuerySection>>(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___sections); } }
		
		/*-** methods ***---------------------------------------------------------------------------**/
		/* RetainPage */
		void VirtualQuery<AlbumLite, AlbumBase>.RetainPage(Int32 pagen, /*out*/ Base.ResultCallback cb_result)
		{
			// The body runs through the base's Post, which supplies clientcx. The callback is
			// posted back to clientcx rather than invoked on the thread that receives the reply.
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					RemotingUtils.WriteInteger(pagen, k);
					// The payload is just pagen, and 915 identifies RetainPage on the remote side.
					// The method id and the argument order must match what the remote side
					// expects.
					_cx.CallMethod(_oid, 915 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.RetainPage */, k.ToArray(), result =>
					{
						// A null callback still sends the call, and the result is then dropped.
						// For a non-null callback, the raw result is wrapped in a non-generic
						// Result, whether it succeeded or failed.
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* ReleasePage */
		void VirtualQuery<AlbumLite, AlbumBase>.ReleasePage(Int32 pagen, /*out*/ Base.ResultCallback cb_result)
		{
			// Mirrors RetainPage with method id 916. The remote side tells the two calls apart
			// only by that id, with the page number as the sole argument.
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					RemotingUtils.WriteInteger(pagen, k);
					_cx.CallMethod(_oid, 916 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.ReleasePage */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* GetSelected */
		void VirtualQuery<AlbumLite, AlbumBase>.GetSelected(/*out*/ Base.ResultCallback<IList<AlbumBase>> cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// Sends an empty payload. The reply holds a list of objects in the same layout
					// as the Page event.
					_cx.CallMethod(_oid, 917 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.GetSelected */, k.ToArray(), result =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Byte[] r = result.Value;
							// Reads and drops the leading integer, then reads the element count,
							// then decodes that many AlbumBase references. An empty selection
							// yields a count of 0 and an empty list.
							RemotingUtils.ReadInteger(r, ref pos);
							var length = RemotingUtils.ReadInteger(r, ref pos);
							var ret = new List<AlbumBase>(length);
							for (Int32 i = 0; i < length; i++)
							{
								var ret_elmt = (AlbumBase)_cx.GetObject(r, ref pos);
								ret.Add(ret_elmt);
							}
							if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<AlbumBase>>(ret)));
						}
						else
						{
							// On failure nothing in result.Value is read, and the failed result is
							// wrapped unchanged for the callback.
							if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<AlbumBase>>(result)));
						}
					});
				}
			});
		}
		
		/* SelectAll */
		void VirtualQuery<AlbumLite, AlbumBase>.SelectAll(/*out*/ Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// Takes no arguments, so the payload is an empty array. Only the method id 918
					// distinguishes this call from SelectNone's 919.
					_cx.CallMethod(_oid, 918 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.SelectAll */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* SelectNone */
		void VirtualQuery<AlbumLite, AlbumBase>.SelectNone(/*out*/ Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					_cx.CallMethod(_oid, 919 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.SelectNone */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* Select */
		void VirtualQuery<AlbumLite, AlbumBase>.Select(IEnumerable<VirtualQueryElement<AlbumLite>> elements, /*out*/ Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					var l1 = RemotingUtils.BeginLengthPrefix(k);
					// The elements sequence is enumerated twice, once by Count() and once by
					// foreach. It must yield the same items both times, or the written count will
					// not match the objects that follow.
					RemotingUtils.WriteInteger(elements.Count(), k);
					foreach (var elmt in elements)
					{
						// Each element is written as an object reference through the context. The
						// whole list sits between BeginLengthPrefix and EndLengthPrefix, which
						// enclose the count and the elements.
						_cx.PutObject(elmt, k, false);
					}
					RemotingUtils.EndLengthPrefix(k, l1);
					_cx.CallMethod(_oid, 920 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.Select */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* Deselect */
		void VirtualQuery<AlbumLite, AlbumBase>.Deselect(IEnumerable<VirtualQueryElement<AlbumLite>> elements, /*out*/ Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					var l1 = RemotingUtils.BeginLengthPrefix(k);
					// Uses the same layout as Select, a length-prefixed count followed by object
					// references, and only method id 921 differs.
					RemotingUtils.WriteInteger(elements.Count(), k);
					foreach (var elmt in elements)
					{
						_cx.PutObject(elmt, k, false);
					}
					RemotingUtils.EndLengthPrefix(k, l1);
					_cx.CallMethod(_oid, 921 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.Deselect */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* NumericIndexOf */
		void VirtualQuery<AlbumLite, AlbumBase>.NumericIndexOf(Int32 value, /*out*/ Base.ResultCallback<Int32> index)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					RemotingUtils.WriteInteger(value, k);
					// Sends one integer and expects one integer back. That integer is decoded from
					// the start of result.Value.
					_cx.CallMethod(_oid, 922 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.NumericIndexOf */, k.ToArray(), result =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Byte[] r = result.Value;
							var ret = RemotingUtils.ReadInteger(r, ref pos);
							// ret is read before the Post, so the callback receives the value
							// already decoded.
							if (index != null) clientcx.Post(()=>index(new Result<Int32>(ret)));
						}
						else
						{
							if (index != null) clientcx.Post(()=>index(new Result<Int32>(result)));
						}
					});
				}
			});
		}
		
		/* AlphaIndexOf */
		void VirtualQuery<AlbumLite, AlbumBase>.AlphaIndexOf(String value, Zalsabex.Broker.Api.AlphaIndexOfMode mode, /*out*/ Base.ResultCallback<Int32> index)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// The string goes first and the mode second. The enum is sent as its Int32
					// value, so renumbering AlphaIndexOfMode changes what the remote side
					// receives.
					RemotingUtils.WriteString(value, k);
					RemotingUtils.WriteInteger((Int32)mode, k);
					_cx.CallMethod(_oid, 923 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.AlphaIndexOf */, k.ToArray(), result =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Byte[] r = result.Value;
							var ret = RemotingUtils.ReadInteger(r, ref pos);
							if (index != null) clientcx.Post(()=>index(new Result<Int32>(ret)));
						}
						else
						{
							if (index != null) clientcx.Post(()=>index(new Result<Int32>(result)));
						}
					});
				}
			});
		}
		
		/* AlphaNavNextChars */
		void VirtualQuery<AlbumLite, AlbumBase>.AlphaNavNextChars(IList<IList<char>> prefix, /*out*/ Base.ResultCallback<IList<Zalsabex.Broker.Api.HistogramItem<char>>> chars)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// Writes a list of char lists, and every level gets its own length prefix and
					// count. Example: [['a','b'],['c']] becomes outer prefix, 2, inner prefix, 2,
					// 'a', 'b', end, inner prefix, 1, 'c', end, end.
					var l1 = RemotingUtils.BeginLengthPrefix(k);
					RemotingUtils.WriteInteger(prefix.Count, k);
					foreach (var elmt in prefix)
					{
						// Each inner list is closed before the next one begins. The prefixes must
						// be ended in reverse order of opening, l2 inside l1.
						var l2 = RemotingUtils.BeginLengthPrefix(k);
						RemotingUtils.WriteInteger(elmt.Count, k);
						foreach (var elmt2 in elmt)
						{
							RemotingUtils.WriteChar(elmt2, k);
						}
						RemotingUtils.EndLengthPrefix(k, l2);
					}
					RemotingUtils.EndLengthPrefix(k, l1);
					_cx.CallMethod(_oid, 924 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.AlphaNavNextChars */, k.ToArray(), result =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Byte[] r = result.Value;
							// The reply is decoded like GetSelected's: a dropped leading integer,
							// a count, and then that many histogram items read as objects.
							RemotingUtils.ReadInteger(r, ref pos);
							var length = RemotingUtils.ReadInteger(r, ref pos);
							var ret = new List<Zalsabex.Broker.Api.HistogramItem<char>>(length);
							for (Int32 i = 0; i < length; i++)
							{
								var ret_elmt = (Zalsabex.Broker.Api.HistogramItem<char>)_cx.GetObject(r, ref pos);
								ret.Add(ret_elmt);
							}
							if (chars != null) clientcx.Post(()=>chars(new Result<IList<Zalsabex.Broker.Api.HistogramItem<char>>>(ret)));
						}
						else
						{
							if (chars != null) clientcx.Post(()=>chars(new Result<IList<Zalsabex.Broker.Api.HistogramItem<char>>>(result)));
						}
					});
				}
			});
		}
		
		/* AlphaNavIndexOf */
		void VirtualQuery<AlbumLite, AlbumBase>.AlphaNavIndexOf(IList<IList<char>> prefix, /*out*/ Base.ResultCallback<Int32> index)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// Encodes prefix exactly as AlphaNavNextChars does, but asks method 925 for a
					// single integer index instead of a histogram.
					var l1 = RemotingUtils.BeginLengthPrefix(k);
					RemotingUtils.WriteInteger(prefix.Count, k);
					foreach (var elmt in prefix)
					{
						var l2 = RemotingUtils.BeginLengthPrefix(k);
						RemotingUtils.WriteInteger(elmt.Count, k);
						foreach (var elmt2 in elmt)
						{
							RemotingUtils.WriteChar(elmt2, k);
						}
						RemotingUtils.EndLengthPrefix(k, l2);
					}
					RemotingUtils.EndLengthPrefix(k, l1);
					_cx.CallMethod(_oid, 925 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.AlphaNavIndexOf */, k.ToArray(), result =>
					{
						if (result.IsSuccess)
						{
							Int32 pos = 0;
							Byte[] r = result.Value;
							var ret = RemotingUtils.ReadInteger(r, ref pos);
							if (index != null) clientcx.Post(()=>index(new Result<Int32>(ret)));
						}
						else
						{
							if (index != null) clientcx.Post(()=>index(new Result<Int32>(result)));
						}
					});
				}
			});
		}
		
		/* SelectToggle */
		void VirtualQuery<AlbumLite, AlbumBase>.SelectToggle(Zalsabex.Broker.Api.VirtualQueryElement<AlbumLite> api_e, Boolean isrange, /*out*/ Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// The element goes first as an object reference, then the isrange flag, with
					// no length prefix because the payload holds a single element.
					_cx.PutObject(api_e, k, false);
					RemotingUtils.WriteBoolean(isrange, k);
					_cx.CallMethod(_oid, 926 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.SelectToggle */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		/* SelectRange */
		void VirtualQuery<AlbumLite, AlbumBase>.SelectRange(Zalsabex.Broker.Api.VirtualQueryElement<AlbumLite> api_e1, Zalsabex.Broker.Api.VirtualQueryElement<AlbumLite> api_e2, Boolean val, /*out*/ Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				using (var k = new MemoryStream())
				{
					// The two elements are written in argument order and then the val flag.
					// Swapping api_e1 and api_e2 changes which element the remote side takes as
					// the first.
					_cx.PutObject(api_e1, k, false);
					_cx.PutObject(api_e2, k, false);
					RemotingUtils.WriteBoolean(val, k);
					_cx.CallMethod(_oid, 927 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.SelectRange */, k.ToArray(), result =>
					{
						if (cb_result != null) clientcx.Post(()=>cb_result(new Result(result)));
					});
				}
			});
		}
		
		void IDisposable.Dispose()
		{
			// Posts method 928 with an empty payload and no result callback, so the caller gets no
			// sign of success or failure. The cached fields and event handlers are left as they
			// are.
			Post(clientcx =>
			{
				using (var o = new MemoryStream())
				{
					_cx.CallMethod(_oid, 928 /* Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>.__Dispose__ */, o.ToArray());
				}
			});
		}
		
		
	}
}
