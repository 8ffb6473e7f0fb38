public class Eldelin_Broker_Api_Images_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Images_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Images {
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	readonly long _oid;
	string _backing__Eldelin_Broker_Api_Images_baselocalpath = null;
	string _backing__Eldelin_Broker_Api_Images_baselocaltemppath = null;
	internal Eldelin_Broker_Api_Images_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	protected override Eldelin_Broker_Api_Images_Proxy Copy()
	{
		Eldelin_Broker_Api_Images_Proxy h = (Eldelin_Broker_Api_Images_Proxy)this.MemberwiseClone();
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
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_Images_baselocalpath = null;
		_backing__Eldelin_Broker_Api_Images_baselocaltemppath = null;
	}
	/// <summary>
	/// Uses the same scheme as the image proxy: a 0-terminated list of field indices, with a
	/// barrier and a reset before any refresh. Unknown fields are skipped so pos stays aligned.
	/// </summary>
	internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		int f;
		while ((f = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var p = props[f];
			switch ((p).LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_Images_baselocalpath = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_Images_baselocaltemppath = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				default:
					(p).Skip(r, ref pos);
					break;
			}
		}
		if (!initial) {
		}
	}
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		int f;
		int g = eid;
		f = g;
		throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + (eid).ToString());
	}
	/// <summary>
	/// The whole call runs inside Post. The lambda's clientcx is where the callback is delivered,
	/// so cb_image never runs inline on the remoting side.
	/// </summary>
	void Zalsabex.Broker.Api.Images.AddImage(byte[] imagebytes, Base.ResultCallback<Zalsabex.Broker.Api.Image> cb_image)
	{
		Post((clientcx) => {
			using (var m = new System.IO.MemoryStream()) {
				Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(imagebytes, m);
				// m.ToArray copies the serialized bytes, so disposing the stream after CallMethod
				// returns doesn't affect the outgoing payload.
				_cx.CallMethod(_oid, 50, m.ToArray(), new Base.ResultCallback<byte[]>((result) => {
					if ((result).IsSuccess) {
						// A successful reply holds a single object reference at offset 0. It is
						// decoded even when cb_image is null, and the result is then dropped.
						int pos = 0;
						byte[] r = result.Value;
						var ret = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
						if (cb_image != null)
							clientcx.Post(() => cb_image((new Base.Result<Zalsabex.Broker.Api.Image>(ret))));
					}
					else {
						// A failure is rewrapped as Result<Image> from the byte-array result,
						// which carries the outcome to the caller without a value.
						if (cb_image != null)
							clientcx.Post(() => cb_image((new Base.Result<Zalsabex.Broker.Api.Image>(result))));
					}
				
				}));
			}
		
		});
	}
	string Zalsabex.Broker.Api.Images.BaseLocalPath {
		get {
			return Read<string>((self) => (self)._backing__Eldelin_Broker_Api_Images_baselocalpath);
		}
	}
	string Zalsabex.Broker.Api.Images.BaseLocalTempPath {
		get {
			return Read<string>((self) => (self)._backing__Eldelin_Broker_Api_Images_baselocaltemppath);
		}
	}
}
