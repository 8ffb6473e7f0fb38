using System;
using System.IO;
using System.Linq;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using MusicDb;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_Profile_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Profile_Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.Profile {
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	private readonly long _oid;
	internal Eldelin_Broker_Api_Profile_Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, long oid) { _cx = cx; _oid = oid;}
	/// <summary>
	/// MemberwiseClone is a shallow copy, so the clone shares the same context, object id and
	/// referenced objects such as the Image.
	/// </summary>
	protected override Eldelin_Broker_Api_Profile_Proxy Copy() {
		Eldelin_Broker_Api_Profile_Proxy z = (Eldelin_Broker_Api_Profile_Proxy)MemberwiseClone();
		return z;
	}

	Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context { get {
		return _cx;
	}}

	long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId { get {
		return _oid;
	}}

	/// <summary>
	/// Called before a non-initial Populate so that any property absent from the update ends up
	/// default or null rather than keeping its earlier value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_Profile_profileid = default(System.Sooid);
		_backing__Eldelin_Broker_Api_Profile_name = null;
		_backing__Eldelin_Broker_Api_Profile_image = null;
		_backing__Eldelin_Broker_Api_Profile_birthdate = null;
		_backing__Eldelin_Broker_Api_Profile_scrobblertoken = null;
		_backing__Eldelin_Broker_Api_Profile_facebookauth = null;
		_backing__Eldelin_Broker_Api_Profile_twitterauth = null;
	}

	static private Event<System.Action<Eldelin.Broker.Api.Profile>> Eldelin_Broker_Api_Profile_ChangedEvent = new Event<System.Action<Eldelin.Broker.Api.Profile>>();
	private System.Sooid _backing__Eldelin_Broker_Api_Profile_profileid;
	private string _backing__Eldelin_Broker_Api_Profile_name;
	private Eldelin.Broker.Api.Image _backing__Eldelin_Broker_Api_Profile_image;
	private string _backing__Eldelin_Broker_Api_Profile_birthdate;
	private string _backing__Eldelin_Broker_Api_Profile_scrobblertoken;
	private string _backing__Eldelin_Broker_Api_Profile_facebookauth;
	private string _backing__Eldelin_Broker_Api_Profile_twitterauth;
	/// <summary>
	/// The buffer is a list of property entries ended by a zero index. On an update (initial
	/// false), the barrier is taken and all fields are cleared before decoding, and Changed fires
	/// only after the whole list has been read.
	/// </summary>
	internal void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
		if (!initial) {
			WriteBarrier(false);
			Reset();
		}
		// Each index selects a PropertyMapping from props, and its LocalId picks the field. For
		// example, an index i with props[i].LocalId == 2 reads a string into the name field and
		// then continues at the advanced pos.
		for (int i = RemotingUtils.ReadFlexInt(r, ref pos); i != 0; i = RemotingUtils.ReadFlexInt(r, ref pos)) {
			PropertyMapping prop = props[i];
			switch (prop.LocalId) {
				case 1:
					_backing__Eldelin_Broker_Api_Profile_profileid = RemotingUtils.ReadSooid(r, ref pos);
					break;
				case 2:
					_backing__Eldelin_Broker_Api_Profile_name = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3:
					_backing__Eldelin_Broker_Api_Profile_image = (Eldelin.Broker.Api.Image)_cx.GetObject(r, ref pos);
					break;
				case 4:
					_backing__Eldelin_Broker_Api_Profile_birthdate = RemotingUtils.ReadString(r, ref pos);
					break;
				case 5:
					_backing__Eldelin_Broker_Api_Profile_scrobblertoken = RemotingUtils.ReadString(r, ref pos);
					break;
				case 6:
					_backing__Eldelin_Broker_Api_Profile_facebookauth = RemotingUtils.ReadString(r, ref pos);
					break;
				case 7:
					_backing__Eldelin_Broker_Api_Profile_twitterauth = RemotingUtils.ReadString(r, ref pos);
					break;
				// Unrecognised LocalIds are still consumed through Skip, which keeps pos aligned
				// with the next entry.
				default:
					prop.Skip(r, ref pos);
					break;
			}
		}
		if (!initial) {
			FireEvent<System.Action<Eldelin.Broker.Api.Profile>>(Eldelin_Broker_Api_Profile_ChangedEvent, h => h(this));
		}
	}

	/// <summary>
	/// No event ids are handled here, so every id that reaches this method throws.
	/// </summary>
	void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
		switch (eid) {
			default:
				throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid);
		}
	}

	event Action<Eldelin.Broker.Api.Profile> Eldelin.Broker.Api.Profile.Changed {
		add { AddHandler<System.Action<Eldelin.Broker.Api.Profile>>(Eldelin_Broker_Api_Profile_ChangedEvent, value); }
		remove { RemoveHandler<System.Action<Eldelin.Broker.Api.Profile>>(Eldelin_Broker_Api_Profile_ChangedEvent, value); }
	}

	/// <summary>
	/// The edit is serialized into the payload and sent as remote method 62. The remote call is
	/// made even when cb_result is null, and in that case the result is dropped.
	/// </summary>
	void Eldelin.Broker.Api.Profile.Edit(Eldelin.Broker.Api.ProfileEdit edit, Base.ResultCallback cb_result) {
		Post(clientcx => {
			using (MemoryStream w = new MemoryStream()) {
				_cx.PutObject(edit, w, false);
				// The callback runs wherever CallMethod delivers it, so the user callback is
				// posted back to clientcx.
				_cx.CallMethod(_oid, 62, w.ToArray(), new Base.ResultCallback<byte[]>(result => {
					if (cb_result != null)
						clientcx.Post(() => cb_result(new Base.Result(result)));
				}));
			}
		});
	}

	/// <summary>
	/// Remote method 63 is called with an empty payload, because the MemoryStream is never written
	/// to.
	/// </summary>
	void Eldelin.Broker.Api.Profile.Delete(Base.ResultCallback cb_result) {
		Post(clientcx => {
			using (MemoryStream w = new MemoryStream()) {
				_cx.CallMethod(_oid, 63, w.ToArray(), new Base.ResultCallback<byte[]>(result => {
					if (cb_result != null)
						clientcx.Post(() => cb_result(new Base.Result(result)));
				}));
			}
		});
	}

	/// <summary>
	/// Each getter returns the value stored by the most recent Populate, or the default or null
	/// value left by Reset.
	/// </summary>
	System.Sooid Eldelin.Broker.Api.Profile.ProfileId { get {
		return Read<System.Sooid>(self => self._backing__Eldelin_Broker_Api_Profile_profileid);
	}}

	string Eldelin.Broker.Api.Profile.Name { get {
		return Read<string>(self => self._backing__Eldelin_Broker_Api_Profile_name);
	}}

	Eldelin.Broker.Api.Image Eldelin.Broker.Api.Profile.Image { get {
		return Read<Eldelin.Broker.Api.Image>(self => self._backing__Eldelin_Broker_Api_Profile_image);
	}}

	string Eldelin.Broker.Api.Profile.BirthDate { get {
		return Read<string>(self => self._backing__Eldelin_Broker_Api_Profile_birthdate);
	}}

	string Eldelin.Broker.Api.Profile.ScrobblerToken { get {
		return Read<string>(self => self._backing__Eldelin_Broker_Api_Profile_scrobblertoken);
	}}

	string Eldelin.Broker.Api.Profile.FacebookAuth { get {
		return Read<string>(self => self._backing__Eldelin_Broker_Api_Profile_facebookauth);
	}}

	string Eldelin.Broker.Api.Profile.TwitterAuth { get {
		return Read<string>(self => self._backing__Eldelin_Broker_Api_Profile_twitterauth);
	}}
}
