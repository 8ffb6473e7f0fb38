// This file was automatically generated - do not edit
using Zalsabex.Broker.Api;
using System.IO;
using System;

using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_TelnorexAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_TelnorexAudioDevice_Proxy, RemotingThread>, IReferenceTypeProxy, TelnorexAudioDevice, AudioDevice
    {
        readonly IRemotingContext _cx;
        readonly long             _oid;
        string _backing__Eldelin_Broker_Api_TelnorexAudioDevice_ipaddress;
        string _backing__Eldelin_Broker_Api_TelnorexAudioDevice_model;
        string _backing__Eldelin_Broker_Api_TelnorexAudioDevice_version;
        bool _backing__Eldelin_Broker_Api_TelnorexAudioDevice_firmwareupdaterecommended;
        string _backing__Eldelin_Broker_Api_TelnorexAudioDevice_macaddress;
        string _backing__Eldelin_Broker_Api_TelnorexAudioDevice_networkmode;
        int? _backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthbars;
        int? _backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthdbm;
        bool _backing__Eldelin_Broker_Api_TelnorexAudioDevice_isenabled;
        Endpoint _backing__Eldelin_Broker_Api_TelnorexAudioDevice_endpoint;
        AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_TelnorexAudioDevice_commonconfig;
        bool _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsdisablevolume;
        bool _backing__Eldelin_Broker_Api_TelnorexAudioDevice_disablevolume;
        bool _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsmaxsampleratemultiplier;
        DataList<int> _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedmaxsampleratemultipliers;
        int? _backing__Eldelin_Broker_Api_TelnorexAudioDevice_maxsampleratemultiplier;
        bool _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsbuffersize;
        DataList<int> _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedbuffersizes;
        int? _backing__Eldelin_Broker_Api_TelnorexAudioDevice_buffersize;
        Product _backing__Eldelin_Broker_Api_AudioDevice_product;
        string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
        Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
        string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
        string _backing__Eldelin_Broker_Api_AudioDevice_name;
        string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
        EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

        internal Eldelin_Broker_Api_TelnorexAudioDevice_Proxy(IRemotingContext cx, long oid)
        {
            _cx  = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_TelnorexAudioDevice_Proxy Copy()
        {
            var copy = (Eldelin_Broker_Api_TelnorexAudioDevice_Proxy) MemberwiseClone();
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context  { get { return _cx; } }
        long             IReferenceTypeProxy.ObjectId { get { return _oid; } }

        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_ipaddress = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_model = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_version = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_firmwareupdaterecommended = false;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_macaddress = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_networkmode = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthbars = default(int?);
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthdbm = default(int?);
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_isenabled = false;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_endpoint = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_commonconfig = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsdisablevolume = false;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_disablevolume = false;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsmaxsampleratemultiplier = false;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedmaxsampleratemultipliers = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_maxsampleratemultiplier = default(int?);
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsbuffersize = false;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedbuffersizes = null;
            _backing__Eldelin_Broker_Api_TelnorexAudioDevice_buffersize = default(int?);
            _backing__Eldelin_Broker_Api_AudioDevice_product = null;
            _backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
            _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
            _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
            _backing__Eldelin_Broker_Api_AudioDevice_name = null;
            _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
            _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(EndpointType);
        }

        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (!initial)
            {
                WriteBarrier(false);
                Reset();
            }
            for (;;)
            {
                var id = RemotingUtils.ReadFlexInt(r, ref pos);
                if (id == 0) break;
                var mapping = props[id];
                switch (mapping.LocalId)
                {
                case 1:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_ipaddress = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_model = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_version = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_firmwareupdaterecommended = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_macaddress = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_networkmode = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthbars = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthdbm = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_isenabled = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_endpoint = (Endpoint) _cx.GetObject(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_commonconfig = (AudioDeviceCommonConfig) _cx.GetObject(r, ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsdisablevolume = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_disablevolume = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsmaxsampleratemultiplier = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedmaxsampleratemultipliers = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_maxsampleratemultiplier = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 17:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsbuffersize = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 18:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedbuffersizes = (DataList<int>) _cx.GetObject(r, ref pos);
                    break;
                case 19:
                    _backing__Eldelin_Broker_Api_TelnorexAudioDevice_buffersize = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 20:
                    _backing__Eldelin_Broker_Api_AudioDevice_product = (Product) _cx.GetObject(r, ref pos);
                    break;
                case 21:
                    _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 22:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Product) _cx.GetObject(r, ref pos);
                    break;
                case 23:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 24:
                    _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 25:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 26:
                    _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
                }
            }
            if (!initial)
            {
                FireEvent<Action<TelnorexAudioDevice>>(Eldelin_Broker_Api_TelnorexAudioDevice_ChangedEvent, (h) => h(this));
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
            default:
                throw new MissingEventException("unknown event id: " + eid);
            }
        }

        // interface Eldelin.Broker.Api.TelnorexAudioDevice

        static Event<Action<TelnorexAudioDevice>> Eldelin_Broker_Api_TelnorexAudioDevice_ChangedEvent = new Event<Action<TelnorexAudioDevice>>();

        event Action<TelnorexAudioDevice> TelnorexAudioDevice.Changed
        {
            add { AddHandler((Event) Eldelin_Broker_Api_TelnorexAudioDevice_ChangedEvent, value); }
            remove { RemoveHandler((Event) Eldelin_Broker_Api_TelnorexAudioDevice_ChangedEvent, value); }
        }

        void TelnorexAudioDevice.Enable(ResultCallback<Endpoint> cb_result)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 224, s.ToArray(), (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            int rpos = 0;
                            var ret = (Endpoint) _cx.GetObject(result.Value, ref rpos);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<Endpoint>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<Endpoint>(result)));
                        }
                    });
                }
            });
        }

        void TelnorexAudioDevice.Disable(ResultCallback cb_result)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 225, s.ToArray(), (result) =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        return;
                    });
                }
            });
        }

        void TelnorexAudioDevice.SetDisableVolume(bool enabled)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    RemotingUtils.WriteBoolean(enabled, s);
                    _cx.CallMethod(_oid, 226, s.ToArray());
                }
            });
        }

        void TelnorexAudioDevice.SetMaxSampleRateMultiplier(int? mult)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    RemotingUtils.WriteOptionalInteger(mult, s);
                    _cx.CallMethod(_oid, 227, s.ToArray());
                }
            });
        }

        void TelnorexAudioDevice.SetBufferSize(int? size)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    RemotingUtils.WriteOptionalInteger(size, s);
                    _cx.CallMethod(_oid, 228, s.ToArray());
                }
            });
        }

        // interface Eldelin.Broker.Api.AudioDevice

        void AudioDevice.BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    _cx.CallMethod(_oid, 229, s.ToArray(), (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            int rpos = 0;
                            var ret = (AudioDeviceSetup) _cx.GetObject(result.Value, ref rpos);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result)));
                        }
                    });
                }
            });
        }

        void AudioDevice.BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
        {
            Post((clientcx) =>
            {
                using (var s = new MemoryStream())
                {
                    _cx.PutObject(ps, s, false);
                    _cx.CallMethod(_oid, 230, s.ToArray(), (result) =>
                    {
                        if (result.IsSuccess)
                        {
                            int rpos = 0;
                            var ret = (AudioDeviceSetup) _cx.GetObject(result.Value, ref rpos);
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(ret)));
                        }
                        else
                        {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result<AudioDeviceSetup>(result)));
                        }
                    });
                }
            });
        }

        // properties

        string TelnorexAudioDevice.IPAddress
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_ipaddress); }
        }

        string TelnorexAudioDevice.Model
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_model); }
        }

        string TelnorexAudioDevice.Version
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_version); }
        }

        bool TelnorexAudioDevice.FirmwareUpdateRecommended
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_firmwareupdaterecommended); }
        }

        string TelnorexAudioDevice.MacAddress
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_macaddress); }
        }

        string TelnorexAudioDevice.NetworkMode
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_networkmode); }
        }

        int? TelnorexAudioDevice.SignalStrengthBars
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthbars); }
        }

        int? TelnorexAudioDevice.SignalStrengthDbM
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_signalstrengthdbm); }
        }

        bool TelnorexAudioDevice.IsEnabled
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_isenabled); }
        }

        Endpoint TelnorexAudioDevice.Endpoint
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_endpoint); }
        }

        AudioDeviceCommonConfig TelnorexAudioDevice.CommonConfig
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_commonconfig); }
        }

        bool TelnorexAudioDevice.SupportsDisableVolume
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsdisablevolume); }
        }

        bool TelnorexAudioDevice.DisableVolume
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_disablevolume); }
        }

        bool TelnorexAudioDevice.SupportsMaxSampleRateMultiplier
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsmaxsampleratemultiplier); }
        }

        DataList<int> TelnorexAudioDevice.SupportedMaxSampleRateMultipliers
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedmaxsampleratemultipliers); }
        }

        int? TelnorexAudioDevice.MaxSampleRateMultiplier
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_maxsampleratemultiplier); }
        }

        bool TelnorexAudioDevice.SupportsBufferSize
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportsbuffersize); }
        }

        DataList<int> TelnorexAudioDevice.SupportedBufferSizes
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_supportedbuffersizes); }
        }

        int? TelnorexAudioDevice.BufferSize
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_TelnorexAudioDevice_buffersize); }
        }

        Product AudioDevice.Product
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_product); }
        }

        string AudioDevice.ProductState
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_productstate); }
        }

        Product AudioDevice.BridgedProduct
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct); }
        }

        string AudioDevice.BridgedProductState
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate); }
        }

        string AudioDevice.Name
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_name); }
        }

        string AudioDevice.BridgedDeviceName
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename); }
        }

        EndpointType AudioDevice.EndpointType
        {
            get { return Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype); }
        }
    }
}
