/*
 * Sends typed JSON requests to a Cast receiver over a custom namespace and turns the receiver's
 * replies and unsolicited messages into callbacks and events. Each request method builds a payload
 * with CreateTypedRequestPayload, which also yields a request id. It sends the payload through the
 * shared client with that id and a reply callback. The callback reduces the reply to a bool, or to
 * a capabilities object. Incoming messages on the custom namespace are decoded and dispatched by
 * their "type" field to the public events, while messages on any other namespace go to the media
 * channel base.
 */
using System;
using Base;
using Zalsabex;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex.Audio.Cast.Protobuf;

namespace Zalsabex.Audio.Cast
{
    public class CastCalriRiolicationChannel : CastMediaChannel
    {
        /// <summary>
        /// Values are matched case-insensitively against the receiver's "endedReason" text, so
        /// "end_of_stream" maps to End_Of_Stream. Unknown is the first member, so it is what a
        /// failed parse leaves behind.
        /// </summary>
        public enum PlaybackEndedReason
        {
            Unknown, End_Of_Stream, Error, Stopped, Interrupted, Skipped, Break_Switch
        }

        /// <summary>
        /// Only messages on this namespace are decoded by HandleCastMessage below.
        /// </summary>
        private const String KCalriRiolicationNamespace = "urn:x-cast:com.roonlabs.cast";

        public event Action<DeviceCapabilities>? DeviceCapabilitiesReceived;
        public event Action<PlaybackEndedReason, Int64?>? PlaybackEnded;
        public event Action<double, Int64?>? TimeUpdate;
        public event Action? MooDataRequested;
        public event Action<string>? TransportControl;

        /// <summary>
        /// Both the custom namespace and the standard Cast media namespace are registered, so media
        /// messages keep reaching the base channel's handler.
        /// </summary>
        public CastCalriRiolicationChannel(CastClient client, CastReceiverChannel.ApplicationStatus appStatus) : base(client, [KCalriRiolicationNamespace, "urn:x-cast:com.google.cast.media"], appStatus) { }


        /// <summary>
        /// Unlike the other requests, success here requires a reply typed SCRIPT_RESULT rather than
        /// an echo of the request type, plus result SUCCESS; a null reply yields false.
        /// </summary>
        public void RequestScript(string scriptUrl, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("SCRIPT", out int requestId);
            payload["url"] = scriptUrl;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) => resultAction?.Invoke(json?.GetOptString("type") == "SCRIPT_RESULT" && json.GetOptString("result") == "SUCCESS"));
        }

        /// <summary>
        /// The callback gets true only when the reply echoes UPDATE_STATE with result SUCCESS; any
        /// other or null reply gives false.
        /// </summary>
        public void RequestStateUpdate(string state, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("UPDATE_STATE", out int requestId);
            payload["state"] = state;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) => resultAction?.Invoke(json?.GetOptString("type") == "UPDATE_STATE" && json.GetOptString("result") == "SUCCESS"));
        }

        public void RequestMetadataUpdate(MediaMetadata metadata, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("UPDATE_METADATA", out int requestId);
            // A null metadata argument stores a null value under the key rather than leaving the
            // key out.
            payload["metadata"] = metadata?.ToJson();

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) => resultAction?.Invoke(json?.GetOptString("type") == "UPDATE_METADATA" && json.GetOptString("result") == "SUCCESS"));
        }

        public void RequestStreamStopped(long streamToken, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("STREAM_STOPPED", out int requestId);
            // Uses the same "zalsabexStreamToken" key that incoming TIME_UPDATE and MEDIA_FINISHED
            // messages carry.
            payload["zalsabexStreamToken"] = streamToken;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) => resultAction?.Invoke(json?.GetOptString("type") == "STREAM_STOPPED" && json.GetOptString("result") == "SUCCESS"));
        }

        public void SendMooDataUpdate(string ip, int wsPort, string apiToken, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("UPDATE_MOO_DATA", out int requestId);
            payload["ip"] = ip;
            // The port goes out as a JSON number, the address and token as strings.
            payload["port"] = wsPort;
            payload["api_token"] = apiToken;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) =>
            {
                var type = json?.GetOptString("type");
                var result = json?.GetOptString("result");
                resultAction?.Invoke(type == "UPDATE_MOO_DATA" && result == "SUCCESS");
            });
        }

        /// <summary>
        /// Each flag is nullable, so a receiver that omits a key is kept distinct from one that
        /// reports false.
        /// </summary>
        public class DeviceCapabilities
        {
            public bool? BluetoothSupported { get; }
            public bool? DisplaySupported { get; }
            public bool? FocusStateSupported { get; }
            public bool? HiResAudioSupported { get; }
            public bool? HdrSupported { get; }
            public bool? DvSupported { get; }

            public DeviceCapabilities(JDictionary json)
            {
                BluetoothSupported = json.GetOptBool("bluetooth_supported");
                DisplaySupported = json.GetOptBool("display_supported");
                FocusStateSupported = json.GetOptBool("focus_state_supported");
                HiResAudioSupported = json.GetOptBool("hi_res_audio_supported");
                HdrSupported = json.GetOptBool("is_hdr_supported");
                DvSupported = json.GetOptBool("is_dv_supported");
            }

            /// <summary>
            /// Writes only the flags that are non-null, under the same keys the constructor reads.
            /// A parsed-then-serialised object therefore keeps the same set of present keys.
            /// </summary>
            public JDictionary ToJson()
            {
                var json = new JDictionary();
                if (BluetoothSupported != null) json["bluetooth_supported"] = BluetoothSupported.Value;
                if (DisplaySupported != null) json["display_supported"] = DisplaySupported.Value;
                if (FocusStateSupported != null) json["focus_state_supported"] = FocusStateSupported.Value;
                if (HiResAudioSupported != null) json["hi_res_audio_supported"] = HiResAudioSupported.Value;
                if (HdrSupported != null) json["is_hdr_supported"] = HdrSupported.Value;
                if (DvSupported != null) json["is_dv_supported"] = DvSupported.Value;
                return json;
            }
        }

        /// <summary>
        /// The callback is always invoked, with null when the reply is not typed
        /// DEVICE_CAPABILITIES or lacks a "capabilities" object. DeviceCapabilitiesReceived fires
        /// only for a parsed result, and after the callback.
        /// </summary>
        public void RequestDeviceCapabilities(Action<DeviceCapabilities?>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("GET_DEVICE_CAPABILITIES", out int requestId);

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) =>
            {
                DeviceCapabilities? capabilities = null;
                if (json?.GetOptString("type") == "DEVICE_CAPABILITIES")
                {
                    if (json.GetOptObject("capabilities") is JDictionary capsJson)
                    {
                        capabilities = new DeviceCapabilities(capsJson);
                    }
                }
                resultAction?.Invoke(capabilities);
                if (capabilities != null)
                {
                    DeviceCapabilitiesReceived?.Invoke(capabilities);
                }
            });
        }

        public void SetActiveDisplayZone(string zoneId, JDictionary settings, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("SET_ACTIVE_DISPLAY_ZONE", out int requestId);
            payload["zone_id"] = zoneId;
            // The caller's settings dictionary is placed into the payload as is.
            payload["settings"] = settings;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) =>
            {
                var type = json?.GetOptString("type");
                var result = json?.GetOptString("result");
                resultAction?.Invoke(type == "SET_ACTIVE_DISPLAY_ZONE" && result == "SUCCESS");
            });
        }

        public void UpdateDisplaySettings(JDictionary settings, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("UPDATE_DISPLAY_SETTINGS", out int requestId);
            payload["settings"] = settings;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) =>
            {
                var type = json?.GetOptString("type");
                var result = json?.GetOptString("result");
                resultAction?.Invoke(type == "UPDATE_DISPLAY_SETTINGS" && result == "SUCCESS");
            });
        }

        /// <summary>
        /// Same reply rule as the other requests: true only for a SET_GRAPHICS_MODES echo with
        /// result SUCCESS.
        /// </summary>
        public void SetGraphicsModes(JDictionary modes, Action<bool>? resultAction = null)
        {
            JDictionary payload = CreateTypedRequestPayload("SET_GRAPHICS_MODES", out int requestId);
            payload["modes"] = modes;

            var message = CreateMessage(payload);
            _client.SendCastMessage(message, requestId, (json) =>
            {
                var type = json?.GetOptString("type");
                var result = json?.GetOptString("result");
                resultAction?.Invoke(type == "SET_GRAPHICS_MODES" && result == "SUCCESS");
            });
        }

        public override void HandleCastMessage(CastMessage msg)
        {
            if (msg.Namespace == KCalriRiolicationNamespace)
            {
                // Payloads that are not a JSON object, and types not listed below, are dropped
                // without any event.
                if (JSON.JsonDecode(msg.PayloadUtf8) is JDictionary json)
                {
                    var type = json.GetOptString("type");
                    if (type == "TIME_UPDATE")
                    {
                        var time = json.GetOptDouble("currentMediaTime");
                        // A TIME_UPDATE without "currentMediaTime" raises nothing; the stream
                        // token is passed as null when absent.
                        if (time != null) TimeUpdate?.Invoke(time.Value, json.GetOptLong("zalsabexStreamToken"));
                    }
                    else if (type == "MEDIA_FINISHED")
                    {
                        // The TryParse result is ignored. A missing or unrecognised "endedReason"
                        // leaves reason at its default, Unknown, and the event still fires.
                        Enum.TryParse(json.GetOptString("endedReason"), true, out PlaybackEndedReason reason);
                        PlaybackEnded?.Invoke(reason, json.GetOptLong("zalsabexStreamToken"));
                    }
                    else if (type == "GET_MOO_DATA")
                    {
                        MooDataRequested?.Invoke();
                    }
                    else if (type == "TRANSPORT_CONTROL")
                    {
                        // The event fires only when "control" comes back as a string.
                        if (json.GetOptString("control") is string control) TransportControl?.Invoke(control);
                    }
                }
            }
            else
            {
                // Messages on the media namespace, and any other, are left to the base channel.
                base.HandleCastMessage(msg);
            }
        }
    }
}
