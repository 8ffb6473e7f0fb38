/*
 * Client-side proxy that stands for a remote Account object reached through an IRemotingContext
 * and identified by an object id. Populate fills cached backing fields from a byte buffer of
 * property id/value pairs, and the interface getters return those cached values through Read
 * without a remote call. CreateProfile and Edit serialize their argument, send it with CallMethod
 * under a fixed method id, and post the decoded result to the caller's callback. Server-pushed
 * events arrive through NotifyEvent and are raised to ProfileDeleted handlers, while each
 * non-initial Populate raises Changed.
 */
#pragma warning disable 109
using System;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_Account_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Account_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, global::Zalsabex.Broker.Api.Account
{
	/// <summary>
	/// Context used for every decode (GetObject), encode (PutObject) and remote call made by this
	/// proxy.
	/// </summary>
	readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
	/// <summary>
	/// Remote object id passed as the target of each CallMethod and exposed through
	/// IReferenceTypeProxy.ObjectId.
	/// </summary>
	readonly long _oid;

	internal Eldelin_Broker_Api_Account_Proxy (global::Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}
	
	/// <summary>
	/// MemberwiseClone makes a shallow copy, so the copy keeps the same _cx and _oid and shares the
	/// references held in the backing fields.
	/// </summary>
	protected override Eldelin_Broker_Api_Account_Proxy Copy ()
	{
		var copy = (Eldelin_Broker_Api_Account_Proxy)MemberwiseClone ();
		return copy;
	}
	
	global::Zalsabex.Broker.Remoting.IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } } 
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Static, so one Event object per event serves every instance of this class; AddHandler and
	/// RemoveHandler are given the instance along with it.
	/// </summary>
	static Event<System.Action<global::Zalsabex.Broker.Api.Account, global::Zalsabex.Broker.Api.Profile>> Eldelin_Broker_Api_Account_ProfileDeletedEvent = new Event<System.Action<global::Zalsabex.Broker.Api.Account, global::Zalsabex.Broker.Api.Profile>> ();
	static Event<System.Action<global::Zalsabex.Broker.Api.Account>> Eldelin_Broker_Api_Account_ChangedEvent = new Event<System.Action<global::Zalsabex.Broker.Api.Account>> ();
	
	string _backing__Eldelin_Broker_Api_Account_userid;
	string _backing__Eldelin_Broker_Api_Account_token;
	string _backing__Eldelin_Broker_Api_Account_firstname;
	string _backing__Eldelin_Broker_Api_Account_lastname;
	string _backing__Eldelin_Broker_Api_Account_country2iso;
	string _backing__Eldelin_Broker_Api_Account_email;
	bool _backing__Eldelin_Broker_Api_Account_joinmailinglist;
	global::Zalsabex.Broker.Api.LicenseExpiringSoon _backing__Eldelin_Broker_Api_Account_expiringsoon;
	global::Zalsabex.Broker.Api.Nag _backing__Eldelin_Broker_Api_Account_nag;
	bool _backing__Eldelin_Broker_Api_Account_isburnin;
	global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Profile> _backing__Eldelin_Broker_Api_Account_profiles;
	
	/// <summary>
	/// Clears every cached property to its default (null for strings and object references, false
	/// for bools).
	/// </summary>
	internal void Reset ()
	{
		_backing__Eldelin_Broker_Api_Account_userid = default(string);
		_backing__Eldelin_Broker_Api_Account_token = default(string);
		_backing__Eldelin_Broker_Api_Account_firstname = default(string);
		_backing__Eldelin_Broker_Api_Account_lastname = default(string);
		_backing__Eldelin_Broker_Api_Account_country2iso = default(string);
		_backing__Eldelin_Broker_Api_Account_email = default(string);
		_backing__Eldelin_Broker_Api_Account_joinmailinglist = default(bool);
		_backing__Eldelin_Broker_Api_Account_expiringsoon = default(global::Zalsabex.Broker.Api.LicenseExpiringSoon);
		_backing__Eldelin_Broker_Api_Account_nag = default(global::Zalsabex.Broker.Api.Nag);
		_backing__Eldelin_Broker_Api_Account_isburnin = default(bool);
		_backing__Eldelin_Broker_Api_Account_profiles = default(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Profile>);
	}

	/// <summary>
	/// Reads a sequence of flex-int property ids, each followed by its value, until an id of 0;
	/// props maps the wire id to a LocalId. For example, if props[k].LocalId is 6, the id k is
	/// followed by a string that becomes the email. pos is advanced by reference, so the caller
	/// continues after the terminator.
	/// </summary>
	internal void Populate (PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// For an update, as opposed to the first fill, WriteBarrier runs before any field is
		// cleared or written.
		if (!initial)
		{
			WriteBarrier (false);
			// Reset makes an update replace the whole state: a property absent from the stream
			// reads as null or false afterwards, not as its previous value.
			Reset ();
		}
		int id;
		// Id 0 only ends the list and never indexes props.
		while ((id = RemotingUtils.ReadFlexInt (r, ref pos)) != 0)
		{
			var pinfo = props[id];
			switch (pinfo.LocalId)
			{
			case 1:
				_backing__Eldelin_Broker_Api_Account_userid = RemotingUtils.ReadString (r, ref pos);
				break;
			case 2:
				_backing__Eldelin_Broker_Api_Account_token = RemotingUtils.ReadString (r, ref pos);
				break;
			case 3:
				_backing__Eldelin_Broker_Api_Account_firstname = RemotingUtils.ReadString (r, ref pos);
				break;
			case 4:
				_backing__Eldelin_Broker_Api_Account_lastname = RemotingUtils.ReadString (r, ref pos);
				break;
			case 5:
				_backing__Eldelin_Broker_Api_Account_country2iso = RemotingUtils.ReadString (r, ref pos);
				break;
			case 6:
				_backing__Eldelin_Broker_Api_Account_email = RemotingUtils.ReadString (r, ref pos);
				break;
			case 7:
				_backing__Eldelin_Broker_Api_Account_joinmailinglist = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 8:
				_backing__Eldelin_Broker_Api_Account_expiringsoon = (global::Zalsabex.Broker.Api.LicenseExpiringSoon)_cx.GetObject (r, ref pos);
				break;
			case 9:
				_backing__Eldelin_Broker_Api_Account_nag = (global::Zalsabex.Broker.Api.Nag)_cx.GetObject (r, ref pos);
				break;
			case 10:
				_backing__Eldelin_Broker_Api_Account_isburnin = RemotingUtils.ReadBoolean (r, ref pos);
				break;
			case 11:
				_backing__Eldelin_Broker_Api_Account_profiles = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Profile>)_cx.GetObject (r, ref pos);
				break;
			default:
				// Unknown local ids still have their value consumed by Skip, so pos stays aligned
				// on the next property id.
				pinfo.Skip(r, ref pos);
				break;
			}
		}
		// Changed is raised only for updates and only after every field in the stream has been
		// written, so handlers read the complete new state.
		if (!initial)
		{
			FireEvent (Eldelin_Broker_Api_Account_ChangedEvent, h => h (this));
		}
	}

	/// <summary>
	/// Event id 31 is the only one handled; its payload is a single Profile object decoded from r.
	/// Any other id throws MissingEventException naming the id.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent (int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
		case 31:
			var arg_arg2 = (global::Zalsabex.Broker.Api.Profile)_cx.GetObject (r, ref pos);
			FireEvent (Eldelin_Broker_Api_Account_ProfileDeletedEvent, h => h (this, arg_arg2));
			break;
		default:
			throw new Zalsabex.Broker.Remoting.MissingEventException ("unknown event id: " + eid);
		}
	}
	
	event System.Action<global::Zalsabex.Broker.Api.Account, global::Zalsabex.Broker.Api.Profile> global::Zalsabex.Broker.Api.Account.ProfileDeleted
	{
		add { AddHandler (Eldelin_Broker_Api_Account_ProfileDeletedEvent, value); }
		remove { RemoveHandler (Eldelin_Broker_Api_Account_ProfileDeletedEvent, value); }
	}
	
	event System.Action<global::Zalsabex.Broker.Api.Account> global::Zalsabex.Broker.Api.Account.Changed
	{
		add { AddHandler (Eldelin_Broker_Api_Account_ChangedEvent, value); }
		remove { RemoveHandler (Eldelin_Broker_Api_Account_ChangedEvent, value); }
	}
	
	/// <summary>
	/// Work is queued with Post; the options are serialized and sent as remote method 60. A
	/// successful reply holds a single Profile decoded from offset 0. The callback is posted on
	/// clientcx in both outcomes, and a null cb_result still sends the call but drops the result.
	/// </summary>
	void global::Zalsabex.Broker.Api.Account.CreateProfile (global::Zalsabex.Broker.Api.ProfileCreate createoptions, Base.ResultCallback<global::Zalsabex.Broker.Api.Profile> cb_result)
	{
		Post (clientcx => {
			using (var s = new System.IO.MemoryStream ()) {
				_cx.PutObject (createoptions, s, false);
				// ToArray copies the stream's bytes before the using block disposes the stream, so
				// the reply lambda does not depend on s.
				_cx.CallMethod (_oid, 60, s.ToArray (), (Base.Result<byte[]> result) => {
					if (result . IsSuccess)
					{
						int pos = 0; var r = result.Value;
						var ret = (global::Zalsabex.Broker.Api.Profile)_cx.GetObject (r, ref pos);
						if (cb_result != null) clientcx . Post (() => cb_result (new Base.Result<global::Zalsabex.Broker.Api.Profile> (ret)));
					}
					else
					{
						// On failure the byte-array result is cast to Base.Result and rewrapped as
						// a Profile result that carries the same failure.
						if (cb_result != null) clientcx . Post (() => cb_result (new Base.Result<global::Zalsabex.Broker.Api.Profile> ((Base.Result) result)));
					}
				});
			}
		});
	}
	
	/// <summary>
	/// Same pattern as CreateProfile, sent as method 61; any reply body is ignored and only success
	/// or failure reaches cb_result.
	/// </summary>
	void global::Zalsabex.Broker.Api.Account.Edit (global::Zalsabex.Broker.Api.AccountEdit edit, Base.ResultCallback cb_result)
	{
		Post (clientcx => {
			using (var s = new System.IO.MemoryStream ()) {
				_cx.PutObject (edit, s, false);
				_cx.CallMethod (_oid, 61, s.ToArray (), (Base.Result<byte[]> result) => {
					if (cb_result != null) clientcx . Post (() => cb_result (new Base.Result (result)));
				});
			}
		});
	}
	
	/// <summary>
	/// Each getter reads the cached value from the last Populate through Read; none of them
	/// contacts the remote side.
	/// </summary>
	string global::Zalsabex.Broker.Api.Account.UserId { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_userid); } }
	string global::Zalsabex.Broker.Api.Account.Token { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_token); } }
	string global::Zalsabex.Broker.Api.Account.FirstName { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_firstname); } }
	string global::Zalsabex.Broker.Api.Account.LastName { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_lastname); } }
	string global::Zalsabex.Broker.Api.Account.Country2ISO { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_country2iso); } }
	string global::Zalsabex.Broker.Api.Account.Email { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_email); } }
	bool global::Zalsabex.Broker.Api.Account.JoinMailingList { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_joinmailinglist); } }
	global::Zalsabex.Broker.Api.LicenseExpiringSoon global::Zalsabex.Broker.Api.Account.ExpiringSoon { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_expiringsoon); } }
	global::Zalsabex.Broker.Api.Nag global::Zalsabex.Broker.Api.Account.Nag { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_nag); } }
	bool global::Zalsabex.Broker.Api.Account.IsBurnIn { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_isburnin); } }
	global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.Profile> global::Zalsabex.Broker.Api.Account.Profiles { get { return Read (self => self._backing__Eldelin_Broker_Api_Account_profiles); } }
}
