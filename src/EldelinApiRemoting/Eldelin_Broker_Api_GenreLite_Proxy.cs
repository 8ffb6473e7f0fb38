/*
 * Keeps local copies of a remote genre's GenreLite values, decoded from a byte buffer, and serves
 * them through property getters that pass Read a field-selecting lambda. Populate fills the fields
 * in place the first time. Each later call clears and refills them, then raises Changed with this
 * proxy.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;

/// <summary>
/// Remote proxy implementation for Eldelin.Broker.Api.GenreLite
/// </summary>
public class Eldelin_Broker_Api_GenreLite_Proxy :
	SharedObject<Eldelin_Broker_Api_GenreLite_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, GenreLite
{
	#region IReferenceTypeProxy methods

	/// <summary>
	/// Resolves nested references such as parent and tags during Populate, and is returned as
	/// IReferenceTypeProxy.Context.
	/// </summary>
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	internal Eldelin_Broker_Api_GenreLite_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// A shallow copy: the clone shares the context, the parent object and the tag list with this
	/// proxy.
	/// </summary>
	protected override Eldelin_Broker_Api_GenreLite_Proxy Copy()
	{
		var c = (Eldelin_Broker_Api_GenreLite_Proxy)MemberwiseClone();
		return c;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	#endregion

	#region properties backing data members

	/// <summary>
	/// These fields mirror the GenreLite part of the BrowserGenre proxy, but here they are numbered
	/// 1 to 7 on the wire.
	/// </summary>
	private string _backing__Eldelin_Broker_Api_GenreLite_name;
	private bool _backing__Eldelin_Broker_Api_GenreLite_isavailable;
	private bool _backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre;
	private GenreLite _backing__Eldelin_Broker_Api_GenreLite_parent;
	private int _backing__Eldelin_Broker_Api_GenreLite_level;
	private int _backing__Eldelin_Broker_Api_GenreLite_subgenrecount;
	private DataList<TagLite> _backing__Eldelin_Broker_Api_GenreLite_tags;

	#endregion

	/// <summary>
	/// Clears name and parent to null, both flags to false, level and subgenre count to 0, and tags
	/// to null.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_GenreLite_name = default(string);
		_backing__Eldelin_Broker_Api_GenreLite_isavailable = default(bool);
		_backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre = default(bool);
		_backing__Eldelin_Broker_Api_GenreLite_parent = default(GenreLite);
		_backing__Eldelin_Broker_Api_GenreLite_level = default(int);
		_backing__Eldelin_Broker_Api_GenreLite_subgenrecount = default(int);
		_backing__Eldelin_Broker_Api_GenreLite_tags = default(DataList<TagLite>);
	}

	/// <summary>
	/// Consumes tags until a 0 tag, advancing pos past each value and past the closing tag.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (! initial)
		{
			// The clear happens before any read, so a later update that sends only the name, for
			// example, leaves level at 0 and parent at null.
			WriteBarrier(false);
			Reset();
		}
		int n;
		// Each nonzero tag indexes props; a tag beyond the array's end throws
		// IndexOutOfRangeException.
		while ((n = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[n];
			switch (p.LocalId)
			{
				case 1:
					_backing__Eldelin_Broker_Api_GenreLite_name = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_GenreLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_GenreLite_isdefaultgenre = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_GenreLite_parent = (GenreLite)_cx.GetObject(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_GenreLite_level = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_GenreLite_subgenrecount = RemotingUtils.ReadInteger(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_GenreLite_tags = (DataList<TagLite>)_cx.GetObject(r, ref pos);
					break;
				// Skip lets a property this class does not know pass without losing its place in
				// the buffer.
				default:
					p.Skip(r, ref pos);
					break;
			}
		}
		// Raised only after all fields are set, and never on the initial fill.
		if (! initial)
		{
			FireEvent<Action<GenreLite>>(Eldelin_Broker_Api_GenreLite_ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// Every event id reaches the default case and throws MissingEventException.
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
	/// One static Event object is shared by every proxy of this class as the key for adding,
	/// removing and firing Changed handlers.
	/// </summary>
	static Event<Action<GenreLite>> Eldelin_Broker_Api_GenreLite_ChangedEvent = new Event<Action<GenreLite>>();
	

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

	/// <summary>
	/// Parent is whatever object GetObject returned for LocalId 4, cast to GenreLite; it is null
	/// before that property arrives or after a Reset.
	/// </summary>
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
