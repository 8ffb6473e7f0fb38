using System;
using System.Collections.Generic;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

// * * * * * * * * * * * * * * * * * * * * * * * * * 
// machine-generated, do not edit
// * * * * * * * * * * * * * * * * * * * * * * * * * 

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy : SharedObject<Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy, RemotingThread>, IReferenceTypeProxy, HQPlayerAudioDevice, AudioDevice
    {
        IRemotingContext _cx;
        long _oid;
        string _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_hostname;
        Endpoint _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_endpoint;
        AudioDeviceCommonConfig _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_commonconfig;
        Product _backing__Eldelin_Broker_Api_AudioDevice_product;
        string _backing__Eldelin_Broker_Api_AudioDevice_productstate;
        Product _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct;
        string _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate;
        string _backing__Eldelin_Broker_Api_AudioDevice_name;
        string _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename;
        EndpointType _backing__Eldelin_Broker_Api_AudioDevice_endpointtype;

        internal Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy(
            IRemotingContext cx
            , long oid
            )
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy Copy()
        {
            var h = (Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy) this.MemberwiseClone();
            return h;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get{ return _cx; }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get{ return _oid; }
        }

        internal void Reset(
            )
        {
            _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_hostname = null;
            _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_endpoint = null;
            _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_commonconfig = null;
            _backing__Eldelin_Broker_Api_AudioDevice_product = null;
            _backing__Eldelin_Broker_Api_AudioDevice_productstate = null;
            _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = null;
            _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = null;
            _backing__Eldelin_Broker_Api_AudioDevice_name = null;
            _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = null;
            _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = default(EndpointType);
        }

        internal void Populate(
            PropertyMapping[] props
            , bool initial
            , byte[] r
            , ref int pos
            )
        {
            if ( false == initial )
            {
                WriteBarrier(false);
                Reset();
            }
            int mi;
            while(0!=(mi=RemotingUtils.ReadFlexInt(r,ref pos)))
            {
                var p = props[mi];
                switch(p.LocalId)
                {
                case 1:
                    _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_hostname = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_endpoint = (Endpoint) _cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_HQPlayerAudioDevice_commonconfig = (AudioDeviceCommonConfig) _cx.GetObject(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_AudioDevice_product = (Product) _cx.GetObject(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_AudioDevice_productstate = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct = (Product) _cx.GetObject(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_AudioDevice_name = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_AudioDevice_endpointtype = (EndpointType) RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
                }
            }
            if (false == initial)
            {
                FireEvent<Action<HQPlayerAudioDevice>>(_Eldelin_Broker_Api_HQPlayerAudioDevice_ChangedEvent, h=>h(this));
            }
        } // Populate

        void IReferenceTypeProxy.NotifyEvent(
            int eid
            , byte[] r
            , ref int pos
            )
        {
            switch(eid)
            {
            }
            throw new MissingEventException("unknown event id: " + eid);
        }

        static Event<Action<HQPlayerAudioDevice>> _Eldelin_Broker_Api_HQPlayerAudioDevice_ChangedEvent = new Event<Action<HQPlayerAudioDevice>>();
        event Action<HQPlayerAudioDevice> HQPlayerAudioDevice.Changed
        {
            add{ AddHandler<Action<HQPlayerAudioDevice>>(_Eldelin_Broker_Api_HQPlayerAudioDevice_ChangedEvent, value); }
            remove{ RemoveHandler<Action<HQPlayerAudioDevice>>(_Eldelin_Broker_Api_HQPlayerAudioDevice_ChangedEvent, value);}
        }

        void HQPlayerAudioDevice.Remove(
            ResultCallback cb_result
            )
        {
            Post(clientcx=>
            {
                using(var memstm = new System.IO.MemoryStream())
                {
                    _cx.CallMethod(
                        _oid
                        , 206
                        , memstm.ToArray()
                        , new ResultCallback<byte[]>(result=>
                        {
                            if (null != cb_result) clientcx.Post(()=>cb_result(new Result(result))
                            );
                        }));
                }
            });
        }

        void AudioDevice.BeginSetup(
            ResultCallback<AudioDeviceSetup> cb_result
            )
        {
            Post(clientcx=>
            {
                using(var memstm = new System.IO.MemoryStream())
                {
                    _cx.CallMethod(
                        _oid
                        , 207
                        , memstm.ToArray()
                        , new ResultCallback<byte[]>(result=>
                        {
                            if (result.IsSuccess)
                            {
                                int rpos = 0;
                                byte[] r = result.Value;
                                var ret = (AudioDeviceSetup) _cx.GetObject(r, ref rpos);
                                if (null != cb_result) clientcx.Post(()=>cb_result(new Result<AudioDeviceSetup>(ret)));

                            }
                            else
                            {
                                if (null != cb_result) clientcx.Post(()=>cb_result(new Result<AudioDeviceSetup>(result)));

                            }
                        }));
                }
            });
        }

        void AudioDevice.BeginSetup(
            BeginSetupParameters ps
            , ResultCallback<AudioDeviceSetup> cb_result
            )
        {
            Post(clientcx=>
            {
                using(var memstm = new System.IO.MemoryStream())
                {
                    _cx.PutObject(ps, memstm, false);
                    _cx.CallMethod(
                        _oid
                        , 208
                        , memstm.ToArray()
                        , new ResultCallback<byte[]>(result=>
                        {
                            if (result.IsSuccess)
                            {
                                int rpos = 0;
                                byte[] r = result.Value;
                                var ret = (AudioDeviceSetup) _cx.GetObject(r, ref rpos);
                                if (null != cb_result) clientcx.Post(()=>cb_result(new Result<AudioDeviceSetup>(ret)));

                            }
                            else
                            {
                                if (null != cb_result) clientcx.Post(()=>cb_result(new Result<AudioDeviceSetup>(result)));

                            }
                        }));
                }
            });
        }

        string HQPlayerAudioDevice.Hostname
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_HQPlayerAudioDevice_hostname);
            }
        }

        Endpoint HQPlayerAudioDevice.Endpoint
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_HQPlayerAudioDevice_endpoint);
            }
        }

        AudioDeviceCommonConfig HQPlayerAudioDevice.CommonConfig
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_HQPlayerAudioDevice_commonconfig);
            }
        }

        Product AudioDevice.Product
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_product);
            }
        }

        string AudioDevice.ProductState
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_productstate);
            }
        }

        Product AudioDevice.BridgedProduct
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproduct);
            }
        }

        string AudioDevice.BridgedProductState
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_bridgedproductstate);
            }
        }

        string AudioDevice.Name
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_name);
            }
        }

        string AudioDevice.BridgedDeviceName
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_bridgeddevicename);
            }
        }

        EndpointType AudioDevice.EndpointType
        {
            get
            {
                return base.Read(self=>self._backing__Eldelin_Broker_Api_AudioDevice_endpointtype);
            }
        }
    }

} // .Broker.Api
