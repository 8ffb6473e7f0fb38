/*
 * Keeps a local copy of a remote tag's property values and exposes them through the TagLite and
 * TagBase interfaces. Each proxy is tied to one remoting context and object id. Populate decodes a
 * byte buffer into the backing fields, and every getter returns a field through the base class's
 * Read. On a non-initial Populate the fields are cleared first, and the Changed event fires only
 * after decoding ends, so handlers run once the whole update is applied. NotifyEvent accepts no
 * event id and throws for all of them.
 */
using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Sooid = System.Sooid;

public class Eldelin_Broker_Api_ExplicitTagLite_Proxy : SharedObject<Eldelin_Broker_Api_ExplicitTagLite_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, ExplicitTagLite {
	/// <summary>
	/// The context and object id are set once in the constructor and returned unchanged by the
	/// IReferenceTypeProxy members. Copy's MemberwiseClone carries them over to the copy.
	/// </summary>
	readonly IRemotingContext _cx;
	readonly long _oid;

	/* ---- Property backing fields. ---------------------------------------------------------- */

	string _backing__Eldelin_Broker_Api_TagLite_filterkey;
	string _backing__Eldelin_Broker_Api_TagLite_sortkey;
	string _backing__Eldelin_Broker_Api_TagLite_name;
	Profile _backing__Eldelin_Broker_Api_TagLite_profile;
	string _backing__Eldelin_Broker_Api_TagLite_type;
	string _backing__Eldelin_Broker_Api_TagLite_subtype;
	bool _backing__Eldelin_Broker_Api_TagLite_isreadonly;
	bool _backing__Eldelin_Broker_Api_TagLite_isdeletable;
	bool _backing__Eldelin_Broker_Api_TagLite_isavailable;
	DateTime _backing__Eldelin_Broker_Api_TagLite_createdtime;
	DateTime _backing__Eldelin_Broker_Api_TagLite_modifiedtime;
	DataList<TagLite> _backing__Eldelin_Broker_Api_TagLite_tags;
	Sooid _backing__Eldelin_Broker_Api_TagBase_tagid;
	Broker _backing__Eldelin_Broker_Api_TagBase_broker;

	/* ---- Special-case event property. ------------------------------------------------------ */

	static Event<Action<TagLite>> Eldelin_Broker_Api_TagLite_ChangedEvent = new Event<Action<TagLite>>();

	/* ---- Instance ctor, teardown, copy and mandatory live type accessors. ------------------ */

	internal Eldelin_Broker_Api_ExplicitTagLite_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }
	/// <summary>
	/// MemberwiseClone is shallow: the copy gets its own fields but shares the Profile, tag list
	/// and Broker objects that the original references.
	/// </summary>
	protected override Eldelin_Broker_Api_ExplicitTagLite_Proxy Copy() { var h = (Eldelin_Broker_Api_ExplicitTagLite_Proxy) MemberwiseClone(); return h; }

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Returns every backing field to its default. A later Populate then leaves any property absent
	/// from the update at null, false, DateTime.MinValue or default(Sooid) instead of its previous
	/// value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_TagLite_filterkey = null;
		_backing__Eldelin_Broker_Api_TagLite_sortkey = null;
		_backing__Eldelin_Broker_Api_TagLite_name = null;
		_backing__Eldelin_Broker_Api_TagLite_profile = null;
		_backing__Eldelin_Broker_Api_TagLite_type = null;
		_backing__Eldelin_Broker_Api_TagLite_subtype = null;
		_backing__Eldelin_Broker_Api_TagLite_isreadonly = false;
		_backing__Eldelin_Broker_Api_TagLite_isdeletable = false;
		_backing__Eldelin_Broker_Api_TagLite_isavailable = false;
		// new DateTime() is DateTime.MinValue, which is what a time property reads as when an
		// update omits it.
		_backing__Eldelin_Broker_Api_TagLite_createdtime = new DateTime();
		_backing__Eldelin_Broker_Api_TagLite_modifiedtime = new DateTime();
		_backing__Eldelin_Broker_Api_TagLite_tags = null;
		_backing__Eldelin_Broker_Api_TagBase_tagid = default(Sooid);
		_backing__Eldelin_Broker_Api_TagBase_broker = null;
	}
	/// <summary>
	/// Reads from r starting at pos and leaves pos just past the terminating zero id. Each entry is
	/// a flexible-width property id followed by its value, and props maps that id to a LocalId that
	/// selects the field. Example: the entries 3, a string, 7, a boolean, then 0 set only name and
	/// isreadonly. On a non-initial call every other field stays at its Reset default.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, Byte[] r, ref int pos) {
		// An initial call decodes onto the freshly constructed fields. Only later calls invoke
		// WriteBarrier(false) and Reset before decoding.
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		int pid;
		// Id 0 ends the list, so props[0] is never looked up. Any other id must be a valid index
		// into props, or the array access throws IndexOutOfRangeException.
		while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var p = props[pid];
			switch (p.LocalId) {
				case 1: _backing__Eldelin_Broker_Api_TagLite_filterkey = RemotingUtils.ReadString(r, ref pos); break;
				case 2: _backing__Eldelin_Broker_Api_TagLite_sortkey = RemotingUtils.ReadString(r, ref pos); break;
				case 3: _backing__Eldelin_Broker_Api_TagLite_name = RemotingUtils.ReadString(r, ref pos); break;
				// Object references are read through the context from the same buffer and
				// position. The cast throws InvalidCastException if the context returns an object
				// of another type.
				case 4: _backing__Eldelin_Broker_Api_TagLite_profile = (Profile) _cx.GetObject(r, ref pos); break;
				case 5: _backing__Eldelin_Broker_Api_TagLite_type = RemotingUtils.ReadString(r, ref pos); break;
				case 6: _backing__Eldelin_Broker_Api_TagLite_subtype = RemotingUtils.ReadString(r, ref pos); break;
				case 7: _backing__Eldelin_Broker_Api_TagLite_isreadonly = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 8: _backing__Eldelin_Broker_Api_TagLite_isdeletable = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 9: _backing__Eldelin_Broker_Api_TagLite_isavailable = RemotingUtils.ReadBoolean(r, ref pos); break;
				case 10: _backing__Eldelin_Broker_Api_TagLite_createdtime = RemotingUtils.ReadDateTime(r, ref pos); break;
				case 11: _backing__Eldelin_Broker_Api_TagLite_modifiedtime = RemotingUtils.ReadDateTime(r, ref pos); break;
				case 12: _backing__Eldelin_Broker_Api_TagLite_tags = (DataList<TagLite>) _cx.GetObject(r, ref pos); break;
				case 13: _backing__Eldelin_Broker_Api_TagBase_tagid = RemotingUtils.ReadSooid(r, ref pos); break;
				case 14: _backing__Eldelin_Broker_Api_TagBase_broker = (Broker) _cx.GetObject(r, ref pos); break;
				// A property with no local field is still consumed by Skip, so pos stays aligned
				// with the next id.
				default: p.Skip(r, ref pos); break;
			}
		}
		// Fires after all entries are decoded and passes this proxy to each handler. Initial
		// population raises no event.
		if (!initial) FireEvent<Action<TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, h => h(this));
		return;
	}
	/// <summary>
	/// The switch has no case except default, so every eid throws MissingEventException with the id
	/// in its message.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, Byte[] r, ref int pos) {
		switch (eid) {
		default: throw new MissingEventException("unknown event id: " + eid);
		}
	}

	/* ---- Event TagLite.Changed [Action<TagLite>]: interface implementation. ---------------- */

	event Action<TagLite> TagLite.Changed { add { AddHandler<Action<TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, value); } remove { RemoveHandler<Action<TagLite>>(Eldelin_Broker_Api_TagLite_ChangedEvent, value); } }

	/* ---- Property TagLite.FilterKey [String]: interface implementation. -------------------- */

	string TagLite.FilterKey { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_filterkey); } }

	/* ---- Property TagLite.SortKey [String]: interface implementation. ---------------------- */

	string TagLite.SortKey { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_sortkey); } }

	/* ---- Property TagLite.Name [String]: interface implementation. ------------------------ */

	string TagLite.Name { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_name); } }

	/* ---- Property TagLite.Profile [Profile]: interface implementation. -------------------- */

	Profile TagLite.Profile { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_profile); } }

	/* ---- Property TagLite.Type [String]: interface implementation. ------------------------- */

	string TagLite.Type { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_type); } }

	/* ---- Property TagLite.Subtype [String]: interface implementation. ---------------------- */

	string TagLite.Subtype { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_subtype); } }

	/* ---- Property TagLite.IsReadOnly [Boolean]: interface implementation. ------------------ */

	bool TagLite.IsReadOnly { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isreadonly); } }

	/* ---- Property TagLite.IsDeletable [Boolean]: interface implementation. ----------------- */

	bool TagLite.IsDeletable { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isdeletable); } }

	/* ---- Property TagLite.IsAvailable [Boolean]: interface implementation. ----------------- */

	bool TagLite.IsAvailable { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_isavailable); } }

	/* ---- Property TagLite.CreatedTime [DateTime]: interface implementation. ---------------- */

	DateTime TagLite.CreatedTime { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_createdtime); } }

	/* ---- Property TagLite.ModifiedTime [DateTime]: interface implementation. --------------- */

	DateTime TagLite.ModifiedTime { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_modifiedtime); } }

	/* ---- Property TagLite.Tags [DataList<TagLite>]: interface implementation. -------------- */

	DataList<TagLite> TagLite.Tags { get { return Read(self => self._backing__Eldelin_Broker_Api_TagLite_tags); } }

	/* ---- Property TagBase.TagId [Sooid]: interface implementation. ------------------------- */

	Sooid TagBase.TagId { get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_tagid); } }

	/* ---- Property TagBase.Broker [Broker]: interface implementation. ----------------------- */

	Broker TagBase.Broker { get { return Read(self => self._backing__Eldelin_Broker_Api_TagBase_broker); } }
}
