/*
 * Adapts AudioDeviceCommonConfig for remoting and, unlike the adapters without methods, dispatches
 * three remote calls to it. Serialize sends one boolean field. Call decodes any argument from the
 * request bytes, invokes the matching asynchronous method on the object, and reports the outcome
 * to cb_result as a byte array. Results that carry an object are written through the shared
 * context into a fresh memory stream, and a failure is passed on as a Result<byte[]> built from
 * the failed result.
 */
using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_AudioDeviceCommonConfig_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        public Eldelin_Broker_Api_AudioDeviceCommonConfig_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
            _cx = cx;
        }

        public object Create(long oid) {
            return new Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy(_cx, oid);
        }

        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            var h = (Eldelin_Broker_Api_AudioDeviceCommonConfig_Proxy)obj;
            h.Populate(props, initial, r, ref pos);
        }

        public void Serialize(object obj, Stream stream) {
            var h = (Zalsabex.Broker.Api.AudioDeviceCommonConfig)obj;
            // SupportsDspConfig is sent only when it is true, so a false value is conveyed by tag
            // 1 being absent.
            if (h.SupportsDspConfig) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.SupportsDspConfig, stream);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj) {}

        public void Unbind(object obj) {}

        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            var k = (Zalsabex.Broker.Api.AudioDeviceCommonConfig)obj;
            // Ids 331, 332 and 333 are the only ones matched. Any other id throws
            // MissingMethodException synchronously instead of calling cb_result.
            switch (methodid) {
                case 331:
                    k.GetConfigInfo(result => {
                        if (result.IsSuccess) {
                            using (var __stream = new MemoryStream()) {
                                // The bytes are copied out with ToArray before the stream is
                                // disposed, so the callback receives a complete array.
                                _cx.PutObject(result.Value, __stream, false);
                                cb_result(new Result<byte[]>(__stream.ToArray()));
                            }
                        } else {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                    break;
            
                case 332:
                    // The single argument is read from r at pos, and because pos is passed by ref
                    // it moves past the argument.
                    var __arg_x = (Zalsabex.Broker.Api.AudioDeviceCommonConfigEdit)_cx.GetObject(r, ref pos);
                    k.EditConfig(__arg_x, result => {
                        if (result.IsSuccess) {
                            // EditConfig yields no value, so success is reported as an empty byte
                            // array.
                            cb_result(new Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                        } else {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                    break;
            
                case 333:
                    k.GetDspConfig(result => {
                        if (result.IsSuccess) {
                            using (var __stream = new MemoryStream()) {
                                _cx.PutObject(result.Value, __stream, false);
                                cb_result(new Result<byte[]>(__stream.ToArray()));
                            }
                        } else {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                    break;
            
                default:
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
            }
        }
    }
}
