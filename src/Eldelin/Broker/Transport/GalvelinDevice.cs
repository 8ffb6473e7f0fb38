/*
 * Represents one networked speaker zone discovered over UPnP, exposing its identity, enable state,
 * audio format limits and volume mode to the broker. The constructor derives identity and display
 * name, builds a UPNPClient, loads persisted per-device settings and publishes the device to
 * DeviceMap. Mutating methods run their bodies inside Post, call WriteBarrier before writing
 * fields, then persist through _SettingsChanged and raise Changed. Setup buffers user edits and
 * writes them back to the device in CommitImp. Standby control bypasses UPnP and uses plain HTTP
 * GET calls to the device's own API, parsing the JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Eldelin.Broker.Api;
using Eldelin.Broker.Base;
using Zalsabex;
using Eldelin.Concurrency;
using Eldelin.Core;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker.Transport {
    /// <summary>
    /// Getters mostly go through Read so callers on other threads see a consistent snapshot, and
    /// Copy supplies the shallow clone the SharedObject base works with.
    /// </summary>
    public class GalvelinDevice : SharedObject<GalvelinDevice, TransportThread>, GalvelinAudioDevice, UPNPDevice
    {
        bool _isdisposed;
        /// <summary>
        /// Evaluated once per instance; when the "keftrace" command-line option is present, the
        /// WriteDebug helpers log, and otherwise they are silent.
        /// </summary>
        private readonly bool _trace = EldelinCommandLine.Get("keftrace") != null;

        Galvelin _galvelin;

        Endpoint _endpoint;

        bool _isenabled;

        AudioDeviceCommonConfig _commonconfig;
        EldelinSettings          _setting_output_disablevolume;
        bool    _isdisablevolume;

        EldelinSettings _setting_output_maxsampleratemultiplier;
        int?    _maxsampleratemultiplier;

        EldelinSettings _setting_output_maxbitspersample;
        int?    _maxbitspersample;


        string  _deviceid;
        string  _displayname;
        string  _model;
        string  _serial; // not really serial, more short version of the displayname - which allows users to differentiate between manually renamed zones
        IPAddress _remoteip;
        IPAddress   _localip;
        Logger        _logger;
        
        /// <summary>
        /// Filled by DeviceDb.Autodetect in the constructor; stays null when no product matches,
        /// which ProductState reports as "none".
        /// </summary>
        Product       _product;
        public string    GalvelinZoneName;
        public UPNPClient Client { get; private set; }

        public string ZoneCoordinator { get; set; }

        /// <summary>
        /// Both lists start empty and are replaced in the constructor with values derived from
        /// BaseSupportedFormats; the Supports* properties treat more than one entry as a real
        /// choice.
        /// </summary>
        DataList<int> _supported_pcm_multipliers = EmptyDataList<int>.Instance;
        DataList<int> _supported_max_bitspersample = EmptyDataList<int>.Instance;

        /// <summary>
        /// Order matters here: the serial and trimmed zone name must be parsed before
        /// MakeDisplayName runs, and _deviceid must be set before EndpointId is used for the enable
        /// flag and settings keys.
        /// </summary>
        public GalvelinDevice(
            Galvelin galvelin,
            RootDevice       root,
            Zalsabex.Audio.UPnP.Service          avtransport,
            Zalsabex.Audio.UPnP.Service          renderingcontrol,
            Zalsabex.Audio.UPnP.Service          zonemanager,
            string           zonename
            )
        {
            _galvelin             = galvelin;
            GalvelinZoneName      = zonename;
            
            // Splits a trailing " NNNNNN" suffix off the zone name: for "Living Room 123456", the
            // character seven from the end is a space and the last six are digits, so _serial
            // becomes "123456" and zonename becomes "Living Room". Names of seven characters or
            // fewer, or any other suffix, leave _serial null.
            if (zonename.Length > 7 &&
                char.IsDigit(zonename[zonename.Length - 1]) &&
                char.IsDigit(zonename[zonename.Length - 2]) &&
                char.IsDigit(zonename[zonename.Length - 3]) &&
                char.IsDigit(zonename[zonename.Length - 4]) &&
                char.IsDigit(zonename[zonename.Length - 5]) &&
                char.IsDigit(zonename[zonename.Length - 6]) &&
                zonename[zonename.Length - 7] == ' ')
            {
                _serial = zonename.Substring(zonename.Length - 6);
                zonename = zonename.Substring(0, zonename.Length - 6).TrimEnd();
            }

            // Any description other than exactly "LSX" falls to the second model string, so an
            // unknown device description is reported as that model.
            if (root.Root.Description == "LSX")
            {
                _model = "LSX";               
            }
            else
            {
                _model = "LS50 Wireless";
            }
            _remoteip        = root.RemoteIP;
            _deviceid        = root.Root.UDN;
            _localip         = root.LocalIP;
            _isenabled       = _galvelin._module.Config.LoadGalvelinIsEnabled(EndpointId);
            Client = new UPNPClient(this, avtransport, renderingcontrol, zonemanager, UPNPQuirks.Galvelin, "galvelin");

            _commonconfig = new AudioDeviceCommonConfig( galvelin._module, this );

            _logger     = new Logger("device/galvelin", "kefdebug", "zalsabex.broker.transport.galvelin_debug");

            // Setting keys embed the encoded EndpointId, which derives from the UDN, so each
            // physical device keeps its own persisted values across restarts.
            _setting_output_disablevolume           = new EldelinSettings( "galvelin_"+EndpointId.Encode()+"_isdisablevolume" );
            _setting_output_maxsampleratemultiplier = new EldelinSettings( "galvelin_"+EndpointId.Encode()+"_maxsampleratemultiplier" );
            _setting_output_maxbitspersample        = new EldelinSettings( "galvelin_"+EndpointId.Encode()+"_maxbitspersample" );

            _isdisablevolume                       = _setting_output_disablevolume.Bool;
            
            WriteTrace($"[galvelin] device constructor, UDN: {root.Root.UDN} modelname: {_model} remoteIP: {_remoteip}");

            

            // With the twelve base formats this yields {16, 24}; the sizeof(byte) filter compares
            // against 1, so none of the listed formats are dropped by it.
            _supported_max_bitspersample = BaseSupportedFormats
                .Where(x => x.BitsPerSample > sizeof(byte))
                .Select(x => x.BitsPerSample)
                .OrderBy(x => x)
                .Distinct()
                .ToDataList();
            // Each rate maps to its multiple of its family base: 44100, 88200, 176400 give 1, 2, 4
            // and 48000, 96000, 192000 give 1, 2, 4, so after Distinct the list is {1, 2, 4}.
            _supported_pcm_multipliers = BaseSupportedFormats
                .Where(x => x.BitsPerSample > sizeof(byte))
                .Select(x => x.SampleRate % 44100 == 0 ? x.SampleRate / 44100 : x.SampleRate / 48000)
                .OrderBy(x => x)
                .Distinct()
                .ToDataList();
            _isdisablevolume                       = _setting_output_disablevolume.Bool;
            
            // A missing setting leaves the limit null, which SupportedFormats treats as no limit;
            // an absent key is how "unlimited" is stored, since _SettingsChanged deletes the key
            // for null.
            _maxsampleratemultiplier = _setting_output_maxsampleratemultiplier.Exists ? _setting_output_maxsampleratemultiplier.Int : (int?) default;
            _maxbitspersample        = _setting_output_maxbitspersample.Exists ?        _setting_output_maxbitspersample.Int : (int?) default;

            _galvelin._module.DeviceDb.Autodetect(AutodetectData, out _product);
            _displayname = TransportUtil.MakeDisplayName(zonename,
                                                            _product?.FriendlyName,
                                                            _model);
            // Publishes the device before any endpoint is set, so the first entry has is_enabled
            // false and zone_name null.
            _UpdatePushNeighborhood();
        }
        /// <summary>
        /// Writes each value to its setting only when the matching Supports* property is true; a
        /// null limit or a false disable-volume flag deletes the key instead of storing it. Finally
        /// raises Changed so listeners re-read the device.
        /// </summary>
        void _SettingsChanged()
        {
            if( SupportsMaxSampleRateMultiplier )
            {
                if( _maxsampleratemultiplier.HasValue ) {
                    _setting_output_maxsampleratemultiplier.Int = _maxsampleratemultiplier.Value;
                }
                else {
                    _setting_output_maxsampleratemultiplier.Delete();
                }
            }

            if( SupportsMaxBitsPerSample )
            {
                if( _maxbitspersample.HasValue ) {
                    _setting_output_maxbitspersample.Int = _maxbitspersample.Value; 
                }
                else {
                    _setting_output_maxbitspersample.Delete();
                }
            }

            if( SupportsDisableVolume )
            {
                if( _isdisablevolume ) {
                    _setting_output_disablevolume.Bool = true;
                }
                else {
                    _setting_output_disablevolume.Delete();
                }
            }

            OnChanged();
        }
        /// <summary>
        /// Maps standby true to mode value 0 and false to 1. A transport success whose "Status"
        /// field is not "Okay" is turned into UnexpectedError with the returned status in the text;
        /// transport failures are passed through unchanged.
        /// </summary>
        public void RequestSetStandby(Boolean set_is_standby, ResultCallback cb_result)
        {
            int pm_val = (set_is_standby) ? 0 : 1;
            EasyHttp.Params request = new EasyHttp.Params{
                Url       = $"http://{_remoteip}/goform/lsx_api?action=setmode&value={pm_val}",
                UserAgent = UserAgentStrings.ZalsabexExternal,
                Headers   = new Dictionary<string, string>()
                };
            // The callback here and in RequestIsStandby is invoked directly from SendGetRequest's
            // continuation, not through a client context Post.
            SendGetRequest(request, delegate (Result<JDictionary> get_res) {
                if (get_res.IsSuccess) {
                    string status = get_res.Value.GetOptString("Status");
                    if (status == "Okay") {
                        cb_result(Base.Status.Success);
                        return;
                    }
                    cb_result(new Result<JDictionary>(Base.Status.UnexpectedError, "got status from GALVELIN device: "+status));
                    return;
                }
                cb_result(get_res);
            });
        }
        /// <summary>
        /// Reports the inverse of the device's mode: "ON" means not in standby (false), "OFF" means
        /// standby (true); any other value, including a missing field, becomes UnexpectedError.
        /// </summary>
        public void RequestIsStandby(ResultCallback<bool> cb_result)
        {
            EasyHttp.Params request = new EasyHttp.Params{
                Url       = $"http://{_remoteip}/goform/lsx_api?action=getmode",
                UserAgent = UserAgentStrings.ZalsabexExternal,
                Headers   = new Dictionary<string, string>(),
                Trace     = false,
                };
            SendGetRequest(request, delegate (Result<JDictionary> get_res) {
                if (get_res.IsSuccess) {
                    string status = get_res.Value.GetOptString("LSX Mode");
                    if (status == "ON") {
                        cb_result(false);
                        return;
                    }
                    if (status == "OFF") {
                        cb_result(true);
                        return;
                    }
                    cb_result(new Result<bool>(Base.Status.UnexpectedError, "got status from GALVELIN device: "+status));
                    return;
                }
                cb_result(new Result<bool>(get_res.Status, get_res.ErrorText));
            });
        }

        /// <summary>
        /// Declared async void, so it returns at the first await and all outcomes, including
        /// exceptions, reach the caller only through cb_result. A 200 reply is parsed as a JSON
        /// dictionary; any other code becomes NetworkError with the code in the text.
        /// </summary>
        public async void SendGetRequest(EasyHttp.Params p, ResultCallback<JDictionary> cb_result)
        {
            try {
                IHttpResult get_res = await EasyHttp.GetAsync(p);
                if (get_res.StatusCode == 200 ) {
                    JDictionary body = await get_res.GetJDictionaryAsync();
                    cb_result(body);
                } else {
                    cb_result(new Result<JDictionary>(Base.Status.NetworkError, String.Format("got http status code: {0}", get_res.StatusCode)));
                }
            } catch (OperationCanceledException e) {
                cb_result(new Result<JDictionary>(Base.Status.NetworkTimeout, String.Format("got operationcanceled: {0}", e.ToString())));
            } catch (Exception e) {
                cb_result(new Result<JDictionary>(Base.Status.UnexpectedError, String.Format("got exception while sending web request: {0}", e.ToString())));
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same client, settings, logger and
        /// list objects as the original.
        /// </summary>
        protected override GalvelinDevice Copy()
        {
            return (GalvelinDevice) MemberwiseClone();
        }

        internal event Action<GalvelinDevice> Enabled;
        internal event Action<GalvelinDevice> Disabled;

        public override string ToString()
        {
            return String.Format("GalvelinDevice[DeviceId={0}, Name={1}, IPEndPoint={2}]", _deviceid, _displayname, _remoteip);
        }

        //needed to be thread safe
        public Product Product {
            get { return Read(self => self._product); }
        }
        /// <summary>
        /// Only two states are reported, because no fuzzy or bridged product detection is done for
        /// this device type.
        /// </summary>
        public string ProductState {
            get { return Read(self => self._product != null ? "exact_match" : "none"); }
        }

        public Product BridgedProduct {
            get { return null; }
        }
        public string BridgedProductState {
            get { return "none"; } 
        }

        public bool OverrideProduct {
            get { return false; }
        }
        public Product OverrideProductValue {
            get { return null; }
        }
        public Product OverrideBridgeProductValue {
            get { return null; }
        }

        public string BridgedDeviceName {
            get { return null; }
        }

        /// <summary>
        /// Built fresh on each access from the model string and display name; the constructor
        /// passes it to Autodetect before _displayname is assigned, so DescriptiveName is null at
        /// that point.
        /// </summary>
        public DeviceAutodetectData AutodetectData {
            get {
                return new DeviceAutodetectData {
                    Type              = DeviceAutodetectType.Galvelin,
                    Vendor            = "Galvelin",
                    Model             = InternalModel,
                    DescriptiveName   = DescriptiveName };
            }
        }

        /// <summary>
        /// True here because the bits-per-sample list has two entries; a single-entry list would
        /// leave nothing to choose.
        /// </summary>
        public bool SupportsMaxBitsPerSample {
            get { return Read(self => self._supported_max_bitspersample.Count > 1); }
        }

        public DataList<int> SupportedMaxBitsPerSample {
            get { return Read(self => self._supported_max_bitspersample); }
        }

        int? GalvelinAudioDevice.MaxBitsPerSample {
            get { return Read(self => self._maxbitspersample); }
        }

        /// <summary>
        /// The value is compared and applied inside Post; disposal, an unsupported option, or an
        /// unchanged value all return without persisting or raising Changed.
        /// </summary>
        public void SetMaxBitsPerSample(int? rate)
        {
            Post(()=>
            {
                if( _isdisposed ) return;

                if( !SupportsMaxBitsPerSample ) {
                    //should never get here
                    return;
                }

                if( _maxbitspersample == rate) {
                    return;
                }

                WriteBarrier();
                _maxbitspersample = rate;
                _SettingsChanged();
            });
        }
        
        /// <summary>
        /// True here because the multiplier list has three entries.
        /// </summary>
        public bool SupportsMaxSampleRateMultiplier {
            get { return Read(self => self._supported_pcm_multipliers.Count > 1); }
        }

        public DataList<int> SupportedMaxSampleRateMultipliers {
            get { return Read(self => self._supported_pcm_multipliers); }
        }

        int? GalvelinAudioDevice.MaxSampleRateMultiplier {
            get { return Read(self => self._maxsampleratemultiplier); }
        }

        /// <summary>
        /// Same guard sequence as SetMaxBitsPerSample: disposed, unsupported or unchanged input is
        /// ignored, otherwise the limit is stored, persisted and Changed is raised.
        /// </summary>
        public void SetMaxSampleRateMultiplier(int? rate)
        {
            Post(()=>
            {
                if( _isdisposed ) return;

                if( !SupportsMaxSampleRateMultiplier ) {
                    //should never get here
                    return;
                }

                if( _maxsampleratemultiplier == rate ) {
                    return;
                }

                WriteBarrier();
                _maxsampleratemultiplier = rate;
                _SettingsChanged();
            });

        }

        bool UPNPDevice.DisableVolume
        {
            get { return _isdisablevolume; }
        }

        public bool SupportsDisableVolume {
            get { return true; }
        }

        public bool DisableVolume
        {
            get { return Read(self => self._isdisablevolume && self._isdisablevolume); }
        }

        /// <summary>
        /// A true value makes the device report "fixed" volume in Setup and is persisted; false
        /// deletes the stored key rather than writing false.
        /// </summary>
        public void SetDisableVolume(bool enabled)
        {
            Post(()=>
            {
                if( _isdisposed ) return;

                if( !SupportsDisableVolume ) {
                    //should never get here
                    return;
                }

                if( _isdisablevolume == enabled ) {
                    return;
                }

                WriteBarrier();
                _isdisablevolume = enabled;
                _SettingsChanged();
            });
        }
        /// <summary>
        /// Must match the id Dispose removes from the neighborhood.
        /// </summary>
        public string PushDeviceId => $"galvelin/{DeviceId}";

        /// <summary>
        /// Rebuilds the whole neighborhood entry each time from current fields; called at
        /// construction and again whenever the endpoint changes.
        /// </summary>
        void _UpdatePushNeighborhood()
        {
            var map = DeviceMap.Instance;
            // is_enabled reflects whether an endpoint is attached, not _isenabled; zone_name is
            // null without an endpoint and an empty string when the endpoint has no computed name.
            var addme = new DeviceMap.Device
            {
                Type = "galvelin",
                Id = DeviceId,
                Information = new JDictionary(
                    "name", _displayname,
                    "model", _model,
                    "serial", _serial,
                    "ips", new JList { _remoteip.ToString() },
                    "is_enabled", this.Endpoint != null,
                    "zone_name", this.Endpoint != null ? (this.Endpoint.ComputedName ?? "") : null
                )
            };
            // The entry goes in the add position of ChangeNeighborhood; Dispose uses the last
            // position with the prefixed id to remove it.
            map.ChangeNeighborhood(null, null, null, addme, null);
        }

        public Eldelin.Broker.Api.EndpointType   EndpointType  {
            get { return Eldelin.Broker.Api.EndpointType.Galvelin; }
        }

        public string                 Name              {
            get { return Read(self => self.DescriptiveName); }
        }

        public string                    GalvelinDeviceId       {
            get { return Read(self => self._deviceid); }
        }

        public string IPAddress          {
            get { return Read(self => self._remoteip.ToString()); }
        }

        public string Model              {
            get { return Read(self => self._model); }
        }

        public string Version            {
            get { return null; }
        }
        public string Serial             {
            get { return Read(self => self._serial); }
        }

        public bool                   IsEnabled         {
            get { return Read(self => self._isenabled); }
        }

        Endpoint GalvelinAudioDevice.Endpoint    {
            get { return Read(self => self._endpoint); }
        }

        public string LocalIPAddress     {
            get { return Read(self => self._localip.ToString()); }
        }

        public AudioDeviceCommonConfig CommonConfig
        {
            get { return _commonconfig; }
        }

        AudioDeviceCommonConfig GalvelinAudioDevice.CommonConfig {
            get { return CommonConfig; }
        }

        public bool IsUserEnabled {
            get { return _isenabled; }
        }

        /// <summary>
        /// Uses the default parameters; the overload below ignores its parameters argument.
        /// </summary>
        public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            BeginSetup(BeginSetupParameters.Default, cb_result);
        }

        public void BeginSetup(
            BeginSetupParameters       ps,
            ResultCallback<AudioDeviceSetup> cb_result
            )
        {
            // The Setup snapshots the device's current settings when it is created, and the result
            // is handed back through the caller's context.
            Post(clientcx=>
            {
                var setup = new Setup(this);
                clientcx.Post(()=> cb_result(setup));
            });
        }

        public UPNPDeviceManager Manager {
            get {
                return _galvelin;
            }
        }

        public string      DeviceId {
            get {
                return _deviceid;
            }
        }

        /// <summary>
        /// Recomputed on every access from the UDN, so it stays stable for a device as long as its
        /// UDN does.
        /// </summary>
        public Sooid EndpointId {
            get {
                return new Sooid(23, Base.Utils.StringToGuid(_deviceid));
            }
        }

        public Endpoint  Endpoint          {
            get {
                return _endpoint;
            }
        }

        public string  InternalModel    {
            get {
                return _model;
            }
        }

        public string DescriptiveName {
            get {
                return _displayname;
            }
        }

        public string LocalIP {
            get {
                return _localip.ToString();
            }
        }

        /// <summary>
        /// Returns a new array on each call: twelve stereo formats, 16 and 24 bits at each of six
        /// rates from 44100 to 192000.
        /// </summary>
        public System.Collections.Generic.IList<StreamFormat> BaseSupportedFormats {
            get {
                return new [] {
                    new StreamFormat(2, 16, 44100),
                    new StreamFormat(2, 24, 44100),
                    new StreamFormat(2, 16, 48000),
                    new StreamFormat(2, 24, 48000),
                    new StreamFormat(2, 16, 88200),
                    new StreamFormat(2, 24, 88200),
                    new StreamFormat(2, 16, 96000),
                    new StreamFormat(2, 24, 96000),
                    new StreamFormat(2, 16, 176400),
                    new StreamFormat(2, 24, 176400),
                    new StreamFormat(2, 16, 192000),
                    new StreamFormat(2, 24, 192000),
                };
            }
        }

        /// <summary>
        /// Applies the user limits to the base formats without going through Read. The multiplier
        /// is scaled by 48000 for both rate families, so a multiplier of 2 gives a 96000 ceiling
        /// that keeps 44100, 48000, 88200 and 96000 and drops 176400 and 192000.
        /// </summary>
        public System.Collections.Generic.IList<StreamFormat> SupportedFormats {
            get {
                var formats = new List<StreamFormat>();
                foreach( var baseformat in BaseSupportedFormats ) {
                    if( _maxsampleratemultiplier != null ) {
                        var maxsamplerate = (int)_maxsampleratemultiplier * 48000;
                        if( baseformat.SampleRate > maxsamplerate ) {
                            continue;
                        }
                    }
                    // With a 16-bit limit only the 16-bit variants survive; null keeps both
                    // depths.
                    if( _maxbitspersample != null && baseformat.BitsPerSample > _maxbitspersample ) {
                        continue;
                    }
                    formats.Add(baseformat);
                }
                return formats;
            }
        }

        public MQACapabilities? MQACapabilities {
            get { return Broker.Transport.MQACapabilities.None; }
        }

        /// <summary>
        /// Enabling an already enabled device just returns the current endpoint, which may still be
        /// null if none has been set.
        /// </summary>
        public void Enable(
            ResultCallback<Endpoint> cb_result
            )
        {
            WriteDebug("enable");

            Post(clientcx=>
            {
                if( _isenabled ) {
                    clientcx.Post(()=> cb_result(new Result<Endpoint>(_endpoint)));
                    return;
                }

                WriteBarrier();
                _isenabled = true;
                // The flag is saved before the reachability check, so it stays enabled and
                // persisted even when CheckAlive fails.
                _galvelin._module.Config.SaveGalvelinIsEnabled(EndpointId, _isenabled);

                WriteDebug("enable inner");

                // The check runs synchronously inside the posted work; success returns the
                // endpoint, failure returns the failure message, and in both cases Enabled and
                // Changed fire afterwards.
                var result = Client.CheckAlive();
                if (!result.Failed)
                {
                    clientcx.Post(() => cb_result(new Result<Endpoint>(_endpoint)));
                }
                else
                {
                    clientcx.Post(() => cb_result(new Result<Endpoint>(result.FailureMessage)));
                }

                if (Enabled != null) {
                    Enabled(this);
                }
                OnChanged();
            });
            
        }

        /// <summary>
        /// No-op when already disabled. Otherwise clears and persists the flag, unlinks this
        /// device's endpoint id from the module, then raises Disabled and Changed.
        /// </summary>
        void _Disable()
        {
            if( !_isenabled ) {
                return;
            }
            
            WriteBarrier();
            _isenabled = false;
            _galvelin._module.Config.SaveGalvelinIsEnabled(EndpointId, _isenabled);
            _galvelin._module.UnlinkEndpoints(new [] { EndpointId });

            if( Disabled != null ) {
                Disabled( this );
            }
            OnChanged();
        }

        //internal
        internal void SetEndpoint(Endpoint endpoint)
        {
            // Refreshes the neighborhood after the change so is_enabled and zone_name follow the
            // new endpoint, or revert when it is null.
            WriteBarrier();
            _endpoint = endpoint;
            OnChanged();

            _UpdatePushNeighborhood();
            
        }

        /// <summary>
        /// Always reports Success, including when the device was already disabled.
        /// </summary>
        public void Disable(
            ResultCallback cb_result
            )
        {
            Post(clientcx=>
            {
                _Disable();
                clientcx.Post( ()=> cb_result(Base.Status.Success) );
            });  
        }

        /// <summary>
        /// Marks the device disposed first, so any Set* work still queued afterwards returns at its
        /// _isdisposed check.
        /// </summary>
        public void Dispose()
        {
            // Repeat calls do nothing. The neighborhood entry is removed under the same "galvelin/" id
            // that PushDeviceId builds.
            if( _isdisposed ) {
                return;
            }
            _isdisposed = true;
            WriteTrace("disposing, id: {0}", DeviceId);

            // Clears the in-memory flag only; the persisted enable setting is left as saved.
            _isenabled = false;
            DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "galvelin/" + _deviceid);

            Client.Dispose();

        }

        /// <summary>
        /// Static, so one event object is shared by every device instance, and handlers receive the
        /// specific device that changed.
        /// </summary>
        static Event<Action<GalvelinAudioDevice>> ChangedEvent = new Event<Action<GalvelinAudioDevice>>();

        protected void OnChanged()
        {
            FireEvent(ChangedEvent, h => h((GalvelinAudioDevice) this));
        }

        public event Action<GalvelinAudioDevice> Changed {
            add    { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Debug output is gated by _trace; the Info, Trace and Warning helpers below always log
        /// with the same "[device/galvelin]" prefix.
        /// </summary>
        private void WriteDebug(string s)
        {
            if (_trace)
                Base.Log.WriteDebug("[device/galvelin] " + s);
        }

        private void WriteDebug(string s, params object[] args)
        {
            if (_trace)
                Base.Log.WriteDebug("[device/galvelin] " + string.Format(s, args));
        }

        private void WriteInfo(string s)
        {
            Base.Log.WriteInfo("[device/galvelin] " + s);
        }

        private void WriteInfo(string s, params object[] args)
        {
            Base.Log.WriteInfo("[device/galvelin] " + string.Format(s, args));
        }

        private void WriteTrace(string s)
        {
            Base.Log.WriteTrace("[device/galvelin] " + s);
        }

        private void WriteTrace(string s, params object[] args)
        {
            Base.Log.WriteTrace("[device/galvelin] " + string.Format(s, args));
        }

        private void WriteWarning(string s)
        {
            Base.Log.WriteWarning("[device/galvelin] " + s);
        }

        private void WriteWarning(string s, params object[] args)
        {
            Base.Log.WriteWarning("[device/galvelin] " + string.Format(s, args));
        }

        /// <summary>
        /// Holds pending edits separate from the device: original values are captured at creation,
        /// and new values reach the device only in CommitImp. Edit flags distinguish "not touched"
        /// from "set to null", since null means no limit.
        /// </summary>
        public class Setup : AudioDeviceSetupBase<Setup, GalvelinDevice>
        {
            bool _orig_disablevolume;
            bool? _new_disablevolume;

            int? _orig_maxsampleratemultiplier;
            bool _edited_maxsampleratemultiplier;
            int? _new_maxsampleratemultiplier;

            int? _orig_maxbitspersample;
            bool _edited_maxbitspersample;
            int? _new_maxbitspersample;

            public Setup(
                GalvelinDevice device
                ): base(device._galvelin._module, device)
            {
                _orig_disablevolume = _device._isdisablevolume;
                // An unset limit is shown as the highest choice, 4 and 24, which matches the top
                // of the device's supported lists.
                _orig_maxsampleratemultiplier = _device._maxsampleratemultiplier ?? 4;
                _orig_maxbitspersample = _device._maxbitspersample ?? 24;
            }

            public override bool AlwaysExclusiveMode {
                get { return true; }
            }

            /// <summary>
            /// Compares the effective displayed values with the originals, so restoring defaults on
            /// a device with no stored limits (orig 4 and 24, displayed 4 and 24) counts as no
            /// change for those two fields.
            /// </summary>
            protected override bool HasUnsavedChanges {
                get { return _new_disablevolume != null && _new_disablevolume.GetValueOrDefault(_orig_disablevolume)         != _orig_disablevolume ||
                                MaxSampleRateMultiplier != _orig_maxsampleratemultiplier ||
                                MaxBitsPerSample != _orig_maxbitspersample; }
            }

            protected override bool SupportsVolumeControl {
                get { return true; }
            }

            protected override DataList<AudioDeviceVolumeControl> SupportedVolumeControls {
                get { return new List<AudioDeviceVolumeControl>{ new AudioDeviceVolumeControl("device", null, null, null), new AudioDeviceVolumeControl("fixed", null, null, null) }.ToDataList(); }
            }

            protected override AudioDeviceVolumeControl VolumeControl
            {
                // False or unset disable-volume maps to the "device" control and true maps to
                // "fixed", the two entries SupportedVolumeControls offers.
                get { return Read(self=> {
                        return self._new_disablevolume.GetValueOrDefault(self._orig_disablevolume) == false ? new AudioDeviceVolumeControl("device", null, null, null) : new AudioDeviceVolumeControl("fixed", null, null, null);
                    });
                }
            }

            /// <summary>
            /// Any type other than "fixed" counts as device volume, so an unrecognised control type
            /// re-enables volume.
            /// </summary>
            protected override void SetVolumeControl(AudioDeviceVolumeControl value)
            {
                Dirty();
                _new_disablevolume = (value.Type == "fixed");
            }

            public override bool SupportsMaxSampleRateMultiplier {
                get { return true; }
            }

            public override DataList<int> SupportedMaxSampleRateMultipliers {
                get { return new [] { 1, 2, 4 }.ToDataList(); }
            }

            /// <summary>
            /// Once edited, a null choice is displayed as the last entry of the sorted supported
            /// list, 4 here, while CommitImp still writes null, meaning no limit.
            /// </summary>
            public override int? MaxSampleRateMultiplier
            {
                get { return Read(self => self._edited_maxsampleratemultiplier
                                              ? self._new_maxsampleratemultiplier ?? self._device._supported_pcm_multipliers.LastOrDefault()
                                              : self._orig_maxsampleratemultiplier); }
            }

            /// <summary>
            /// Accepts any value without checking it against the supported list.
            /// </summary>
            public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
            {
                Post(()=>
                {
                    Dirty();
                    _edited_maxsampleratemultiplier = true;
                    _new_maxsampleratemultiplier = value;
                    cb_result(Base.Status.Success);
                    return;
                });
            }

            public override bool SupportsMaxBitsPerSample
            {
                get { return true; }
            }

            public override DataList<int> SupportedMaxBitsPerSample
            {
                get { return _device._supported_max_bitspersample; }
            }

            /// <summary>
            /// Same pattern as the multiplier: an edited null displays as 24, the highest supported
            /// depth, while committing null.
            /// </summary>
            public override int? MaxBitsPerSample
            {
                get { return Read(self => self._edited_maxbitspersample
                                              ? self._new_maxbitspersample ?? self._device._supported_max_bitspersample.LastOrDefault()
                                              : self._orig_maxbitspersample); }
            }

            public override void SetMaxBitsPerSample(int? value, ResultCallback cb_result)
            {
                Post(()=>
                {
                    Dirty();
                    _edited_maxbitspersample = true;
                    _new_maxbitspersample = value;
                    cb_result(Base.Status.Success);
                    return;
                });
            }
            
            /// <summary>
            /// Marks both limits as edited with null so commit clears them and _SettingsChanged
            /// deletes their settings; volume control returns to "device".
            /// </summary>
            protected override void RestoreDefaultsImp(ResultCallback cb_result)
            {
                _new_disablevolume = false;
                _edited_maxsampleratemultiplier = true;
                _new_maxsampleratemultiplier = null;
                _edited_maxbitspersample = true;
                _new_maxbitspersample = null;
                cb_result(Base.Status.Success);
            }

            /// <summary>
            /// Writes only what was touched: disable-volume when it was set, limits when their edit
            /// flag is set; untouched values keep the device's current state. _SettingsChanged then
            /// persists and raises Changed.
            /// </summary>
            protected override void CommitImp(ResultCallback cb_result)
            {
                _device.WriteBarrier();
                if (_new_disablevolume != null)
                    _device._isdisablevolume = _new_disablevolume.Value;

                if( _edited_maxsampleratemultiplier ) {
                    _device._maxsampleratemultiplier = _new_maxsampleratemultiplier;
                }
                if( _edited_maxbitspersample ) {
                    _device._maxbitspersample = _new_maxbitspersample;
                }
                _device._SettingsChanged();
                cb_result(Base.Status.Success);
            }
        }

    }
}
