/*
 * Represents one HQPlayer host as an audio device. It owns a Client connection, turns its state
 * changes into Connected/Disconnected events, and holds at most one pending connect callback. The
 * object is a SharedObject on the transport thread: readers go through Read, and writers call
 * WriteBarrier before changing fields and then fire Changed. Two per-device settings, fixed volume
 * and resync delay, are loaded from EldelinSettings in the constructor and changed only through
 * the nested Setup, which stages edits and writes them back in CommitImp. The device announces
 * itself in the DeviceMap neighborhood when created and whenever its endpoint changes, and
 * withdraws itself in Dispose.
 */
using System;
using System.Collections.Generic;

using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Audio;
using Base;
using Zalsabex.Broker.Api;
using Eldelin;
using Zalsabex.Audio.HQPlayer;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
   using Client = Zalsabex.Audio.HQPlayer.Client;
   public class HQPlayerDevice : SharedObject<HQPlayerDevice, TransportThread>, Api.HQPlayerAudioDevice, IAudioDevice
   {
      readonly HQPlayer                      _hqplayer;
      readonly Client                        _client;

      bool                                   _isdisposed;

      /*** Endpoint state ***/
      Endpoint                               _endpoint;
      /// <summary>
      /// Changed only on the Connected and Disconnected states; the failure states leave it as it
      /// was.
      /// </summary>
      bool                                   _isconnected;

      /*** ControlPath state ***/
      readonly Guid                          _guid;
      readonly string                        _hostname;
      readonly string                        _displayname;
      AudioDeviceCommonConfig                _commonconfig;
      Api.Product                            _product;

      EldelinSettings                        _setting_output_disablevolume;
      bool                                   _isdisablevolume;
      EldelinSettings                        _setting_output_resyncdelay;
      double                                 _resyncdelay;

      /***********************/
      /* **** IAudioOutput **** */
      /***********************/

      public HQPlayerDevice(HQPlayer hqplayer, Guid guid, string hostname)
      {
         _hqplayer = hqplayer;
         _guid = guid;
         _hostname = hostname;
         // The state handler is attached right after the client is built and before any Connect
         // call can start a connection.
         _client = new Client(hostname);
         _client.StateChanged += ev_client_state_change;

         _commonconfig = new AudioDeviceCommonConfig(hqplayer._module, this);

         // At this point _endpoint is still null, so the first announcement carries is_enabled
         // false and a null zone_name.
         _UpdatePushNeighborhood();

         // _product stays null when autodetection finds no match; ProductState reports that case
         // as "none".
         hqplayer._module.DeviceDb.Autodetect(AutodetectData, out _product);

         _displayname = TransportUtil.MakeDisplayName(null, _product?.FriendlyName, "HQPlayer");

         // Each settings key embeds the encoded EndpointId, so every device keeps its own volume
         // and resync values.
         _setting_output_disablevolume = new EldelinSettings("hqplayer_" + Sooid.Encode(EndpointId) + "_isdisablevolume");
         _isdisablevolume = _setting_output_disablevolume.Bool;

         _setting_output_resyncdelay = new EldelinSettings("hqplayer_" + Sooid.Encode(EndpointId) + "_resyncdelay");
         _resyncdelay = _setting_output_resyncdelay.Double;
      }

      /************************/
      /* **** PUBLIC API **** */
      /************************/

      public string PushDeviceId
      {
         // Matches the Id announced in _UpdatePushNeighborhood with a "hqplayer/" prefix, which is
         // also the key Dispose uses to withdraw the device.
         get { return $"hqplayer/{_hqplayer._state.BrokerId}/{_guid}"; }
      }

      private void _UpdatePushNeighborhood()
      {
         var map = DeviceMap.Instance;
         var deviceKey = new DeviceMap.Device
         {
            Type = "hqplayer",
            Id = _hqplayer._state.BrokerId.ToString() + "/" + _guid.ToString()
         };

         // zone_name is null when there is no endpoint, and an empty string when the endpoint has
         // no computed name.
         var info = new JDictionary {
            { "hostname", _hostname },
            { "is_enabled", Endpoint != null },
            { "zone_name", Endpoint != null ? (Endpoint.ComputedName ?? "") : null }
         };
         deviceKey.Information = info;

         // Only the device argument is set to add or update this entry; Dispose removes it by
         // passing only the last, string argument.
         map.ChangeNeighborhood(null, null, null,
            deviceKey,
            null
         );
      }

      /************************/
      /* **** IAUDIODEVICE **** */
      /************************/

      public Api.Product Product
      {
         get
         {
            return Read(self => self._product);
         }
      }

      public Api.Product BridgedProduct
      {
         get
         {
            return null;
         }
      }

      public string ProductState
      {
         get
         {
            // Gives "exact_match" whenever the constructor's autodetect produced a product.
            return Read(self => self._product != null ? "exact_match" : "none");
         }
      }

      public string BridgedProductState
      {
         get { return "none"; }
      }

      public bool OverrideProduct
      {
         get { return false; }
      }

      public Product OverrideProductValue
      {
         get { return null; }
      }

      public Product OverrideBridgeProductValue
      {
         get { return null; }
      }

      public string BridgedDeviceName
      {
         get { return null; }
      }

      public DeviceAutodetectData AutodetectData
      {
         get
         {
            // A new object is built on every get; the constructor feeds it to DeviceDb.Autodetect.
            return new DeviceAutodetectData
            {
               Type = DeviceAutodetectType.HQPlayer,
               Vendor = "Signalyst",
               Model = "HQPlayer"
            };
         }
      }

      /// <summary>
      /// These internal accessors read the fields directly instead of through Read.
      /// </summary>
      public bool DisableVolumeInternal
      {
         get { return _isdisablevolume; }
      }

      public double ResyncDelayInternal
      {
         get { return _resyncdelay; }
      }

      /***********************/
      /* **** INTERNAL **** */
      /***********************/

      internal bool IsConnected
      {
         get { return _isconnected; }
      }

      /// <summary>
      /// Holds at most one pending connect request; it is cleared just before its single invocation.
      /// </summary>
      ResultCallback                _connect_cb;

      internal void Connect(ResultCallback cb_result)
      {
         // A newer request replaces an older one, and the older caller is answered Canceled before
         // the swap.
         if (_connect_cb != null)
            InvokeConnectCallback(Status.Canceled);

         _connect_cb = cb_result;
         // The result does not come from this call; ev_client_state_change later answers
         // _connect_cb.
         _client.Connect();
      }

      internal void Disconnect()
      {
         _client.Disconnect();
      }

      void InvokeConnectCallback(Status status)
      {
         if (_connect_cb != null)
         {
            Debug.WriteInfo($"[hqplayer] Invoking connect callback with {status}");
            var cb = _connect_cb;
            // The field is cleared before the call, so a callback that calls Connect again
            // installs its new request without cancelling itself.
            _connect_cb = null;
            cb(status);
         }
      }

      void ev_client_state_change(Client client, ClientState state)
      {
         switch (state)
         {
            case ClientState.Connected:
               Debug.WriteTrace("[hqplayer] [{0}] Connected", _hostname);
               _isconnected = true;
               // Subscribers to Connected are notified before the pending connect callback
               // receives Success.
               if (Connected != null)
                  Connected(this);

               InvokeConnectCallback(Status.Success);
               break;

            case ClientState.Disconnected:
               Debug.WriteTrace("[hqplayer] [{0}] Disconnected", _hostname);
               _isconnected = false;
               if (Disconnected != null)
                  Disconnected(this);

               // A disconnect while a connect is pending answers Canceled; with no pending
               // request, only the event fires.
               InvokeConnectCallback(Status.Canceled);
               break;

            // Each failure state only answers the pending callback, each with its own Status, and
            // leaves _isconnected and the events untouched.
            case ClientState.ConnectionFailed:
               Debug.WriteTrace("[hqplayer] [{0}] ConnectionFailed", _hostname);
               InvokeConnectCallback(Status.NetworkError);
               break;

            case ClientState.ConnectionFailedAuthError:
               Debug.WriteTrace("[hqplayer] [{0}] ConnectionFailedAuthError", _hostname);
               InvokeConnectCallback(new Status("HQPlayerAuthError"));
               break;

            case ClientState.ConnectionFailedSigError:
               Debug.WriteTrace("[hqplayer] [{0}] ConnectionFailedSigError", _hostname);
               InvokeConnectCallback(new Status("HQPlayerSigError"));
               break;

            case ClientState.ConnectionFailedVersionError:
               Debug.WriteTrace("[hqplayer] [{0}] ConnectionFailedVersionError", _hostname);
               InvokeConnectCallback(new Status("HQPlayerVersionError"));
               break;
         }
      }

      public event Action<HQPlayerDevice> Connected;
      public event Action<HQPlayerDevice> Disconnected;
      #region IAudioOutput implementation

      internal string DescriptiveName
      {
         get { return "HQPlayer (" + _guid.ToString() + " @ " + _hostname + ")"; }
      }

      public EndpointType EndpointType
      {
         get { return EndpointType.HQPlayer; }
      }

      public Guid Guid
      {
         get { return _guid; }
      }

      public string Name
      {
         get { return _displayname; }
      }

      public string Hostname
      {
         get { return _hostname; }
      }

      Api.Endpoint HQPlayerAudioDevice.Endpoint
      {
         get { return Read(self => self._endpoint); }
      }

      public new AudioDeviceCommonConfig CommonConfig
      {
         get { return _commonconfig; }
      }

      Api.AudioDeviceCommonConfig HQPlayerAudioDevice.CommonConfig
      {
         get { return _commonconfig; }
      }

      public bool IsUserEnabled
      {
         get { return true; }
      }

      public void BeginSetup(ResultCallback<Api.AudioDeviceSetup> cb_result)
      {
         BeginSetup(Api.BeginSetupParameters.Default, cb_result);
      }

      public void BeginSetup(Api.BeginSetupParameters ps, ResultCallback<Api.AudioDeviceSetup> cb_result)
      {
         // Setup is built on the transport thread, and its callback is posted back to the caller's
         // context.
         Post(delegate(ClientContext clientcx)
            {
               var setup = new Setup(this);
               clientcx.Post(delegate {
                  cb_result(setup);
               }
            );
         });
      }

      #endregion

      #region IAudioDevice implementation

      internal Client Client
      {
         get { return _client; }
      }

      protected override HQPlayerDevice Copy()
      {
         // MemberwiseClone is shallow, so copies share reference fields such as _client and
         // _commonconfig.
         return (HQPlayerDevice)this.MemberwiseClone();
      }

      public new void Remove(ResultCallback cb_result)
      {
         // The removal runs on this object's thread; cb_result is answered on the caller's context.
         Post(delegate (ClientContext clientcx)
         {
            _hqplayer.RemoveDevice(this);
            clientcx.Post(delegate {
               cb_result(Status.Success);
            });
         });
      }

      public override string ToString()
      {
         return DescriptiveName;
      }

      #endregion

      public Sooid EndpointId
      {
         // A new Sooid wrapping _guid is built on every get; it is the key used for settings,
         // config and endpoint unlinking.
         get { return new Sooid(23, _guid); }
      }


      /// <summary>
      /// A single static Event instance is passed to AddHandler, RemoveHandler and FireEvent for
      /// every device.
      /// </summary>
      static Event<Action<Api.HQPlayerAudioDevice>> ChangedEvent = new Event<Action<Api.HQPlayerAudioDevice>>();

      public Endpoint Endpoint
      {
         get { return _endpoint; }
      }

      public IList<StreamFormat> SupportedFormats
      {
         get
         {
            var list = new List<StreamFormat>();

            // For each channel count from 1 to 8 and each valid rate, rates below 2822400 add four
            // PCM entries (16, 24 and 32-bit integer plus 64-bit float), and higher rates add one
            // 1-bit entry. For example, 10 lower rates and 3 higher ones give 8 × (40 + 3) = 344
            // formats.
            for (int nchannels=1; nchannels<=8; nchannels++)
            {
               foreach (var samplerate in TransportUtil.ValidSampleRates)
               {
                  if (samplerate < 2822400 /* DSD64 */)
                  {
                     list.Add(new StreamFormat(nchannels, 16, samplerate, 0, false));
                     list.Add(new StreamFormat(nchannels, 24, samplerate, 0, false));
                     list.Add(new StreamFormat(nchannels, 32, samplerate, 0, false));
                     list.Add(new StreamFormat(nchannels, 64, samplerate, 0, false) { IsFloat = true });
                  }
                  else
                  {
                     list.Add(new StreamFormat(nchannels, 1, samplerate, 0, false));
                  }
               }
            }

            return list;
         }
      }

      internal void SetEndpoint(Endpoint endpoint)
      {
         // WriteBarrier comes before the field write. The Changed event and the neighborhood
         // refresh follow, so readers see the new endpoint and zone_name.
         WriteBarrier(false);
         _endpoint = endpoint;
         OnChanged();
         _UpdatePushNeighborhood();
      }

      protected void OnChanged()
      {
         FireEvent(ChangedEvent, h => h((HQPlayerAudioDevice)this));
      }

      public event Action<HQPlayerAudioDevice> Changed
      {
         add { AddHandler(ChangedEvent, value); }
         remove { RemoveHandler(ChangedEvent, value); }
      }

      public MQACapabilities? MQACapabilities
      {
         get { return Transport.MQACapabilities.None; }
      }

      public void Dispose()
      {
         if (_isdisposed)
            return;
         _isdisposed = true;

         // Teardown order: remove the module endpoint, clean up and close the client, then
         // withdraw the neighborhood entry using the same key as PushDeviceId.
         _hqplayer._module._RemoveHQPlayerEndpoint(this);

         _client.CleanUp();

         _client.Disconnect();
         _client.Dispose();

         DeviceMap.Instance.ChangeNeighborhood(
            null, null, null,
            null,
            "hqplayer/" + _hqplayer._state.BrokerId.ToString() + "/" + _guid.ToString()
         );
      }

      /*********************/
      /* **** SETUP UI **** */
      /*********************/

      public class Setup : AudioDeviceSetupBase<Setup, HQPlayerDevice>
      {
         /// <summary>
         /// The originals are copied at construction. A null _new_* value means the user has not
         /// touched that setting.
         /// </summary>
         bool        _orig_disablevolume;
         bool?       _new_disablevolume;
         double      _orig_resyncdelay;
         double?     _new_resyncdelay;

         public Setup(HQPlayerDevice device)
            : base(device._hqplayer._module, device)
         {
            _orig_disablevolume = _device._isdisablevolume;
            _orig_resyncdelay = _device._resyncdelay;
         }

         public override bool AlwaysExclusiveMode
         {
            get { return true; }
         }

         protected override bool HasUnsavedChanges
         {
            get
            {
               // Effective values are compared with the originals, so setting a value back to what
               // it was counts as no change.
               return (_new_disablevolume??_orig_disablevolume) != _orig_disablevolume ||
                      (_new_resyncdelay??_orig_resyncdelay) != _orig_resyncdelay;
            }
         }

         protected override bool SupportsVolumeControl
         {
             get { return true; }
         }

         protected override Api.DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls
         {
             get
             {
                 return new List<Api.AudioDeviceVolumeControl>
                 {
                     new AudioDeviceVolumeControl("device"),
                     new AudioDeviceVolumeControl("fixed")
                 }.ToDataList();
             }
         }

         protected override Api.AudioDeviceVolumeControl VolumeControl
         {
             get
             {
                 return Read((Setup self) =>
                 {
                     // "device" means volume control is enabled; "fixed" means volume is disabled.
                     if ((self._new_disablevolume ?? self._orig_disablevolume) == false)
                     {
                         return new AudioDeviceVolumeControl("device");
                     }
                     else
                     {
                         return new AudioDeviceVolumeControl("fixed");
                     }
                 });
             }
         }

         protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
         {
             Dirty();
             // Any type other than "fixed" enables device volume.
             _new_disablevolume = value.Type == "fixed";
         }

         protected override void RestoreDefaultsImp(ResultCallback cb_result)
         {
             // Volume is staged as enabled, while a null resync delay falls back to the original
             // value. For example, an original of 0.5 still reads as 0.5 afterwards.
             _new_disablevolume = false;
             _new_resyncdelay = null;
             cb_result(Status.Success);
         }

         public override bool SupportsResyncDelay
         {
             get { return true; }
         }

         public override double ResyncDelay
         {
             get { return Read(self => self._new_resyncdelay ?? self._orig_resyncdelay); }
         }

         public override void SetResyncDelay(double delay, ResultCallback cb_result)
         {
            // Unlike SetVolumeControl, this update is posted to the transport thread, and the
            // result is posted back to the caller.
            Post(delegate (ClientContext clientcx)
            {
               Dirty();
               _new_resyncdelay = delay;
               clientcx.Post(delegate {
                  cb_result(Status.Success);
               });
            });
         }

         protected override void CommitImp(ResultCallback cb_result)
         {
            // The barrier makes the device writable before its fields are changed from the staged
            // values.
            _device.WriteBarrier(false);

            if (_new_disablevolume != null)
            {
               _device._isdisablevolume = (bool)_new_disablevolume;
            }

            if (_new_resyncdelay != null)
            {
               _device._resyncdelay = (double)_new_resyncdelay;
            }

            // Only true is stored; false deletes the entry. A resync delay of zero or less is also
            // deleted, while the in-memory field keeps whatever value was committed.
            if (_device._isdisablevolume)
               _device._setting_output_disablevolume.Bool = true;
            else
               _device._setting_output_disablevolume.Delete();

            if (_device._resyncdelay > 0)
               _device._setting_output_resyncdelay.Double = _device._resyncdelay;
            else
               _device._setting_output_resyncdelay.Delete();

            // Changed fires only after both fields and their stored settings are updated.
            _device.OnChanged();
            cb_result(Status.Success);
         }
      }
   }
}
