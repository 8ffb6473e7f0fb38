/*
 * Keeps local copies of a remote genre's values, decoded from a byte buffer, and exposes them
 * through the BrowserGenre and GenreLite interfaces. It is built with a remoting context and an
 * object id, and Populate then fills its fields. On the first fill the values are written in
 * place. On every later fill all fields are cleared and refilled, and Changed is raised with this
 * proxy. Each property getter passes the base class's Read a lambda that selects one backing
 * field.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;

/// <summary>
/// Remote proxy implementation for Eldelin.Broker.Api.BrowserGenre
/// </summary>
public class Eldelin_Broker_Api_BrowserGenre_Proxy :
	SharedObject<Eldelin_Broker_Api_BrowserGenre_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, BrowserGenre, GenreLite
{
	#region IReferenceTypeProxy methods

	/// <summary>
	/// Used in Populate to turn nested references into objects through GetObject, and returned as
	/// IReferenceTypeProxy.Context; it is set only in the constructor.
	/// </summary>
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	/// <summary>
	/// Stores only the context and the id, so every backing field keeps its type default until
	/// Populate runs.
	/// </summary>
	internal Eldelin_Broker_Api_BrowserGenre_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone makes a shallow copy: the clone shares this proxy's context, id, lists,
	/// image and parent objects, not copies of them.
	/// </summary>
	protected override Eldelin_Broker_Api_BrowserGenre_Proxy Copy()
	{
		var c = (Eldelin_Broker_Api_BrowserGenre_Proxy)MemberwiseClone();
		return c;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	#endregion

	#region properties backing data members

	/// <summary>
	/// Nullable, so an optional count read by ReadOptionalInteger can stay null instead of being
	/// reported as 0.
	/// </summary>
	private int? _backing__Eldelin_Broker_Api_BrowserGenre_albumcount;
	private int? _backing__Eldelin_Broker_Api_BrowserGenre_mainperformercount;
	private DataList<PerformerLite> _backing__Eldelin_Broker_Api_BrowserGenre_sampleperformers;
	private DataList<AlbumLite> _backing__Eldelin_Broker_Api_BrowserGenre_samplealbums;
	private Image _backing__Eldelin_Broker_Api_BrowserGenre_image;
	private string _backing__Eldelin_Broker_Api_GenreLite_name;
	private bool _backing__Eldelin_Broker_Api_GenreLite_isavailable;
	private bool _backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre;
	private GenreLite _backing__Eldelin_Broker_Api_GenreLite_parent;
	private int _backing__Eldelin_Broker_Api_GenreLite_level;
	private int _backing__Eldelin_Broker_Api_GenreLite_subgenrecount;
	private DataList<TagLite> _backing__Eldelin_Broker_Api_GenreLite_tags;

	#endregion

	/// <summary>
	/// Sets every backing field back to its type default: null for the counts, lists, image, name
	/// and parent, false for both flags, and 0 for level and subgenre count.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_BrowserGenre_albumcount = default(int?);
		_backing__Eldelin_Broker_Api_BrowserGenre_mainperformercount = default(int?);
		_backing__Eldelin_Broker_Api_BrowserGenre_sampleperformers = default(DataList<PerformerLite>);
		_backing__Eldelin_Broker_Api_BrowserGenre_samplealbums = default(DataList<AlbumLite>);
		_backing__Eldelin_Broker_Api_BrowserGenre_image = default(Image);
		_backing__Eldelin_Broker_Api_GenreLite_name = default(string);
		_backing__Eldelin_Broker_Api_GenreLite_isavailable = default(bool);
		_backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre = default(bool);
		_backing__Eldelin_Broker_Api_GenreLite_parent = default(GenreLite);
		_backing__Eldelin_Broker_Api_GenreLite_level = default(int);
		_backing__Eldelin_Broker_Api_GenreLite_subgenrecount = default(int);
		_backing__Eldelin_Broker_Api_GenreLite_tags = default(DataList<TagLite>);
	}

	/// <summary>
	/// Reads (tag, value) pairs starting at pos and leaves pos just past the closing 0 tag, so the
	/// caller can keep reading the same buffer.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (! initial)
		{
			// On an update the fields are cleared before any is written, so a property left out of
			// the update ends at its default and does not keep its old value.
			WriteBarrier(false);
			Reset();
		}
		int n;
		// Tag 0 ends the list, and any other tag indexes props; a tag outside the array throws
		// IndexOutOfRangeException.
		while ((n = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[n];
			// LocalId uses this class's own numbering from 1 to 12. For example, LocalId 6 reads a
			// string into the name, while the GenreLite proxy reads the name at LocalId 1.
			switch (p.LocalId)
			{
				case 1:
					_backing__Eldelin_Broker_Api_BrowserGenre_albumcount = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_BrowserGenre_mainperformercount = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_BrowserGenre_sampleperformers = (DataList<PerformerLite>)_cx.GetObject(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_BrowserGenre_samplealbums = (DataList<AlbumLite>)_cx.GetObject(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_BrowserGenre_image = (Image)_cx.GetObject(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_GenreLite_name = RemotingUtils.ReadString(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_GenreLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 8:
					_backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 9:
					_backing__Eldelin_Broker_Api_GenreLite_parent = (GenreLite)_cx.GetObject(r, ref pos);
					break;
				case 10:
					_backing__Eldelin_Broker_Api_GenreLite_level = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 11:
					_backing__Eldelin_Broker_Api_GenreLite_subgenrecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 12:
					_backing__Eldelin_Broker_Api_GenreLite_tags = (DataList<TagLite>)_cx.GetObject(r, ref pos);
					break;
				// An unknown property is stepped over through its mapping, so pos stays lined up
				// with the next tag.
				default:
					p.Skip(r, ref pos);
					break;
			}
		}
		// Changed fires once per update, only after every field is written, so handlers see the
		// whole new state; the initial fill raises nothing.
		if (! initial)
		{
			FireEvent<Action<GenreLite>>(Eldelin_Broker_Api_GenreLite_ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// No event ids are handled: every call throws MissingEventException with the id in its
	/// message.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new MissingEventException("unknown event id: " + eid.ToString());
		}
	}

	event Action<GenreLite> GenreLite.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_GenreLite_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_GenreLite_ChangedEvent, value); }
	}
	/// <summary>
	/// Static, so this one Event object is passed to AddHandler, RemoveHandler and FireEvent by
	/// every proxy of this class.
	/// </summary>
	static Event<Action<GenreLite>> Eldelin_Broker_Api_GenreLite_ChangedEvent = new Event<Action<GenreLite>>();
	

	/// <summary>
	/// The lambda takes the object as self and selects one backing field; null means the value was
	/// absent or cleared by Reset.
	/// </summary>
	int? BrowserGenre.AlbumCount
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_BrowserGenre_albumcount);
		}
	}

	int? BrowserGenre.MainPerformerCount
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_BrowserGenre_mainperformercount);
		}
	}

	DataList<PerformerLite> BrowserGenre.SamplePerformers
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_BrowserGenre_sampleperformers);
		}
	}

	DataList<AlbumLite> BrowserGenre.SampleAlbums
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_BrowserGenre_samplealbums);
		}
	}

	Image BrowserGenre.Image
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_BrowserGenre_image);
		}
	}

	string GenreLite.Name
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_name);
		}
	}

	bool GenreLite.IsAvailable
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_isavailable);
		}
	}

	bool GenreLite.IsDefaultGenre
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre);
		}
	}

	GenreLite GenreLite.Parent
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_parent);
		}
	}

	int GenreLite.Level
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_level);
		}
	}

	int GenreLite.SubgenreCount
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_subgenrecount);
		}
	}

	DataList<TagLite> GenreLite.Tags
	{
		get
		{
			return Read(self => self._backing__Eldelin_Broker_Api_GenreLite_tags);
		}
	}
}
