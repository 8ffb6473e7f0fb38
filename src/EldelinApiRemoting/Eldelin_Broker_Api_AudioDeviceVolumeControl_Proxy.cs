/*
 * Mirrors a remote audio volume control as a read-only local proxy that keeps six string
 * properties in backing fields. Populate decodes those fields from a reply buffer: a list of
 * property indexes, each followed by its value, ending at index 0. After the first fill, each
 * later Populate call clears all six fields before decoding, so a property missing from an update
 * reads back as null. The interface getters pass a field selector to the base class's Read instead
 * of returning the fields directly, and the proxy handles no events.
 */
using System;

using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Base;

public class Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy : Eldelin.Concurrency.SharedObject <Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.AudioDeviceVolumeControl
{
	/// <summary>
	/// Set once in the constructor and returned unchanged through IReferenceTypeProxy.Context and
	/// ObjectId.
	/// </summary>
	readonly IRemotingContext _cx;
	readonly long _oid;
	private string _backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_type;
	private string _backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_devicetype;
	private string _backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_deviceuniqueid;
	private string _backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_displayname;
	private string _backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensiondisplayname;
	private string _backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensionpublisher;

	internal Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy(IRemotingContext cx, long oid)
	{
		_cx = cx;
		_oid = oid;
	}

	/// <summary>
	/// MemberwiseClone is shallow, so the clone shares _cx and holds the same string references as
	/// this proxy.
	/// </summary>
	protected override Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy Copy() {
		var proxy = (Eldelin_Broker_Api_AudioDeviceVolumeControl_Proxy)MemberwiseClone();
		return proxy;
	}

	IRemotingContext IReferenceTypeProxy.Context
	{
		get { return _cx; }
	}

	long IReferenceTypeProxy.ObjectId
	{
		get { return _oid; }
	}

	/// <summary>
	/// Sets all six backing fields to null, the default for string.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_type = default(string);
		_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_devicetype = default(string);
		_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_deviceuniqueid = default(string);
		_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_displayname = default(string);
		_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensiondisplayname = default(string);
		_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensionpublisher = default(string);
	}

	/// <summary>
	/// props is indexed by the index read from the buffer, and the mapping's LocalId picks the
	/// field, so wire order and local numbering can differ. When the method returns, pos sits just
	/// past the terminating 0.
	/// </summary>
	internal void  Populate(PropertyMapping[] props, bool initial,  byte[] r, ref int pos)
	{
		// Only a non-initial fill calls the base class's WriteBarrier and clears the fields. An
		// initial fill writes over the nulls left by construction.
		if (!initial)
		{
			WriteBarrier(false);
			Reset();
		}

		for (;;) {
			int propix = RemotingUtils.ReadFlexInt(r, ref pos);

			// Index 0 ends the list, so props[0] is never looked up. Example: indexes 4 and 1,
			// each followed by a string, then 0, set DisplayName and Type and leave the other four
			// fields null.
			if (propix == 0) {
				break;
			}

			var p = props[propix];

			switch (p.LocalId) {
				case 1: {
// AudioDeviceVolumeControl.Type = 1
					_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_type = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 2: {
// AudioDeviceVolumeControl.DeviceType = 2
					_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_devicetype = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 3: {
// AudioDeviceVolumeControl.DeviceUniqueId = 3
					_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_deviceuniqueid = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 4: {
// AudioDeviceVolumeControl.DisplayName = 4
					_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_displayname = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 5: {
// AudioDeviceVolumeControl.ExtensionDisplayName = 5
					_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensiondisplayname = RemotingUtils.ReadString(r, ref pos); break;
				}
				case 6: {
// AudioDeviceVolumeControl.ExtensionPublisher = 6
					_backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensionpublisher = RemotingUtils.ReadString(r, ref pos); break;
				}
				// A mapping whose LocalId has no case uses its own Skip, so pos still lands on the
				// next index. Without it, the value's bytes would be read as the next index.
				default:
				{
					p.Skip(r, ref pos);
					break;
				}
			}
		}

		if (!initial)
		{
		}
	}

	/// <summary>
	/// There are no event cases, so every event id throws MissingEventException.
	/// </summary>
	void IReferenceTypeProxy.NotifyEvent(int eid,  byte[] r, ref int pos)
	{
		switch (eid)
		{
			default:
				throw new MissingEventException("unknown event id: " + eid);
		}
	}

	string AudioDeviceVolumeControl.Type
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_type); }
	}

	string AudioDeviceVolumeControl.DeviceType
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_devicetype); }
	}

	string AudioDeviceVolumeControl.DeviceUniqueId
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_deviceuniqueid); }
	}

	string AudioDeviceVolumeControl.DisplayName
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_displayname); }
	}

	string AudioDeviceVolumeControl.ExtensionDisplayName
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensiondisplayname); }
	}

	string AudioDeviceVolumeControl.ExtensionPublisher
	{
		get { return Read(_ => _._backing__Eldelin_Broker_Api_AudioDeviceVolumeControl_extensionpublisher); }
	}
}
