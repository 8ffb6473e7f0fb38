/*
 * Extends the media channel with a second, custom namespace. Each request method builds a typed
 * payload with CreateTypedRequestPayload, adds its fields, wraps it with CreateMessage and hands
 * it to _client.SendCastMessage together with the request id and a reply callback. Most callbacks
 * reduce the reply to a bool by checking its type and a SUCCESS result; the capabilities request
 * turns the reply into a DeviceCapabilities object instead. Incoming messages on the custom
 * namespace are decoded as JSON and turned into typed events for time, playback end, data requests
 * and transport controls, while messages on other namespaces go to the media base class.
 */
using Base;
using Zalsabex.Audio.Cast.Protobuf;
using Eldelin;
using Zalsabex.JSONExtensions;
using System;

namespace Eldelin.Audio.Cast
{
    public class CastCalriRiolicationChannel : CastMediaChannel
	{
        /// <summary>
        /// Requests here are sent with CreateMessage and no namespace argument, and
        /// HandleCastMessage compares against this string to decide whether an incoming message is
        /// parsed here or passed to the media base class.
        /// </summary>
        private const string KCalriRiolicationNamespace = "urn:x-cast:com.torvolix.cast";

        /// <summary>
        /// Each flag is nullable, so a capability key missing from the reply stays distinct from an
        /// explicit false; ToJson writes back only the flags that hold a value, so absent
        /// capabilities are not turned into false on re-serialization.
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

            public JDictionary ToJson()
            {
                var json = new JDictionary();
                if (BluetoothSupported.HasValue)
                {
                    json["bluetooth_supported"] = BluetoothSupported.Value;
                }
                if (DisplaySupported.HasValue)
                {
                    json["display_supported"] = DisplaySupported.Value;
                }
                if (FocusStateSupported.HasValue)
                {
                    json["focus_state_supported"] = FocusStateSupported.Value;
                }
                if (HiResAudioSupported.HasValue)
                {
                    json["hi_res_audio_supported"] = HiResAudioSupported.Value;
                }
                if (HdrSupported.HasValue)
                {
                    json["is_hdr_supported"] = HdrSupported.Value;
                }
                if (DvSupported.HasValue)
                {
                    json["is_dv_supported"] = DvSupported.Value;
                }
                return json;
            }
        }

        /// <summary>
        /// Filled from the endedReason string of a MEDIA_FINISHED message by case-insensitive name
        /// match, so "end_of_stream" and "END_OF_STREAM" both map to End_Of_Stream; Unknown is
        /// first, so it is the value 0 that a failed parse leaves behind.
        /// </summary>
        public enum PlaybackEndedReason
        {
            Unknown,
            End_Of_Stream,
            Error,
            Stopped,
            Interrupted,
            Skipped,
            Break_Switch
        }

        /// <summary>
        /// These are raised from HandleCastMessage for the matching message types, except
        /// DeviceCapabilitiesReceived, which fires from the reply callback of
        /// RequestDeviceCapabilities.
        /// </summary>
        public event Action<DeviceCapabilities> DeviceCapabilitiesReceived;
        public event Action<PlaybackEndedReason> PlaybackEnded;
        public event Action<double> TimeUpdate;
        public event Action MooDataRequested;
        public event Action<string> TransportControl;

        /// <summary>
        /// Both this channel's namespace and the media playback namespace are passed to the base,
        /// so one channel object serves the custom requests and the inherited media requests.
        /// </summary>
        public CastCalriRiolicationChannel(
            CastClient client,
            CastReceiverChannel.ApplicationStatus appStatus
        ) : base(
            client,
            new string[] {
                KCalriRiolicationNamespace,
                KMediaPlaybackNamespace
            },
            appStatus
        ) { }

        /// <summary>
        /// Success requires the reply to carry type SCRIPT_RESULT and result SUCCESS; a null reply
        /// makes json?. yield null, the first comparison false, and &amp;&amp; stops before json is
        /// dereferenced again, so the callback gets false.
        /// </summary>
        public void RequestScript(string scriptUrl, Action<bool> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("SCRIPT", out int requestId);
            payload["url"] = scriptUrl;
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                resultAction?.Invoke(json?.GetOptString("type") == "SCRIPT_RESULT"
                    && json.GetOptString("result") == "SUCCESS");
            });
        }

        /// <summary>
        /// Unlike RequestScript, the reply here must echo the request type UPDATE_STATE rather than
        /// a separate result type.
        /// </summary>
        public void RequestStateUpdate(string state, Action<bool> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("UPDATE_STATE", out int requestId);
            payload["state"] = state;
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                resultAction?.Invoke(json?.GetOptString("type") == "UPDATE_STATE"
                    && json.GetOptString("result") == "SUCCESS");
            });
        }

        /// <summary>
        /// The port is stored as a number, not a string, so 9330 goes out as 9330; ip and api_token
        /// are written as given, including null.
        /// </summary>
        public void SendMooDataUpdate(string ip, int wsPort, string apiToken, Action<bool> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("UPDATE_MOO_DATA", out int requestId);
            payload["ip"] = ip;
            payload["port"] = wsPort;
            payload["api_token"] = apiToken;
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                resultAction?.Invoke(
                    json?.GetOptString("type") == "UPDATE_MOO_DATA"
                    && json.GetOptString("result") == "SUCCESS"
                );
            }
            );
        }

        /// <summary>
        /// The callback and DeviceCapabilitiesReceived receive the same value, which is null when
        /// the reply is missing, has another type, or lacks a capabilities dictionary, so both must
        /// handle null.
        /// </summary>
        public void RequestDeviceCapabilities(Action<DeviceCapabilities> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("GET_DEVICE_CAPABILITIES", out int requestId);
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                DeviceCapabilities capabilities = null;
                if (json?.GetOptString("type") == "DEVICE_CAPABILITIES")
                {
                    var capabilitiesJson = json.GetOptObject("capabilities") as JDictionary;
                    if (capabilitiesJson != null)
                    {
                        capabilities = new DeviceCapabilities(capabilitiesJson);
                    }
                }
                resultAction?.Invoke(capabilities);
                DeviceCapabilitiesReceived?.Invoke(capabilities);
            });
        }

        /// <summary>
        /// The settings dictionary goes into the payload as given; success means the reply type
        /// equals SET_ACTIVE_DISPLAY_ZONE and result is SUCCESS.
        /// </summary>
        public void SetActiveDisplayZone(string zoneId, JDictionary settings, Action<bool> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("SET_ACTIVE_DISPLAY_ZONE", out int requestId);
            payload["zone_id"] = zoneId;
            payload["settings"] = settings;
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                resultAction?.Invoke(
                    json?.GetOptString("type") == "SET_ACTIVE_DISPLAY_ZONE"
                    && json.GetOptString("result") == "SUCCESS"
                );
            }
            );
        }

        public void UpdateDisplaySettings(JDictionary settings, Action<bool> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("UPDATE_DISPLAY_SETTINGS", out int requestId);
            payload["settings"] = settings;
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                resultAction?.Invoke(
                    json?.GetOptString("type") == "UPDATE_DISPLAY_SETTINGS"
                    && json.GetOptString("result") == "SUCCESS"
                );
            }
            );
        }

        public void SetGraphicsModes(JDictionary modes, Action<bool> resultAction = null)
        {
            var payload = CreateTypedRequestPayload("SET_GRAPHICS_MODES", out int requestId);
            payload["modes"] = modes;
            var msg = CreateMessage(payload);
            _client.SendCastMessage(msg, requestId, json => {
                resultAction?.Invoke(
                    json?.GetOptString("type") == "SET_GRAPHICS_MODES"
                    && json.GetOptString("result") == "SUCCESS"
                );
            }
            );
        }

        /// <summary>
        /// A payload that does not decode to a dictionary makes the switch value null, and types
        /// with no case match nothing, so such messages on this namespace are dropped rather than
        /// passed to the base.
        /// </summary>
        public override void HandleCastMessage(CastMessage msg)
        {
            if (msg.Namespace == KCalriRiolicationNamespace)
            {
                var payload = JSON.JsonDecode(msg.PayloadUtf8) as JDictionary;
                switch (payload?.GetOptString("type"))
                {
                    case "TIME_UPDATE":
                        // A TIME_UPDATE without a numeric currentMediaTime raises nothing.
                        var timeOpt = payload.GetOptDouble("currentMediaTime");
                        if (timeOpt.HasValue)
                        {
                            TimeUpdate?.Invoke(timeOpt.Value);
                        }
                        break;
                    case "MEDIA_FINISHED":
                        // The TryParse result is not checked: a missing or unrecognized
                        // endedReason leaves endedReason at its default, Unknown, and the event
                        // still fires.
                        Enum.TryParse<PlaybackEndedReason>(payload.GetOptString("endedReason"), true, out var endedReason);
                        PlaybackEnded?.Invoke(endedReason);
                        break;
                    case "GET_MOO_DATA":
                        Log.WriteWarning("GET_MOO_DATA REC");
                        MooDataRequested?.Invoke();
                        break;
                    case "TRANSPORT_CONTROL":
                        // Any non-null control string is forwarded unchanged; its value is
                        // interpreted only by subscribers.
                        var ctrlType = payload.GetOptString("control");
                        if (ctrlType != null)
                        {
                            TransportControl?.Invoke(ctrlType);
                        }
                        break;
                }
            }
            else
            {
                base.HandleCastMessage(msg);
            }
        }
	}
}
