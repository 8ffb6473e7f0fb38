/*
 * Client-side proxies for two remote broker objects, a message and a messaging service. Each proxy
 * holds a remoting context and an object id that name the remote instance. Property values are
 * cached in backing fields: Populate fills them from a byte buffer, and the property getters
 * return them through Read without contacting the remote side. Methods build an argument buffer
 * inside Post and send it with CallMethod under a fixed numeric method id. When a reply arrives,
 * it is wrapped in a Result and passed to the caller's callback.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using System;
using System.IO;
using Base;
using Eldelin.Concurrency;
using Message = Zalsabex.Broker.Api.Message;

#pragma warning disable 436,260
#region Message proxy
/// <summary>
/// Proxy for one remote message, named by the pair of _cx and _oid, which never change after
/// construction.
/// </summary>
public class Eldelin_Broker_Api_Message_Proxy : SharedObject<Eldelin_Broker_Api_Message_Proxy, RemotingThread>, IReferenceTypeProxy, Message
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	internal Eldelin_Broker_Api_Message_Proxy(IRemotingContext cx, long oid)
	{
		this._cx = cx;
		this._oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the copy shares the same list, dictionary and rule instances
	/// as the original.
	/// </summary>
	protected override Eldelin_Broker_Api_Message_Proxy Copy()
	{
		var tmp = (Eldelin_Broker_Api_Message_Proxy)MemberwiseClone();
		return tmp;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return this._cx; } }
	long IReferenceTypeProxy.ObjectId { get { return this._oid; } }

	#region Convenience method to reset backing fields for reset/init

	/// <summary>
	/// Sets every cached property back to null or to the default status so that the next Populate
	/// starts empty.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_Message_templates = null;
		_backing__Eldelin_Broker_Api_Message_userdata = null;
		_backing__Eldelin_Broker_Api_Message_tags = null;
		_backing__Eldelin_Broker_Api_Message_rule = null;
		_backing__Eldelin_Broker_Api_Message_expiresat = null;
		_backing__Eldelin_Broker_Api_Message_createdat = null;
		_backing__Eldelin_Broker_Api_Message_status = default(MessageStatus);
	}

	#endregion

	#region Property sync connectors

	/// <summary>
	/// Reads property ids until it meets a 0 id, and advances pos past every byte it uses. Each id
	/// indexes props, and the mapping's LocalId selects the field to set. For example, a buffer
	/// holding id 3, a tags object and then 0 sets only the tags and leaves the other fields as
	/// Reset left them.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		// On an update the fields are cleared first, so any property the update leaves out ends up
		// null or default rather than keeping its old value.
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		int pid;
		// Id 0 ends the loop, so it never reaches props. An id beyond the end of props makes the
		// indexing throw.
		while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[pid];
			switch (p.LocalId)
			{
				case 1:
					this._backing__Eldelin_Broker_Api_Message_templates = (DataList<MessageTemplate>)(this._cx.GetObject(r, ref pos));
					break;
				case 2:
					this._backing__Eldelin_Broker_Api_Message_userdata = (DataDictionary<string, string>)(this._cx.GetObject(r, ref pos));
					break;
				case 3:
					this._backing__Eldelin_Broker_Api_Message_tags = (DataList<string>)(this._cx.GetObject(r, ref pos));
					break;
				case 4:
					this._backing__Eldelin_Broker_Api_Message_rule = (Rule)(this._cx.GetObject(r, ref pos));
					break;
				case 5:
					this._backing__Eldelin_Broker_Api_Message_expiresat = RemotingUtils.ReadOptionalDateTime(r, ref pos);
					break;
				case 6:
					this._backing__Eldelin_Broker_Api_Message_createdat = RemotingUtils.ReadOptionalDateTime(r, ref pos);
					break;
				case 7:
					// The integer is cast to the enum without a range check, so a value the enum
					// does not name still passes through.
					this._backing__Eldelin_Broker_Api_Message_status = (MessageStatus)(RemotingUtils.ReadInteger(r, ref pos));
					break;
				default:
					// A mapping with an unknown LocalId is still consumed by Skip, which keeps pos
					// in step with the buffer for the ids that follow.
					p.Skip(r, ref pos);
					break;
			}
		}

		// Changed fires only after an update, never after the initial fill.
		if (!initial)
		{
			FireEvent(Eldelin_Broker_Api_Message_ChangedEvent, h => h((Message)this));
		}
	}
	#endregion

	#region EventNotification

	/// <summary>
	/// This type declares no events, so every event id throws.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}
	#endregion

	#region Event Message.Changed
	/// <summary>
	/// The field is static, so one Event object serves every proxy of this class.
	/// </summary>
	private static Event<Action<Message>> Eldelin_Broker_Api_Message_ChangedEvent = new Event<Action<Message>>();

	event Action<Message> Message.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_Message_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_Message_ChangedEvent, value); }
	}
	#endregion

	#region Method Message.NotifySeen
	/// <summary>
	/// Sends method id 39 with an empty argument buffer and no result callback.
	/// </summary>
	void Message.NotifySeen()
	{
		Post(clientcx => {
			using (var output = new MemoryStream())
			{
				this._cx.CallMethod(_oid, 39, output.ToArray());
			}
		});
	}
	#endregion

	#region Method Message.NotifyEngaged
	/// <summary>
	/// Same pattern as NotifySeen, using method id 40.
	/// </summary>
	void Message.NotifyEngaged()
	{
		Post(clientcx => {
			using (var output = new MemoryStream())
			{
				this._cx.CallMethod(_oid, 40, output.ToArray());
			}
		});
	}
	#endregion

	#region Method Message.Dismiss
	/// <summary>
	/// Same pattern as NotifySeen, using method id 41.
	/// </summary>
	void Message.Dismiss()
	{
		Post(clientcx => {
			using (var output = new MemoryStream())
			{
				this._cx.CallMethod(_oid, 41, output.ToArray());
			}
		});
	}
	#endregion

	#region Property Message.Templates
	/// <summary>
	/// Like the other getters below, this returns the cached value that Populate set, or null if
	/// the property was absent or has been reset.
	/// </summary>
	DataList<MessageTemplate> Message.Templates { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_templates); } }
	#endregion

	#region Property Message.UserData
	DataDictionary<string, string> Message.UserData { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_userdata); } }
	#endregion

	#region Property Message.Tags
	DataList<string> Message.Tags { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_tags); } }
	#endregion

	#region Property Message.Rule
	Rule Message.Rule { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_rule); } }
	#endregion

	#region Property Message.ExpiresAt
	DateTime? Message.ExpiresAt { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_expiresat); } }
	#endregion

	#region Property Message.CreatedAt
	DateTime? Message.CreatedAt { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_createdat); } }
	#endregion

	#region Property Message.Status
	MessageStatus Message.Status { get { return Read(self => self._backing__Eldelin_Broker_Api_Message_status); } }
	#endregion

	#region Property backing fields

	DataList<MessageTemplate> _backing__Eldelin_Broker_Api_Message_templates;
	DataDictionary<string, string> _backing__Eldelin_Broker_Api_Message_userdata;
	DataList<string> _backing__Eldelin_Broker_Api_Message_tags;
	Rule _backing__Eldelin_Broker_Api_Message_rule;
	DateTime? _backing__Eldelin_Broker_Api_Message_expiresat;
	DateTime? _backing__Eldelin_Broker_Api_Message_createdat;
	MessageStatus _backing__Eldelin_Broker_Api_Message_status;

	#endregion
}
#endregion
#region Messaging proxy
/// <summary>
/// Proxy for the remote messaging service, built on the same context, object id and backing-field
/// scheme as the message proxy.
/// </summary>
public class Eldelin_Broker_Api_Messaging_Proxy : SharedObject<Eldelin_Broker_Api_Messaging_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Messaging
{
	private readonly IRemotingContext _cx;
	private readonly long _oid;

	internal Eldelin_Broker_Api_Messaging_Proxy(IRemotingContext cx, long oid)
	{
		this._cx = cx;
		this._oid = oid;
	}

	protected override Eldelin_Broker_Api_Messaging_Proxy Copy()
	{
		var tmp = (Eldelin_Broker_Api_Messaging_Proxy)MemberwiseClone();
		return tmp;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return this._cx; } }
	long IReferenceTypeProxy.ObjectId { get { return this._oid; } }

	#region Convenience method to reset backing fields for reset/init

	/// <summary>
	/// Clears the single cached property before an update is applied.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_Messaging_messages = null;
	}

	#endregion

	#region Property sync connectors

	/// <summary>
	/// Uses the same id-terminated loop as the message proxy, where LocalId 1 holds the message
	/// list and any other id is skipped.
	/// </summary>
	internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
	{
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		int pid;
		while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[pid];
			switch (p.LocalId)
			{
				case 1:
					this._backing__Eldelin_Broker_Api_Messaging_messages = (DataList<Message>)(this._cx.GetObject(r, ref pos));
					break;
				default:
					p.Skip(r, ref pos);
					break;
			}
		}

		if (!initial)
		{
			FireEvent(Eldelin_Broker_Api_Messaging_ChangedEvent, h => h((Zalsabex.Broker.Api.Messaging)this));
		}
	}
	#endregion

	#region EventNotification

	void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}
	#endregion

	#region Event Messaging.Changed
	private static Event<Action<Zalsabex.Broker.Api.Messaging>> Eldelin_Broker_Api_Messaging_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Messaging>>();

	event Action<Zalsabex.Broker.Api.Messaging> Zalsabex.Broker.Api.Messaging.Changed
	{
		add { AddHandler(Eldelin_Broker_Api_Messaging_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_Messaging_ChangedEvent, value); }
	}
	#endregion

	#region Method Zalsabex.Broker.Api.Messaging.RegisterDevice
	/// <summary>
	/// The seven strings are written in parameter order, from id through language, and the receiver
	/// reads them in that same order, so reordering them breaks the call. Sends method id 37.
	/// </summary>
	void Zalsabex.Broker.Api.Messaging.RegisterDevice(string id, string token, string userid, string platform, string version, string product, string language, ResultCallback cb_result)
	{
		Post(clientcx => {
			using (var output = new MemoryStream())
			{
				RemotingUtils.WriteString(id, output);
				RemotingUtils.WriteString(token, output);
				RemotingUtils.WriteString(userid, output);
				RemotingUtils.WriteString(platform, output);
				RemotingUtils.WriteString(version, output);
				RemotingUtils.WriteString(product, output);
				RemotingUtils.WriteString(language, output);
				this._cx.CallMethod(_oid, 37, output.ToArray(), new ResultCallback<byte[]>(result => {
					// A null callback means the reply is dropped. Otherwise the callback runs
					// through clientcx.Post instead of being called directly inside the reply
					// handler.
					if (cb_result != null) clientcx.Post((() => cb_result(new Result(result))));
				}
				));
			}
		});
	}
	#endregion

	#region Method Zalsabex.Broker.Api.Messaging.GetMessages
	/// <summary>
	/// Sends method id 38 with no arguments and handles the reply the same way as RegisterDevice.
	/// </summary>
	void Zalsabex.Broker.Api.Messaging.GetMessages(ResultCallback cb_result)
	{
		Post(clientcx => {
			using (var output = new MemoryStream())
			{
				this._cx.CallMethod(_oid, 38, output.ToArray(), new ResultCallback<byte[]>(result => {
					if (cb_result != null) clientcx.Post((() => cb_result(new Result(result))));
				}
				));
			}
		});
	}
	#endregion

	#region Property Zalsabex.Broker.Api.Messaging.Messages
	/// <summary>
	/// Returns the cached list from the last Populate, which is null after a Reset if the update
	/// did not include it.
	/// </summary>
	DataList<Message> Zalsabex.Broker.Api.Messaging.Messages { get { return Read(self => self._backing__Eldelin_Broker_Api_Messaging_messages); } }
	#endregion

	#region Property backing fields

	DataList<Message> _backing__Eldelin_Broker_Api_Messaging_messages;

	#endregion
}
#endregion
#pragma warning restore 436,260
