/*
 * Keeps a local copy of a remote playlist folder's properties and serves them through the
 * PlaylistFolder interface. The remoting context and object id given at construction identify the
 * remote object. Populate decodes a byte buffer of property index/value pairs into the backing
 * fields, and each interface getter returns a field through the base class's Read. On a
 * non-initial Populate the fields are cleared first and Changed is raised once decoding ends, so
 * handlers see the complete update. No remote events are handled: NotifyEvent throws for any id.
 */
#pragma warning disable 628, 1998, 109, 114
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
	using global::System;
	using global::System.Linq;
	using global::System.Threading;
	using global::System.Threading.Tasks;
	using global::Eldelin.Concurrency;
	using global::Eldelin.Broker;
	using global::Zalsabex.Broker.Remoting;

    public class Eldelin_Broker_Api_PlaylistFolder_Proxy : SharedObject<Eldelin_Broker_Api_PlaylistFolder_Proxy, RemotingThread>
		, IReferenceTypeProxy
		, PlaylistFolder
	{
		/// <summary>
		/// Context and id are readonly, set only by the constructor and returned through
		/// IReferenceTypeProxy.
		/// </summary>
		readonly IRemotingContext _cx;
		readonly long _oid;

		/// <summary>
		/// Backing values for the interface properties, written only by Populate and Reset; each
		/// holds its type's default until a buffer supplies it.
		/// </summary>
		System.Sooid _backing__Eldelin_Broker_Api_PlaylistFolder_playlistfolderid;
		System.String _backing__Eldelin_Broker_Api_PlaylistFolder_name;
		global::Zalsabex.Broker.Api.PlaylistFolderType _backing__Eldelin_Broker_Api_PlaylistFolder_foldertype;
		System.Boolean _backing__Eldelin_Broker_Api_PlaylistFolder_isdeleted;
		global::Zalsabex.Broker.Api.PlaylistFolder _backing__Eldelin_Broker_Api_PlaylistFolder_parent;
		global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PlaylistFolder> _backing__Eldelin_Broker_Api_PlaylistFolder_children;
		global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Playlist> _backing__Eldelin_Broker_Api_PlaylistFolder_playlists;
		System.Int32 _backing__Eldelin_Broker_Api_PlaylistFolder_totalplaylistcount;
		System.Nullable<System.DateTime> _backing__Eldelin_Broker_Api_PlaylistFolder_modificationtime;
		System.Boolean _backing__Eldelin_Broker_Api_PlaylistFolder_isroonfolder;

		internal Eldelin_Broker_Api_PlaylistFolder_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy: the clone shares the context, object id and the
		/// same parent, list and string references as this instance.
		/// </summary>
		protected override Eldelin_Broker_Api_PlaylistFolder_Proxy Copy()
		{
			var c = (Eldelin_Broker_Api_PlaylistFolder_Proxy) MemberwiseClone();
			return c;
		}

		IRemotingContext IReferenceTypeProxy.Context => _cx;
		long IReferenceTypeProxy.ObjectId => _oid;

		/// <summary>
		/// Puts every backing field back to its default so a non-initial Populate starts blank; a
		/// property absent from the update buffer therefore reads as default afterwards instead of
		/// keeping its earlier value.
		/// </summary>
		internal void Reset()
		{
			_backing__Eldelin_Broker_Api_PlaylistFolder_playlistfolderid =  default(System.Sooid);
			_backing__Eldelin_Broker_Api_PlaylistFolder_name =  default(System.String);
			_backing__Eldelin_Broker_Api_PlaylistFolder_foldertype =  default(global::Zalsabex.Broker.Api.PlaylistFolderType);
			_backing__Eldelin_Broker_Api_PlaylistFolder_isdeleted =  default(System.Boolean);
			_backing__Eldelin_Broker_Api_PlaylistFolder_parent =  default(global::Zalsabex.Broker.Api.PlaylistFolder);
			_backing__Eldelin_Broker_Api_PlaylistFolder_children =  default(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PlaylistFolder>);
			_backing__Eldelin_Broker_Api_PlaylistFolder_playlists =  default(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Playlist>);
			_backing__Eldelin_Broker_Api_PlaylistFolder_totalplaylistcount =  default(System.Int32);
			_backing__Eldelin_Broker_Api_PlaylistFolder_modificationtime =  default(System.Nullable<System.DateTime>);
			_backing__Eldelin_Broker_Api_PlaylistFolder_isroonfolder =  default(System.Boolean);
		}

		/// <summary>
		/// Reads r from pos and leaves pos just past the terminating zero. When initial is true the
		/// fields are neither cleared nor is Changed raised; otherwise WriteBarrier and Reset run
		/// before decoding and Changed fires after it.
		/// </summary>
		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
		    if (!initial)
			{
				WriteBarrier(false);
				Reset();
			}
			int x;
			// Each entry starts with a flexible-length index into props, and an index of 0 ends
			// the list, so props[0] never serves as a mapping. Example: entries 3, "A", then 0,
			// with props[3].LocalId equal to 2, store "A" as the name and stop.
			while ((x = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				var p = props[x];
				// The switch uses the mapping's LocalId rather than the wire index, so the
				// sender's numbering may differ from the local one; ids with no case are consumed
				// by the mapping's Skip so pos stays aligned with the next entry.
				switch (p.LocalId)
				{
					case 1:
						_backing__Eldelin_Broker_Api_PlaylistFolder_playlistfolderid = RemotingUtils.ReadSooid(r, ref pos);
						break;
					case 2:
						_backing__Eldelin_Broker_Api_PlaylistFolder_name = RemotingUtils.ReadString(r, ref pos);
						break;
					case 3:
						// The integer is cast straight to the enum, so any value, even one with no
						// named member, is stored as is.
						_backing__Eldelin_Broker_Api_PlaylistFolder_foldertype = (global::Zalsabex.Broker.Api.PlaylistFolderType)RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 4:
						_backing__Eldelin_Broker_Api_PlaylistFolder_isdeleted = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 5:
						// Object-valued properties are decoded by the context, which reads their
						// encoding from the same buffer and advances pos.
						_backing__Eldelin_Broker_Api_PlaylistFolder_parent = (global::Zalsabex.Broker.Api.PlaylistFolder) _cx.GetObject(r, ref pos);
						break;
					case 6:
						_backing__Eldelin_Broker_Api_PlaylistFolder_children = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PlaylistFolder>) _cx.GetObject(r, ref pos);
						break;
					case 7:
						_backing__Eldelin_Broker_Api_PlaylistFolder_playlists = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(r, ref pos);
						break;
					case 8:
						_backing__Eldelin_Broker_Api_PlaylistFolder_totalplaylistcount = RemotingUtils.ReadInteger(r, ref pos);
						break;
					case 9:
						_backing__Eldelin_Broker_Api_PlaylistFolder_modificationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
						break;
					case 10:
						_backing__Eldelin_Broker_Api_PlaylistFolder_isroonfolder = RemotingUtils.ReadBoolean(r, ref pos);
						break;
					default:
						p.Skip(r, ref pos);
						break;
				}
			}
			// Only an update raises Changed, after every field has been written; handlers receive
			// this proxy typed as PlaylistFolder.
			if (!initial)
			{
				FireEvent
				(
					Eldelin_Broker_Api_PlaylistFolder_ChangedEvent,
					h => h.Invoke((PlaylistFolder) this)
				);
			}
		}

		/// <summary>
		/// No event ids have a case here, so every notification ends in MissingEventException.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			int k;
			switch (k = eid)
			{
					default:
						throw new MissingEventException("unknown event id: " + eid);
			}
		}

		/// <summary>
		/// Static, so one Event instance is shared by all proxies of this class; add and remove
		/// hand each handler to the base class's AddHandler and RemoveHandler together with it.
		/// </summary>
		static Event<global::System.Action<PlaylistFolder>> Eldelin_Broker_Api_PlaylistFolder_ChangedEvent = new Event<global::System.Action<PlaylistFolder>>();

		event global::System.Action<PlaylistFolder> PlaylistFolder.Changed
		{
			add { AddHandler(Eldelin_Broker_Api_PlaylistFolder_ChangedEvent, value); }
			remove { RemoveHandler(Eldelin_Broker_Api_PlaylistFolder_ChangedEvent, value); }
		}

		/// <summary>
		/// Every getter goes through the base class's Read with a lambda that selects one backing
		/// field, instead of reading the field directly.
		/// </summary>
		System.Sooid PlaylistFolder.PlaylistFolderId
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_playlistfolderid); }
		}

		System.String PlaylistFolder.Name
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_name); }
		}

		global::Zalsabex.Broker.Api.PlaylistFolderType PlaylistFolder.FolderType
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_foldertype); }
		}

		System.Boolean PlaylistFolder.IsDeleted
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_isdeleted); }
		}

		global::Zalsabex.Broker.Api.PlaylistFolder PlaylistFolder.Parent
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_parent); }
		}

		global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.PlaylistFolder> PlaylistFolder.Children
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_children); }
		}

		global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Playlist> PlaylistFolder.Playlists
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_playlists); }
		}

		System.Int32 PlaylistFolder.TotalPlaylistCount
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_totalplaylistcount); }
		}

		System.Nullable<System.DateTime> PlaylistFolder.ModificationTime
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_modificationtime); }
		}

		System.Boolean PlaylistFolder.IsZalsabexFolder
		{
			get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistFolder_isroonfolder); }
		}
	}
}


#pragma warning restore 628, 1998, 109, 114
