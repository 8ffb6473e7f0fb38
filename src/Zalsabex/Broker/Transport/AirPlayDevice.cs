/*
 * Models one discovered AirPlay receiver for the broker's transport layer. Reads go through
 * `Read`, and changes are posted to the owning thread with `Post`. Mutations are preceded by
 * `WriteBarrier` and followed by `OnChanged`, which raises `Changed`. The constructor loads the
 * persisted enabled flag and per-device settings, starts a DACP server and wires an
 * `AirPlayConnection`. That connection builds its protocol clients through `NewClient` and reports
 * connects, refusals and pairings back here. A device can lead followers: they share its stored
 * password, and their connection changes re-run product identification. The nested `Setup` class
 * stages volume and compatibility-mode edits and commits them into the device fields.
 */
namespace Zalsabex.Broker.Transport;

using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Audio.Mdns;
using Zalsabex.Concurrency;
using Base;
using Zalsabex;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Audio;

public class AirPlayDevice : SharedObject<AirPlayDevice, TransportThread>, AirPlayAudioDevice, IAudioDevice
{
	/// <summary>
	/// Set once by `Dispose`; `JoinConnect`, `Connect` and `SetDisableVolume` check it before
	/// acting.
	/// </summary>
	private Boolean _isdisposed; 
	/// <summary>
	/// Replaced only by `UpdateData` when a newer, non-equivalent record arrives; `EndpointId` and
	/// the neighborhood entry are derived from its `DeviceId`.
	/// </summary>
	private AirPlayDeviceData _data;
	private MdnsDiscovery _discovery;
	private DACPManager _dacp_manager;
	private AirPlay _airplay;
	/// <summary>
	/// Computed by `Identify` from the advertised name, the matched product's friendly name and the
	/// model.
	/// </summary>
	private String _displayname;
	private Endpoint _endpoint;
	private readonly AirPlayConnection _connection;
	private AudioDeviceCommonConfig _commonconfig;
	/// <summary>
	/// Persisted in the transport configuration under `EndpointId`; `Enable` sets it and `_Disable`
	/// clears it.
	/// </summary>
	private Boolean _isenabled;
	private DateTime _lastseen;
	private DACPServer _dacpserver;
	private EldelinSettings _setting_output_disablevolume;
	private Boolean _isdisablevolume;
	private EldelinSettings _setting_output_compatmode;
	private Boolean _iscompatmode;
	/// <summary>
	/// Updated by `UpdateData` only when a sighting carries a value; `ev_refused` uses it to choose
	/// the restricted wording of the alert.
	/// </summary>
	private Boolean _restricts_senders;
	private readonly String _machine_name;
	private Zalsabex.Broker.Api.Product _product;
	/// <summary>
	/// Follower devices managed by `SetFollowers`; their models feed `AutodetectData` and they are
	/// connected alongside this device on `Enable`.
	/// </summary>
	private CheapSet<AirPlayDevice> _followers;

	public AirPlayDevice(AirPlay airplay, MdnsDiscovery discovery, DACPManager dacp_manager, AirPlayDeviceData data)
	{
		_airplay = airplay;
		_discovery = discovery;
		_dacp_manager = dacp_manager;
		_data = data;
		_lastseen = RealTime.UtcNow;
		// The DACP server must exist before any client is built, because `NewClient` copies its
		// `DACPId` and `ActiveRemote` into every client.
		_dacpserver = new DACPServer(_dacp_manager);
		_dacpserver.Start();
		// The compatibility lambda re-reads `_iscompatmode` and `_data` on each call, so a
		// committed setting or refreshed data is seen when `ApplyClientKind` runs later.
		_connection = new AirPlayConnection(this, () => UsesCompatibilityClient(_iscompatmode, _data), NewClient, action => Post(action));
		_connection.Connected += OnConnected;
		_connection.Disconnected += OnDisconnected;
		_connection.Refused += ev_refused;
		_connection.Paired += ev_paired;
		_connection.RemoteControl += control => RemoteControl?.Invoke(control);

		// `EndpointId` hashes `_data.DeviceId`, so `_data` must be assigned before this load and
		// before the setting keys below.
		_isenabled = _airplay._module.Config.LoadAirPlayIsEnabled(EndpointId);
		_commonconfig = new AudioDeviceCommonConfig(airplay._module, this);

		// Runs before any endpoint is linked, so the first entry reports `is_enabled` false and a
		// null `zone_name`; `SetEndpoint` refreshes it.
		_UpdatePushNeighborhood();

		// Each device gets its own setting key by embedding its encoded `EndpointId`.
		_setting_output_disablevolume = new EldelinSettings($"airplay_{Sooid.Encode(EndpointId)}_isdisablevolume");
		_isdisablevolume = _setting_output_disablevolume.Bool;

		_setting_output_compatmode = new EldelinSettings($"airplay_{Sooid.Encode(EndpointId)}_iscompatmode");
		_iscompatmode = _setting_output_compatmode.Bool;

		_machine_name = _airplay._module._state.Settings.MachineName;

		// `Identify` reads `AutodetectData`, which needs `_data` and `_followers`, and it fills
		// `_product` before the vendor check below.
		Identify();
		// When the matched product's vendor has this name, the receiver's address is passed to the
		// songcast-direct module.
		if (_product != null && _product.Vendor.Name == "Linn")
		{
			_airplay._module._songcast_direct.NotifyLikelyOpenhomeIP(data.Address);
		}
	}

	/// <summary>
	/// Compatibility mode speaks AirPlay 1 and is only chosen for receivers
	/// that render AirPlay 1 audio.
	/// </summary>
	internal static Boolean UsesCompatibilityClient(Boolean compatModeSetting, AirPlayDeviceData data)
	{
		// Both conditions must hold. For example, the setting is on but the receiver renders no
		// AirPlay 1 audio: the result is false and a V2 client is built.
		return compatModeSetting && ProtocolPolicy.RendersAirPlay1Audio(data);
	}

	/// <summary>
	/// Does nothing for this device itself or for a follower already present, so repeated
	/// `SetFollowers` calls never subscribe twice.
	/// </summary>
	void AddFollower(AirPlayDevice follower)
	{
		// For our own endpoint
		if (follower == this)
			return;

		// Add to list
		if (!_followers.Contains(follower))
		{
			// Seed each follower with the leader's password.
			_airplay._module.Config.TryLoadAirPlayPassword(this.EndpointId, out var password);
			// The follower receives whatever password is stored for the leader, so it can
			// authenticate with the same code.
			_airplay._module.Config.SaveAirPlayPassword(follower.EndpointId, password);

			//Add to list
			_followers.Add(follower);

			// Register for connection events
			follower.Connected += ev_follower_connected;
			// After subscribing, the connected handler runs at once to re-identify and announce
			// the follower, whether or not it is connected yet.
			follower.Disconnected += ev_follower_disconnected;

			// Update connection state
			ev_follower_connected(follower);
		}
	}

	/// <summary>
	/// Mirrors `AddFollower`: it clears the follower's stored password and reports the follower as
	/// lost.
	/// </summary>
	void RemoveFollower(AirPlayDevice follower)
	{
		// For our own endpoint
		if (follower == this)
			return;

		// Remove from list
		if (_followers.Remove(follower))
		{
			// Forget the seeded password (see AddFollower).
			_airplay._module.Config.SaveAirPlayPassword(follower.EndpointId, null);

			// Unregister from connection events
			follower.Connected -= ev_follower_connected;
			follower.Disconnected -= ev_follower_disconnected;

			// Update connection state
			ev_follower_disconnected(follower, AirPlayDisconnect.Lost);
		}
	}

	/// <summary>
	/// Stale followers are removed from a `ToList` snapshot, because `RemoveFollower` mutates
	/// `_followers` during the loop. For example, current {A,B} and new {B,C}: A is removed, B is
	/// skipped and C is added.
	/// </summary>
	internal void SetFollowers(IReadOnlyCollection<AirPlayDevice> followers)
	{
		// Remove stale...
		foreach (var follower in _followers.Where(f => !followers.Contains(f)).ToList())
			RemoveFollower(follower);

		// Add new...
		foreach (var follower in followers)
			AddFollower(follower);
	}

	/// <summary>
	/// Reads `_data` directly, without `Read`.
	/// </summary>
	internal Boolean ShouldBeVisible
	{
		get
		{
			return _data.ShouldBeVisible;
		}
	}
	public Zalsabex.Broker.Api.Product Product
	{
		get
		{
			return Read(self => self._product);
		}
	}

	/// <summary>
	/// Returns "exact_match" when `Identify` matched a product and "none" otherwise.
	/// </summary>
	public String ProductState
	{
		get
		{
			return Read(self =>
			{
				if (self._product != null)
					return "exact_match";
				else
					return "none";
			});
		}
	}

	/// <summary>
	/// The bridge and override members return fixed values: null, "none" or false.
	/// </summary>
	public Zalsabex.Broker.Api.Product BridgedProduct
	{
		get
		{
			return null;
		}
	}

	public String BridgedProductState
	{
		get
		{
			return "none";
		}
	}

	public Boolean OverrideProduct
	{
		get
		{
			return false;
		}
	}

	public Product OverrideProductValue
	{
		get
		{
			return null;
		}
	}

	public Product OverrideBridgeProductValue
	{
		get
		{
			return null;
		}
	}

	public String BridgedDeviceName
	{
		get
		{
			return null;
		}
	}

	/// <summary>
	/// Built fresh on each access. The model joins the leader's model with its followers' models by
	/// '|'; for example, leader "A" with followers "B" and "C" gives "A|B|C". `Identify` feeds this
	/// to device autodetection.
	/// </summary>
	public DeviceAutodetectData AutodetectData
	{
		get
		{
			return new DeviceAutodetectData()
			{
				Type = DeviceAutodetectType.AirPlay,
				Vendor = null,				
				Model = _followers.Count == 0 
							? DeviceData.Model
							: $"{DeviceData.Model}|{String.Join('|', _followers.Select(x => x.DeviceData.Model))}",
				DescriptiveName = DeviceData.DisplayName
			};
		}
	}

	/// <summary>
	/// A true value is written and a false value is stored by deleting the key. The constructor
	/// reads the key back with `.Bool`.
	/// </summary>
	void _SettingsChanged()
	{
		// disable volume setting
		if (SupportsDisableVolume)
		{
			if (_isdisablevolume)
				_setting_output_disablevolume.Bool = true;
			else
				_setting_output_disablevolume.Delete();
		}

		// compatibility mode setting
		if (_iscompatmode)
			_setting_output_compatmode.Bool = true;
		else
			_setting_output_compatmode.Delete();

		// Runs after the compatibility setting is persisted, so the connection can re-evaluate V1
		// versus V2 through the constructor's lambda.
		_connection.ApplyClientKind();

		OnChanged();
	}

	/// <summary>
	/// Reads the field directly, without `Read`.
	/// </summary>
	internal Boolean DisableVolumeInternal
	{
		get
		{
			return _isdisablevolume;
		}
	}

	public Boolean SupportsDisableVolume
	{
		get
		{
			return true;
		}
	}

	public Boolean DisableVolume
	{
		get
		{
			return Read(self => self._isdisablevolume);
		}
	}

	/// <summary>
	/// Posted to the device thread. It returns without change when disposed, unsupported or already
	/// equal, so `OnChanged` fires only on a real change.
	/// </summary>
	public void SetDisableVolume(Boolean enabled)
	{
		Post(delegate()
		{
			if (_isdisposed)
				return;

			if (!SupportsDisableVolume)
				return;

			if (_isdisablevolume == enabled)
				return;

			// As elsewhere in this class, `WriteBarrier` is called before shared fields are
			// modified.
			WriteBarrier();
			_isdisablevolume = enabled;
			_SettingsChanged();
		});
	}

	/// <summary>
	/// Matches the id `Dispose` passes to remove this device from the neighborhood.
	/// </summary>
	public String PushDeviceId
	{
		get
		{
			return "airplay/" + _data.DeviceId;
		}
	}

	/// <summary>
	/// Publishes the receiver to the device map. `is_enabled` reflects whether an endpoint is
	/// linked, not `_isenabled`. `zone_name` is "" for a linked endpoint without a computed name
	/// and null when there is no endpoint.
	/// </summary>
	void _UpdatePushNeighborhood()
	{
		var dm = DeviceMap.Instance;
		var airplay_device = new DeviceMap.Device();
		airplay_device.Type = "airplay";
		airplay_device.Id = _data.DeviceId;
		airplay_device.Information = new JDictionary("name", _data.DisplayName,
			"model", _data.Model,
			"version", _data.Version,
			"ips", new JList() { _data.Address.ToString() },
			"is_enabled", Endpoint != null,
			"zone_name", Endpoint != null ? Endpoint.ComputedName ?? "" : null);

		dm.ChangeNeighborhood(null, null, null, airplay_device, null);
	}

	public DACPServer DACPServer { get { return _dacpserver; } }

	#region Connect, Disconnect

	/// <summary>
	/// A disposed device answers `UnexpectedError` synchronously, without touching the connection.
	/// </summary>
	public void JoinConnect(ResultCallback cb_result)
	{
		if (_isdisposed)
		{
			cb_result(Status.UnexpectedError);
			return;
		}
		_connection.JoinConnect(cb_result);
	}

	/// <summary>
	/// `codeJustEntered` is forwarded to `NewClient`; `Enable` sets it when a non-blank password
	/// was given.
	/// </summary>
	public void Connect(ResultCallback cb_result, Boolean codeJustEntered = false)
	{
		if (_isdisposed)
		{
			cb_result(Status.UnexpectedError);
			return;
		}
		_connection.Connect(cb_result, codeJustEntered);
	}

	/// <summary>
	/// Client factory invoked by the connection. Stored credentials that are absent stay at their
	/// default values. If no key pair is stored, a random 32-byte seed yields an Ed25519 pair that
	/// is saved, so later connections reuse the same identity.
	/// </summary>
	private IAirPlayClient NewClient(Boolean compatibility, Boolean codeJustEntered)
	{
		var config = _airplay._module.Config;

		config.TryLoadAirPlayPassword(EndpointId, out var password);
		config.TryLoadAirPlayPairingType(EndpointId, out var pairingType);
		config.TryLoadAirPlayPairingId(EndpointId, out var pairingId);
		config.TryLoadAirPlayReceiverKey(EndpointId, out var receiverKey);
		if (!config.TryLoadAirPlayKey(EndpointId, out var publicKey, out var privateKey))
		{
			var ed25519 = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
			Chaos.NaCl.Ed25519.KeyPairFromSeed(out publicKey, out privateKey, ed25519);
			config.SaveAirPlayKey(EndpointId, publicKey, privateKey);
		}
		// `compatibility` comes from `UsesCompatibilityClient`, so this branch means the setting
		// is on but the receiver renders no AirPlay 1 audio.
		if (_iscompatmode && !compatibility)
		{
			// The setting has no effect on a receiver that plays no
			// AirPlay 1 audio; record that.
			Debug.WriteInfo("[airplay] compatibility mode is set but ignored for {0}: it plays no AirPlay 1 audio", this);
		}

		// The V1 client gets no pairing type, pairing id or receiver key. Both clients carry the
		// DACP ids so the receiver's remote-control requests reach this device's server.
		if (compatibility)
			return new AirPlayClientV1(_discovery, _data, password, publicKey, privateKey, _machine_name)
			{
				DACPId = _dacpserver.DACPId,
				ActiveRemote = _dacpserver.ActiveRemote
			};
		else
			return new AirPlayClientV2(_discovery, _data, password, publicKey, privateKey, pairingType, _machine_name, pairingId)
			{
				DACPId = _dacpserver.DACPId,
				ActiveRemote = _dacpserver.ActiveRemote,
				CodeJustEntered = codeJustEntered,
				ReceiverKey = AirPlayReceiverKey.Decode(receiverKey)
			};
	}

	/// <summary>
	/// The alert uses restricted wording if a sighting marked the receiver as restricting senders
	/// or the connection reports denied access. The device is then disabled, which forgets the
	/// password and unlinks the endpoint.
	/// </summary>
	void ev_refused(Boolean deniedAccess)
	{
		RaiseUnauthorizedAlert(_restricts_senders || deniedAccess);

		//Disable
		_Disable();
	}

	/// <summary>
	/// The zone name falls back to `DescriptiveName` when no endpoint is linked.
	/// </summary>
	void RaiseUnauthorizedAlert(Boolean restrictsSenders)
	{
		_airplay._module._state.Alert(BuildUnauthorizedAlert(_data.Address.ToString(), _endpoint?.Name ?? this.DescriptiveName, restrictsSenders));
	}

	/// <summary>
	/// Release the current session.
	/// </summary>
	internal void EndSession()
	{
		_connection.EndSession();
	}

	/// <summary>
	/// Leave the current session, e.g. before the endpoint link is removed.
	/// </summary>
	internal void LeaveSession()
	{
		_connection.LeaveSession();
	}

	/// <summary>
	/// Handle a refusal reported by a client.
	/// </summary>
	internal void Refuse(IAirPlayClient client, Status status)
	{
		// `RefusesAirPlay1` is only passed to the connection and raises no alert.
		if (status == AirPlayStatus.RefusesAirPlay1)
		{
			_connection.RefusedAirPlay1(client);
			return;
		}

		// `RefusesBothProtocols` raises the cannot-play alert and then the AirPlay 1 refusal.
		// `NotAccepted` raises only the alert with the "airplay_not_accepted" key. Any other
		// status reaches `_connection.Refuse`, with the denied flag set only for `AccessDenied`.
		if (status == AirPlayStatus.RefusesBothProtocols
			|| status == AirPlayStatus.NotAccepted)
		{
			Debug.WriteInfo("[airplay] {0} cannot play from Zalsabex: {1}", this, status);
			// The alert action is handed to the connection together with the refusing client, not
			// raised directly.
			_connection.UnlessReplaced(client, () =>
				_airplay._module._state.Alert(BuildCannotPlayAlert(status, _data.Address.ToString(), _endpoint?.Name ?? this.DescriptiveName)));
			if (status == AirPlayStatus.RefusesBothProtocols)
			{
				_connection.RefusedAirPlay1(client);
				return;
			}
		}
		else
		{
			_connection.Refuse(client, status == AirPlayStatus.AccessDenied);
		}
	}

	protected override AirPlayDevice Copy()
	{
		// `MemberwiseClone` is shallow, so reference-typed fields such as `_connection` and
		// `_dacpserver` are shared with the copy.
		return (AirPlayDevice) this.MemberwiseClone();
	}

	/// <summary>
	/// Re-identifies because the autodetect model string includes follower models. It then raises
	/// this device's `Connected` with the follower as argument.
	/// </summary>
	void ev_follower_connected(AirPlayDevice follower)
	{
		WriteBarrier();
		Identify();

		Connected?.Invoke(follower);

		OnChanged();
	}

	void ev_follower_disconnected(AirPlayDevice follower, AirPlayDisconnect cause)
	{
		WriteBarrier();
		Identify();

		Disconnected?.Invoke(follower, cause);

		OnChanged();
	}

	/// <summary>
	/// The pairing type is always saved. For the "homekit" type with a V2 client, the pairing id
	/// and encoded receiver key are saved too; `NewClient` decodes them on the next connect. A null
	/// receiver key saves null.
	/// </summary>
	void ev_paired(IAirPlayClient client, String type)
	{
		// Persist the pairing kind for the next connect.
		_airplay._module.Config.SaveAirPlayPairingType(EndpointId, type);
		if (type == "homekit")
		{
			var v2 = client as AirPlayClientV2;
			if (v2 != null)
			{
				_airplay._module.Config.SaveAirPlayPairingId(EndpointId, v2.HomeKitPairingId);
				_airplay._module.Config.SaveAirPlayReceiverKey(EndpointId, v2.ReceiverKey?.Encode());
			}
		}
	}

	void OnConnected()
	{
		Eldelin.Debug.WriteTrace("[airplay] connected");

		Connected?.Invoke(this);
	}

	/// <summary>
	/// Also raised by `Dispose` with `Lost`.
	/// </summary>
	void OnDisconnected(AirPlayDisconnect cause)
	{
		Eldelin.Debug.WriteTrace("[airplay] disconnected");

		Disconnected?.Invoke(this, cause);
	}
	#endregion Connect, Disconnect

	#region Events
	/// <summary>
	/// Raised by `Enable` and `_Disable` respectively.
	/// </summary>
	internal event Action<AirPlayDevice> Enabled;
	internal event Action<AirPlayDevice> Disabled;

	/// <summary>
	/// Raised only when `NotifySeen` or `NotifyGoodbye` is called.
	/// </summary>
	internal event Action<AirPlayDevice> Seen;
	internal void NotifySeen()
	{
		Seen?.Invoke(this);
	}

	internal event Action<AirPlayDevice> Goodbye;
	internal void NotifyGoodbye()
	{
		Goodbye?.Invoke(this);
	}
	#endregion Events

	internal event Action<AirPlayDevice> Connected;
	internal event Action<AirPlayDevice, AirPlayDisconnect> Disconnected;
	internal event Action<String> RemoteControl;

	/// <summary>
	/// Does a re-seen receiver need re-identifying? Identity is the model and
	/// the display name.
	/// </summary>
	internal static Boolean ChangesIdentity(AirPlayDeviceData was, AirPlayDeviceData now)
	{
		// Version, address or protocol changes do not count. For example, the same model with the
		// name "Kitchen" becoming "Kitchen 2" returns true.
		return was.Model != now.Model || was.DisplayName != now.DisplayName;
	}

	/// <summary>
	/// Overwrites `_product` and `_displayname`; callers other than the constructor call
	/// `WriteBarrier` first.
	/// </summary>
	void Identify()
	{
		var device_db = _airplay._module.DeviceDb;
		device_db.Autodetect(AutodetectData, out _product);
		_displayname = TransportUtil.MakeDisplayName(_data.DisplayName, _product?.FriendlyName, _data.Model);
	}

	/// <summary>
	/// Refresh from freshly seen data for the same device. Returns true when
	/// the data was taken over.
	/// </summary>
	internal Boolean UpdateData(AirPlayDeviceData data)
	{
		// The last-seen time and the restriction flag update even when the record is then
		// rejected.
		_lastseen = RealTime.UtcNow;
		if (data.RestrictsSenders.HasValue)
			_restricts_senders = data.RestrictsSenders.Value;

		// Skip when we have nothing new, or the record is older.
		if (_data.IsEquivalentTo(data) || data.ProtocolVersion < _data.ProtocolVersion)
		{
			// a sighting can only add that it was seen as AirPlay 1, never
			// take it off again.
			_data.SeenAsAirPlay1 = _data.SeenAsAirPlay1 || data.SeenAsAirPlay1;
			return false;
		}

		WriteBarrier();

		// Must be computed before `_data` is replaced, since it compares the old and new records.
		var identityChanged = ChangesIdentity(_data, data);

		_data = data;

		if (identityChanged)
			Identify();

		OnChanged();

		return true;
	}

	public override string ToString()
	{
		// The arguments map `{2}` to the endpoint and `{3}` to the model.
		return String.Format("AirPlayDevice[DeviceId={0}, Name={1}, Model={3}, IPEndPoint={2}]",
			_data.DeviceId, _data.Name, _data.EndPoint, _data.Model);
	}

	#region AirPlayAudioDevice
	public EndpointType EndpointType
	{
		get
		{
			return EndpointType.AirPlay;	// hard-coded
		}
	}

	public String Name
	{
		get
		{
			return Read(self => self.DescriptiveName);
		}
	}

	public String AirPlayDeviceId
	{
		get
		{
			return Read(self => self._data.DeviceId);
		}
	}

	public String IPAddress
	{
		get
		{
			return Read(self => self._data.Address.ToString());
		}
	}

	public String Model
	{
		get
		{
			return Read(self => self._data.Model);
		}
	}

	public String Version
	{
		get
		{
			return Read(self => self._data.Version);
		}
	}

	public String AirPlayVersion
	{
		get
		{
			return Read(self => self._data.AirPlayVersion.ToString());
		}
	}

	public Boolean RequiresPassword
	{
		get
		{
			return Read(self => self._data.RequiresPassword);
		}
	}

	/// <summary>
	/// Once the connection reports that the receiver refused AirPlay 1, the switch is no longer
	/// offered even if the data says the receiver renders it.
	/// </summary>
	internal Boolean SupportsCompatMode
	{
		get
		{
			// Only receivers that render AirPlay 1 audio, and have not
			// refused AirPlay 1, offer the switch.
			return Read(self =>
				ProtocolPolicy.RendersAirPlay1Audio(self._data) && !self._connection.RefusesAirPlay1);
		}
	}

	public Boolean RequiresVerification
	{
		get
		{
			return Read(self => self._data.RequiresOneTimePairing);
		}
	}

	public Boolean IsEnabled
	{
		get
		{
			return Read(self => self._isenabled);
		}
	}

	Zalsabex.Broker.Api.Endpoint AirPlayAudioDevice.Endpoint
	{
		get
		{
			return Read(self => self._endpoint);
		}
	}

	internal String InternalModel
	{
		get
		{
			return _data.Model;
		}
	}

	public AudioDeviceCommonConfig CommonConfig
	{
		get
		{
			return _commonconfig;
		}
	}

	Zalsabex.Broker.Api.AudioDeviceCommonConfig AirPlayAudioDevice.CommonConfig
	{
		get
		{
			return _commonconfig;
		}
	}

	public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
	{
		BeginSetup(BeginSetupParameters.Default, cb_result);
	}

	public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
	{
		// The `Setup` is built on the device thread so it snapshots the current settings; the
		// result is delivered on the caller's client context.
		Post(delegate(ClientContext clientcx)
		{
			var setup = new Setup(this);
			clientcx.Post(() => cb_result(setup));
		});
	}

	/// <summary>
	/// If already enabled, it replies with the current `_endpoint`, which may be null if none is
	/// linked. Otherwise it persists the flag and password, adjusts the pairing type, connects
	/// followers without awaiting them and connects this device. `Enabled` and `OnChanged` fire
	/// without waiting for the connect result.
	/// </summary>
	public void Enable(String password, ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result)
	{
		Post(delegate(ClientContext clientcx)
		{
			if (_isenabled)
			{
				clientcx.Post(() => cb_result(_endpoint));
				return;
			}

			WriteBarrier();

			// enable
			_isenabled = true;
			TransportConfiguration config = _airplay._module.Config;
			config.SaveAirPlayIsEnabled(EndpointId, _isenabled);
			config.SaveAirPlayPassword(EndpointId, password);
			// The pairing type is rewritten only when one is already stored.
			if (config.TryLoadAirPlayPairingType(EndpointId, out var storedPairingType))
				config.SaveAirPlayPairingType(EndpointId, PairingTypeAfterEnable(password, storedPairingType));

			// Connect any followers too...
			foreach (var follower in _followers)
			{
				_airplay._module.Config.SaveAirPlayPassword(follower.EndpointId, password);
				Eldelin.Debug.WriteTrace("[airplay] enabling {0}: connecting follower {1}", this, follower);
				follower.Connect(res => { }, false);
			}

			Connect(delegate(Result result)
			{
				if (result.IsSuccess)
				{
					clientcx.Post(() => cb_result(_endpoint));
				}
				else
				{
					clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.Endpoint>(result)));
				}
			}, codeJustEntered: !String.IsNullOrWhiteSpace(password));

			Enabled?.Invoke(this);

			OnChanged();
		});
	}

	/// <summary>
	/// A password entered on enable replaces a stored "legacy" pairing kind
	/// (null is returned then); otherwise the stored kind is kept.
	/// </summary>
	internal static String PairingTypeAfterEnable(String code, String pairingType)
	{
		// For example, code "1234" with stored "legacy" gives null, a blank code with "legacy"
		// keeps "legacy", and "1234" with any other kind keeps that kind.
		if (String.IsNullOrWhiteSpace(code) || pairingType != "legacy")
			return pairingType;
		return null;
	}

	public MQACapabilities? MQACapabilities
	{
		get
		{
			return global::Zalsabex.Broker.Transport.MQACapabilities.None;
		}
	}

	void _Disable()
	{
		// Returning early when already disabled avoids repeating the unlink, the drop and the
		// `Disabled` event.
		if (!_isenabled)
			return;

		WriteBarrier();

		// Store the disabled state and forget the password.
		_isenabled = false;
		// The order is: persist the disabled state and clear the password, unlink the endpoint,
		// drop the connection, then notify.
		_airplay._module.Config.SaveAirPlayIsEnabled(EndpointId, _isenabled);
		_airplay._module.Config.SaveAirPlayPassword(EndpointId, null);

		// Unlink the endpoint
		_airplay._module.UnlinkEndpoints(new[] { EndpointId });

		// Drop the connection
		_connection.Drop();

		Disabled?.Invoke(this);

		OnChanged();
	}

	public void Disable(ResultCallback cb_result)
	{
		// Always reports `Success`, even when the device was already disabled.
		Post(delegate(ClientContext clientcx)
		{
			_Disable();

			clientcx.Post(delegate()
			{
				cb_result(Status.Success);
			});
		});
	}

	#region states

	/// <summary>
	/// Ask the receiver to show an on-screen pairing code (POST /pair-pin-start).
	/// </summary>
	public async void StartPin(ResultCallback<Boolean> cb_result)
	{
		// Success with HTTP/1.1 200 OK, PIN appears on screen
		// Fail = HTTP/1.1 403 Forbidden, when it restricts which senders may use it.
		Int32? status = null;

		// The calling thread is captured before the await so the result can be posted back to it.
		var caller = CallingThread.Current;
		var p = BuildPinStartParams($"http://{_data.EndPoint.ToString()}/pair-pin-start");

		Log.WriteDebug("start pin, url: {0}", p.Url);
		try
		{
			// A status is recorded from a normal response or from an HTTP error response. Other
			// failures leave it null, `PinStartRestrictsSenders` returns false, and `showCode`
			// stays true.
			using var res = await EasyHttp.PostAsync(p);
			status = res.StatusCode;
		}
		catch (System.Net.WebException ex) when (ex.Response is System.Net.HttpWebResponse resp)
		{
			status = (Int32)resp.StatusCode;
		}
		catch (Exception ex)
		{
			Debug.WriteInfo("[airplay] pin start failed for {0}: {1}", this, ex.Message);
		}

		var showCode = !PinStartRestrictsSenders(status);
		if (!showCode)
		{
			Debug.WriteInfo("[airplay] {0} refused to show a pairing code: it restricts which senders may use it", this);
		}

		// The alert is raised on the device thread, then the result hops back to the original
		// caller.
		Post(() =>
		{
			// tell the operator
			if (!showCode)
				RaiseUnauthorizedAlert(true);

			caller.Post(() => cb_result(new Result<Boolean>(showCode)));
		});
	}

	/// <summary>
	/// A 403 means the receiver restricts which senders may use it.
	/// </summary>
	internal static Boolean PinStartRestrictsSenders(Int32? status)
	{
		// Only exactly 403 counts; null or 500 both return false.
		return status == 403;
	}

	public static Alert BuildUnauthorizedAlert(String ipaddress, String zonename, Boolean restrictsSenders)
	{
		var alert = new Alert(AlertType.Error, "AirPlay", "airplay_unauthorized");
		alert.TextParameters["ip_address"] = ipaddress;
		alert.TextParameters["zone_name"] = zonename;

		// Selects the message that explains the receiver restricts senders
		if (restrictsSenders)
			alert.TextParameters["access"] = "restricted";

		return alert;
	}

	public static Alert BuildCannotPlayAlert(Status status, String ipaddress, String zonename)
	{
		var alert = new Alert(AlertType.Error, "AirPlay",
			status == AirPlayStatus.NotAccepted ? "airplay_not_accepted" : "airplay_refuses_zalsabex");
		alert.TextParameters["ip_address"] = ipaddress;
		alert.TextParameters["zone_name"] = zonename;
		return alert;
	}

	/// <summary>
	/// Request parameters for /pair-pin-start: timeout 15s, iTunes user agent.
	/// </summary>
	public static EasyHttp.Params BuildPinStartParams(String url)
	{
		return new EasyHttp.Params
		{
			Url = url,
			UserAgent = "iTunes/12.6 (Macintosh; OS X 10.12.4)",
			TimeOut = TimeSpan.FromMilliseconds(15000),
		};
	}

	#endregion states

	#endregion AirPlayAudioDevice
	#region Internal Methods

	#region Properties
	/// <summary>
	/// Is it connected?
	/// </summary> 
	internal Boolean IsConnected
	{
		get
		{
			return _connection.IsConnected;
		}
	}

	/// <summary>
	/// How the endpoint's zone uses the receiver, evaluated when asked.
	/// </summary>
	internal AirPlay.ZoneUse ZoneUse
	{
		get
		{
			var zone = _endpoint?.Zone;
			return AirPlay.UseOfZone(zone?.State, zone?.WaitsToPlay ?? false);
		}
	}

	internal DateTime LastSeen { get { return _lastseen; } }

	public Sooid EndpointId
	{
		get
		{
			// Recomputed on every access from a hash of `DeviceId`, so the same receiver id maps
			// to the same configuration and setting keys each time.
			return new Sooid(23, StringHash.StringToGuid(_data.DeviceId));
		}
	}

	/// <summary>
	/// Formats the receiver accepts: 16-bit 44.1 kHz stereo PCM.
	/// </summary>
	public IList<StreamFormat> SupportedFormats
	{
		get
		{
			// A new single-entry array is returned on each call.
			return new[]
			{
				new StreamFormat(2, 16, 44100, StreamChannelLayout.Stereo, false),
			};
		}
	}

	internal AirPlayDeviceData DeviceData
	{
		get
		{
			return _data;
		}
	}

	public Endpoint Endpoint
	{
		get
		{
			return _endpoint;
		}
	}

	/// <summary>
	/// The client the session is currently speaking with.
	/// </summary>
	internal IAirPlayClient Client => _connection.Client;

	public String DescriptiveName
	{
		get
		{
			return _displayname;
		}
	}

	public Boolean IsUserEnabled
	{
		get
		{
			return _isenabled;
		}
	}

	internal AirPlay.ZoneUse UseInZones
	{
		get
		{
			return _airplay.UseOf(this);
		}
	}

	/// <summary>
	/// A device that is a public group leader yields only its followers. For example, such a leader
	/// with two followers yields just those two; otherwise this device comes first.
	/// </summary>
	internal IEnumerable<AirPlayDevice> Devices
	{
		get
		{
			if (!DeviceData.IsPublicGroupLeader)
				yield return this;

			foreach (var follower in _followers)
				yield return follower;
		}
	}
	#endregion Properties

	#region Private Methods

	/// <summary>
	/// Refreshing the neighborhood entry makes `is_enabled` and `zone_name` reflect the newly
	/// linked endpoint.
	/// </summary>
	internal void SetEndpoint(Endpoint endpoint)
	{
		WriteBarrier();
		_endpoint = endpoint;
		OnChanged();

		_UpdatePushNeighborhood();
	}
	#endregion Private Methods

	#region Internal Methods

	public void Dispose()
	{
		// The second and later calls do nothing. `_isenabled` is cleared in memory only and not
		// saved.
		if (!_isdisposed)
		{
			_isdisposed = true;
			_isenabled = false;

			OnDisconnected(AirPlayDisconnect.Lost);

			// Exceptions from disposing the DACP server are swallowed so the connection is still
			// disposed and the neighborhood entry is still removed.
			try {  _dacpserver.Dispose(); } catch { }
			_connection.Dispose();

			// The id in the fifth argument removes the entry that `_UpdatePushNeighborhood` added
			// through the fourth.
			DeviceMap.Instance.ChangeNeighborhood(null, null, null, null,
				"airplay/" + _data.DeviceId);
		}
	}
	#endregion Internal Methods

	#endregion Internal Methods

	#region ChangeNotification
	protected void OnChanged()
	{
		FireEvent<Action<AirPlayAudioDevice>>(ChangedEvent, h => h(this));
	}
	public event Action<AirPlayAudioDevice> Changed
	{
		add { AddHandler<Action<AirPlayAudioDevice>>(ChangedEvent, value); }
		remove { RemoveHandler<Action<AirPlayAudioDevice>>(ChangedEvent, value); }
	}
	/// <summary>
	/// A single static event object; handlers are added, removed and fired through the base class
	/// with this device passed in.
	/// </summary>
	static Event<Action<AirPlayAudioDevice>> ChangedEvent = new Event<Action<AirPlayAudioDevice>>();
	#endregion ChangeNotification

	#region Setup

	/// <summary>
	/// Staged edits for one device. A null staged value means untouched, and only non-null values
	/// are copied on commit.
	/// </summary>
	public class Setup : AudioDeviceSetupBase<Setup, AirPlayDevice>
	{
		Boolean _orig_disablevolume;
		Boolean? _new_disablevolume;
		Boolean _orig_compatmode;
		Boolean? _new_compatmode;

		public Setup(AirPlayDevice device)
			: base(device._airplay._module, device)
		{
			_orig_disablevolume = _device._isdisablevolume;

			_orig_compatmode = _device._iscompatmode;
		}

		public override Boolean AlwaysExclusiveMode
		{
			get
			{
				return true;
			}
		}

		protected override Boolean HasUnsavedChanges
		{
			get
			{
				// Setting a value back to its original counts as unchanged; for example, staging
				// `false` when the original is `false` gives no unsaved change.
				return ((_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume
					|| (_new_compatmode ?? _orig_compatmode) != _orig_compatmode);
			}
		}

		protected override Boolean SupportsVolumeControl
		{
			get
			{
				return true;
			}
		}

		protected override DataList<Zalsabex.Broker.Api.AudioDeviceVolumeControl> SupportedVolumeControls
		{
			get
			{
				return (new List<Zalsabex.Broker.Api.AudioDeviceVolumeControl>()
				{
						new AudioDeviceVolumeControl("device", null, null, null),
						new AudioDeviceVolumeControl("fixed", null, null, null),
				}).ToDataList();
			}
		}

		protected override Zalsabex.Broker.Api.AudioDeviceVolumeControl VolumeControl
		{
			get
			{
				// "fixed" is reported when volume is disabled, and "device" otherwise.
				return Read(self => (self._new_disablevolume ?? self._orig_disablevolume)
					? new AudioDeviceVolumeControl("fixed", null, null, null)
					: new AudioDeviceVolumeControl("device", null, null, null));
			}
		}

		protected override void SetVolumeControl(Zalsabex.Broker.Api.AudioDeviceVolumeControl value)
		{
			Dirty();
			// Any type other than "fixed" stages volume as enabled.
			_new_disablevolume = value.Type == "fixed";
		}

		public override Boolean AirPlay_SupportsCompatMode
		{
			get
			{
				return _device.SupportsCompatMode;
			}
		}

		public override Boolean AirPlay_IsCompatMode
		{
			get
			{
				return Read(delegate (Setup self)
				{
					return self._new_compatmode ?? self._orig_compatmode;
				});
			}
		}

		public override void AirPlay_SetIsCompatMode(Boolean value, ResultCallback cb_result)
		{
			var caller = CallingThread.Current;
			// Staged on the setup's thread; success is posted back to the caller's thread.
			Post(delegate ()
			{
				Dirty();
				_new_compatmode = value;
				caller.Post(delegate ()
				{
					cb_result(Status.Success);
				});
			});
		}

		protected override void RestoreDefaultsImp(ResultCallback cb_result)
		{
			// Stages both settings off without committing, so unsaved changes appear only if an
			// original value was true.
			_new_disablevolume = false;
			_new_compatmode = false;
			cb_result(Status.Success);
		}

		protected override void CommitImp(ResultCallback cb_result)
		{
			// Writes the device fields directly; `_SettingsChanged` then persists them, re-applies
			// the client kind and raises `Changed`.
			_device.WriteBarrier();

			if (_new_disablevolume != null)
				_device._isdisablevolume = _new_disablevolume.Value;

			if (_new_compatmode != null)
				_device._iscompatmode = _new_compatmode.Value;

			_device._SettingsChanged();

			cb_result(Status.Success);
		}
	}
	#endregion Setup
}
