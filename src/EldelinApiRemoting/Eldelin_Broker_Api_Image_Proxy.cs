public class Eldelin_Broker_Api_Image_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Image_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Image {
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	readonly long _oid;
	/// <summary>
	/// A null in any backing field means the property was absent from the last decoded stream, or
	/// no stream has been decoded yet.
	/// </summary>
	string _backing__Eldelin_Broker_Api_Image_url = null;
	string _backing__Eldelin_Broker_Api_Image_tempkey = null;
	Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_Image_broker = null;
	long? _backing__Eldelin_Broker_Api_Image_imageid = null;
	int? _backing__Eldelin_Broker_Api_Image_seq = null;
	int? _backing__Eldelin_Broker_Api_Image_originalwidth = null;
	int? _backing__Eldelin_Broker_Api_Image_originalheight = null;
	int? _backing__Eldelin_Broker_Api_Image_sizes = null;
	Zalsabex.Broker.Api.ImageFormat? _backing__Eldelin_Broker_Api_Image_originalformat = null;
	Zalsabex.Broker.Api.ImageFeatures _backing__Eldelin_Broker_Api_Image_originalfeatures = null;
	string _backing__Eldelin_Broker_Api_Image_defaultaspect = null;
	internal Eldelin_Broker_Api_Image_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the copy shares the same context, the Broker proxy
	/// and the ImageFeatures object with the original.
	/// </summary>
	protected override Eldelin_Broker_Api_Image_Proxy Copy()
	{
		Eldelin_Broker_Api_Image_Proxy h = (Eldelin_Broker_Api_Image_Proxy)this.MemberwiseClone();
		return h;
	}
	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
		get {
			return _cx;
		}
	}
	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
		get {
			return _oid;
		}
	}
	/// <summary>
	/// Clears every cached property. A following Populate then sets only the fields present in its
	/// stream, and the rest stay null instead of keeping stale values.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_Image_url = null;
		_backing__Eldelin_Broker_Api_Image_tempkey = null;
		_backing__Eldelin_Broker_Api_Image_broker = null;
		_backing__Eldelin_Broker_Api_Image_imageid = null;
		_backing__Eldelin_Broker_Api_Image_seq = null;
		_backing__Eldelin_Broker_Api_Image_originalwidth = null;
		_backing__Eldelin_Broker_Api_Image_originalheight = null;
		_backing__Eldelin_Broker_Api_Image_sizes = null;
		_backing__Eldelin_Broker_Api_Image_originalformat = null;
		_backing__Eldelin_Broker_Api_Image_originalfeatures = null;
		_backing__Eldelin_Broker_Api_Image_defaultaspect = null;
	}
	/// <summary>
	/// props maps each wire field index to a PropertyMapping whose LocalId picks the backing field.
	/// pos is advanced past everything read, so the caller can keep decoding the same buffer after
	/// this proxy's section.
	/// </summary>
	internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// WriteBarrier(false) runs before Reset and before any field is written, so clearing and
		// refilling happen only after it. On the initial fill the fields are still at their null
		// defaults, so both steps are skipped.
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		int f;
		// Reads field indices until a 0 terminator. For example, if index 3 maps to LocalId 1,
		// then the sequence 3, a string, 0 sets only the url and stops. Each index must lie within
		// props.
		while ((f = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var p = props[f];
			switch ((p).LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_Image_url = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_Image_tempkey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				case 3:
					// Object-valued properties are read as references through the remoting context
					// and cast. The cast throws if the stream names an object of another type.
					_backing__Eldelin_Broker_Api_Image_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_Image_imageid = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_Image_seq = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_Image_originalwidth = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_Image_originalheight = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 8:
					_backing__Eldelin_Broker_Api_Image_sizes = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 9:
					// The format arrives as an optional integer. Null stays null, and any other
					// value is cast to ImageFormat without a range check.
					Zalsabex.Broker.Api.ImageFormat? tmp;
					int? tmp_1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
					Zalsabex.Broker.Api.ImageFormat? tmp_2_sub_2;
					Zalsabex.Broker.Api.ImageFormat? tmp_2;
					if (tmp_1 == null) {
						tmp_2_sub_2 = null;
						tmp_2 = tmp_2_sub_2;
					}
					else {
						tmp_2_sub_2 = (Zalsabex.Broker.Api.ImageFormat)tmp_1;
						tmp_2 = tmp_2_sub_2;
					}
					tmp = tmp_2;
					Zalsabex.Broker.Api.ImageFormat? tmp_3_sub_2;
					Zalsabex.Broker.Api.ImageFormat? tmp_3;
					if (tmp == null) {
						tmp_3_sub_2 = null;
						tmp_3 = tmp_3_sub_2;
					}
					else {
						tmp_3_sub_2 = (Zalsabex.Broker.Api.ImageFormat)tmp;
						tmp_3 = tmp_3_sub_2;
					}
					_backing__Eldelin_Broker_Api_Image_originalformat = tmp_3;
					break;
				case 10:
					_backing__Eldelin_Broker_Api_Image_originalfeatures = (Zalsabex.Broker.Api.ImageFeatures)_cx.GetObject(r, ref pos);
					break;
				case 11:
					_backing__Eldelin_Broker_Api_Image_defaultaspect = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				// Fields whose LocalId this proxy doesn't know are skipped through their mapping.
				// This keeps pos aligned for the fields that follow.
				default:
					(p).Skip(r, ref pos);
					break;
			}
		}
		if (!initial) {
		}
	}
	/// <summary>
	/// Every event id throws MissingEventException, because this type handles none.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		int f;
		int g = eid;
		f = g;
		throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + (eid).ToString());
	}
	/// <summary>
	/// Each getter reads its backing field through Read, the shared-object accessor, rather than
	/// touching the field directly.
	/// </summary>
	string Zalsabex.Broker.Api.Image.Url {
		get {
			return Read<string>((self) => (self)._backing__Eldelin_Broker_Api_Image_url);
		}
	}
	string Zalsabex.Broker.Api.Image.TempKey {
		get {
			return Read<string>((self) => (self)._backing__Eldelin_Broker_Api_Image_tempkey);
		}
	}
	Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.Image.Broker {
		get {
			return Read<Zalsabex.Broker.Api.Broker>((self) => (self)._backing__Eldelin_Broker_Api_Image_broker);
		}
	}
	long? Zalsabex.Broker.Api.Image.ImageId {
		get {
			return Read<long?>((self) => (self)._backing__Eldelin_Broker_Api_Image_imageid);
		}
	}
	int? Zalsabex.Broker.Api.Image.Seq {
		get {
			return Read<int?>((self) => (self)._backing__Eldelin_Broker_Api_Image_seq);
		}
	}
	int? Zalsabex.Broker.Api.Image.OriginalWidth {
		get {
			return Read<int?>((self) => (self)._backing__Eldelin_Broker_Api_Image_originalwidth);
		}
	}
	int? Zalsabex.Broker.Api.Image.OriginalHeight {
		get {
			return Read<int?>((self) => (self)._backing__Eldelin_Broker_Api_Image_originalheight);
		}
	}
	int? Zalsabex.Broker.Api.Image.Sizes {
		get {
			return Read<int?>((self) => (self)._backing__Eldelin_Broker_Api_Image_sizes);
		}
	}
	Zalsabex.Broker.Api.ImageFormat? Zalsabex.Broker.Api.Image.OriginalFormat {
		get {
			return Read<Zalsabex.Broker.Api.ImageFormat?>((self) => (self)._backing__Eldelin_Broker_Api_Image_originalformat);
		}
	}
	Zalsabex.Broker.Api.ImageFeatures Zalsabex.Broker.Api.Image.OriginalFeatures {
		get {
			return Read<Zalsabex.Broker.Api.ImageFeatures>((self) => (self)._backing__Eldelin_Broker_Api_Image_originalfeatures);
		}
	}
	string Zalsabex.Broker.Api.Image.DefaultAspect {
		get {
			return Read<string>((self) => (self)._backing__Eldelin_Broker_Api_Image_defaultaspect);
		}
	}
}
