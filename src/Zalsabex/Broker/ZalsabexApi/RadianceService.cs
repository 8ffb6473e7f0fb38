/*
 * Exposes a measurement request service to API clients and forwards each request to the transport
 * held by the shared State. JSON requests are dispatched by name in OnRequestReceived, and the one
 * binary request goes through OnRawRequestReceived. Each handler reads its arguments, calls one
 * Transport method, and turns every Result it gets back into a reply named after the result
 * status. Begin and play requests can send several intermediate replies before the final one,
 * while the other requests reply once.
 */
using System.Collections.Generic;
using Base;
using Zalsabex.Moo;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.ZalsabexApi
{
    public class RadianceService : ApiServiceRawRequest, ApiService
    {
        State _state;
        Zalsabex.Broker.Api.Root _broker;

        public RadianceService(State state)
        {
            _state = state;
            _broker = state.ApiRoot;
        }

        /// <summary>
        /// Builds a new one-element array on each read, so changing a returned array does not
        /// affect later reads.
        /// </summary>
        public IList<string> ServiceIds { get { return new string[] { "com.torvolix.radiance:1" }; } }

        public void OnRawRequestReceived(ApiRequestContext rcx, string svcname, string reqname, MooMessage message)
        {
            // Only this request carries a binary body, so it arrives on the raw path; any other
            // raw request name gets an InvalidRequest reply.
            if(reqname == "submit_measurement_signal") {
                req_submit_measurement_signal(rcx, message);
            }
            else {
                rcx.Complete("InvalidRequest", null);
            }
        }

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            switch(reqname) {
            case "begin_measurement":
                req_begin_measurement(rcx, request);
                break;
            case "end_measurement":
                req_end_measurement(rcx, request);
                break;
            case "play_measurement_signal":
                req_play_measurement_signal(rcx, request);
                break;
            case "stop_measurement_signal":
                req_stop_measurement_signal(rcx, request);
                break;
            case "reflect_measured_volume":
                req_reflect_measured_volume(rcx, request);
                break;
            // Unknown names are answered with InvalidRequest at once, so the client gets a final
            // reply instead of waiting.
            default:
                rcx.Complete("InvalidRequest", null);
                return;
            }
        }

        private void req_submit_measurement_signal(ApiRequestContext rcx, MooMessage message)
        {
            // The message content goes to the transport as raw bytes, with no parsing here.
            ByteBuffer buf = message.Content.AsByteBuffer();
            _state.Transport.SubmitMeasurement(buf, (Result r) => {
                rcx.Complete(r.Status.ToString());
            });
        }

        private void req_begin_measurement(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var measurement_key = request.GetString("measurement_key");
            var output_id = request.GetString("output_id");

            // The output id arrives as a string and is decoded to a Sooid before the call. Results
            // from the first callback are sent with Continue, which keeps the request open, and
            // results from the second with Complete, which ends it.
            _state.Transport.BeginMeasurement(measurement_key, Sooid.Decode(output_id), (Result r) => {
                rcx.Continue(r.Status.ToString());
            },
            (Result r) => {
                rcx.Complete(r.Status.ToString());
            });

            // If the client disconnects, the measurement started under this key is aborted so it
            // does not keep running without a client. A new handler is attached on every begin
            // request.
            rcx.Client.Disconnected += () => {
                _state.Transport.AbortMeasurement(measurement_key);
            };
        }

        private void req_end_measurement(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var measurement_key = request.GetString("measurement_key");

            _state.Transport.EndMeasurement(measurement_key, (Result r) => {
                rcx.Complete(r.Status.ToString());
            });
        }

        private void req_play_measurement_signal(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var measurement_key = request.GetString("measurement_key");
            var description_key = request.GetString("description_key");
            var url = request.GetString("url");

            // Uses the same Continue/Complete split as begin_measurement, plus a third callback
            // that reports playback progress as an intermediate Time reply; for t = 1500 the
            // client gets Time with seek_position_ms 1500.
            _state.Transport.PlayMeasurementSignal(measurement_key, description_key, url, (Result r) => {
                rcx.Continue(r.Status.ToString());
            },
            (Result r) => {
                rcx.Complete(r.Status.ToString());
            },
            t => {
                rcx.Continue("Time", new JDictionary() {
                    { "seek_position_ms", t }
                });
            });
        }

        private void req_stop_measurement_signal(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var measurement_key = request.GetString("measurement_key");

            _state.Transport.StopMeasurementSignal(measurement_key, (Result r) => {
                rcx.Complete(r.Status.ToString());
            });
        }

        private void req_reflect_measured_volume(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var measurement_key = request.GetString("measurement_key");
            // Volume is optional, so when the request omits it an absent value is passed on rather
            // than zero.
            var volume = request.GetOptDouble("volume");

            _state.Transport.ReflectMeasuredVolume(measurement_key, volume, (Result r) => {
                rcx.Complete(r.Status.ToString());
            });
        }
    }
}
