/*
 * Talks to the device's platform receiver and turns RECEIVER_STATUS JSON into CastReceiverStatus,
 * ApplicationStatus, CastVolumeStatus and EQ objects. Availability and launch requests pass their
 * request id and a callback to CastClient, so each reply is parsed for that request. Status, stop
 * and volume requests send with no callback. Status messages arriving through HandleCastMessage
 * are raised on ReceiverStatusChangedEvent. An ApplicationStatus from a launch supplies the
 * transport and session ids that CastApplicationChannel needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio.Cast.Protobuf;
using Zalsabex.JSONExtensions;

namespace Eldelin.Audio.Cast
{
    public class CastReceiverChannel : CastChannel
    {
        public event Action<CastReceiverStatus> ReceiverStatusChangedEvent;

        public CastReceiverChannel(CastClient client)
            : base(client, "urn:x-cast:com.google.cast.receiver", "sender-0", "receiver-0")
        { }

        public void RequestStatus()
        {
            // Sends with no callback and discards the id, so nothing here waits for the reply; a
            // RECEIVER_STATUS reaching HandleCastMessage surfaces on ReceiverStatusChangedEvent.
            var msg = CreateMessage(CreateTypedRequestPayload("GET_STATUS", out var _));
            _client.SendCastMessage(msg);
        }

        public void RequestApplicationAvailability(string[] appIds, Action<Dictionary<string, bool>> resultListener = null)
        {
            var requestPayload = CreateTypedRequestPayload("GET_APP_AVAILABILITY", out var requestId);
            // All requested ids travel in one request as a single JSON list under appId.
            requestPayload["appId"] = new JList(appIds);
            var msg = CreateMessage(requestPayload);
            _client.SendCastMessage(msg, requestId, json =>
            {
                // Stays null when the reply is not a GET_APP_AVAILABILITY response or has no
                // availability object, and the listener is still called with that null.
                Dictionary<string, bool> results = null;
                if (json.GetOptString("responseType") == "GET_APP_AVAILABILITY")
                {
                    if (json.GetOptObject("availability") is JDictionary availability)
                    {
                        // Each key maps to true only for the exact string APP_AVAILABLE; for
                        // {"A":"APP_AVAILABLE","B":"APP_UNAVAILABLE"} the result is A=true,
                        // B=false.
                        results = availability.ToDictionary(
                            pair => pair.Key as string,
                            pair => pair.Value as string == "APP_AVAILABLE");
                    }
                }
                resultListener?.Invoke(results);
            });
        }

        public void RequestApplicationLaunch(string appId, Action<ApplicationStatus> resultListener)
        {
            var requestPayload = CreateTypedRequestPayload("LAUNCH", out var requestId);
            requestPayload["appId"] = appId;
            var msg = CreateMessage(requestPayload);
            _client.SendCastMessage(msg, requestId, json =>
            {
                ApplicationStatus app = null;
                // The launch reply is read as a full receiver status, and the launched app is
                // picked from its application list by matching appId.
                if (json?.GetOptString("type") == "RECEIVER_STATUS" && json.GetOptObject("status") is JDictionary statusJson)
                {
                    var status = new CastReceiverStatus(statusJson);
                    app = status.Applications?.Find(status => status.AppId == appId);
                }
                // A null reply, a different message type or an absent app all end here: the error
                // is logged and the listener still receives null, so callers must check for it.
                if (app == null)
                {
                    _logger.WriteError($"Failure to start application {appId} on device: {json}");
                }
                resultListener?.Invoke(app);
            });
        }

        public void RequestSessionStop(string sessionId)
        {
            var requestPayload = CreateTypedRequestPayload("STOP", out var requestId);
            requestPayload["sessionId"] = sessionId;
            var msg = CreateMessage(requestPayload);
            // Fire-and-forget: the request id goes into the payload but no callback is registered,
            // as in the volume requests below.
            _client.SendCastMessage(msg);
        }

        public void RequestSetVolume(double level)
        {
            var requestPayload = CreateTypedRequestPayload("SET_VOLUME", out var requestId);
            // Only level is set in the volume object; RequestSetMute sends the same SET_VOLUME
            // type carrying only muted.
            requestPayload["volume"] = new JDictionary
            {
                ["level"] = level,
            };
            var msg = CreateMessage(requestPayload);
            _client.SendCastMessage(msg);
        }

        public void RequestSetMute(bool mute)
        {
            var requestPayload = CreateTypedRequestPayload("SET_VOLUME", out var requestId);
            requestPayload["volume"] = new JDictionary
            {
                ["muted"] = mute,
            };
            var msg = CreateMessage(requestPayload);
            _client.SendCastMessage(msg);
        }
    
        public override void HandleCastMessage(CastMessage msg)
        {
            // Messages that fail to decode, carry another type or lack a status object are dropped
            // without raising the event.
            if (JSON.JsonDecode(msg.PayloadUtf8) is JDictionary json && json.GetOptString("type") == "RECEIVER_STATUS" && json.GetOptObject("status") is JDictionary status)
            {
                var receiverStatus = new CastReceiverStatus(status);
                ReceiverStatusChangedEvent?.Invoke(receiverStatus);
            }
        }

        /// <summary>
        /// Volume block of a receiver status; fields missing from the JSON stay null.
        /// </summary>
        public class CastVolumeStatus
        {
            public enum ControlType { Attenuation, Fixed, Master, Unknown }
            public ControlType VolumeControlType { get; }
            public double? Level { get; }
            public bool? IsMuted { get; }
            public double? StepInterval { get; }

            public CastVolumeStatus(JDictionary json)
            {
                Level = json.GetOptDouble("level");
                IsMuted = json.GetOptBool("muted");
                StepInterval = json.GetOptDouble("stepInterval");
                VolumeControlType = ControlType.Unknown;
                // Matches case-insensitively, so "attenuation" or "MASTER" map to their members,
                // while a missing or unrecognised string keeps Unknown.
                if (Enum.TryParse(json.GetOptString("controlType"), ignoreCase: true, out ControlType controlType))
                {
                    VolumeControlType = controlType;
                }
            }
        }

        public class EQSetting
        {
            public int? Frequency { get; }
            public double? GainDb { get; }
            public double? Quality { get; }

            public EQSetting(JDictionary json)
            {
                Frequency = json.GetOptInt("frequency");
                GainDb = json.GetOptDouble("gain_db");
                Quality = json.GetOptDouble("quality");
            }
        }

        /// <summary>
        /// HighShelf and LowShelf stay null when their objects are missing.
        /// </summary>
        public class EQStatus
        {
            public EQSetting HighShelf { get; }
            public EQSetting LowShelf { get; }
            public int? MaxPeakingEQs { get; }
            /// <summary>
            /// Kept as the raw JSON list; its entries are not parsed into EQSetting.
            /// </summary>
            public JList PeakingEQs { get; }
            
            public EQStatus(JDictionary json)
            {
                if (json.GetOptObject("high_shelf") is JDictionary highShelfJson)
                {
                    HighShelf = new EQSetting(highShelfJson);
                }
                if (json.GetOptObject("low_shelf") is JDictionary lowShelfJson)
                {
                    LowShelf = new EQSetting(lowShelfJson);
                }
                MaxPeakingEQs = json.GetOptInt("max_peaking_eqs");
                PeakingEQs = json.GetOptList("peaking_eqs");
            }
        }

        /// <summary>
        /// One entry of a status's applications list; its TransportId and SessionId become
        /// CastApplicationChannel's Receiver and SessionId.
        /// </summary>
        public class ApplicationStatus
        {
            public string AppId { get; }
            public string DisplayName { get; }
            public List<string> Namespaces { get; }
            public string SessionId { get; }
            public string StatusText { get; }
            public string TransportId { get; }

            public ApplicationStatus(JDictionary json)
            {
                // Created before parsing, so Namespaces is empty rather than null when the
                // namespaces list is absent.
                Namespaces = new();
                AppId = json.GetOptString("appId");
                DisplayName = json.GetOptString("displayName");
                SessionId = json.GetOptString("sessionId");
                StatusText = json.GetOptString("statusText");
                TransportId = json.GetOptString("transportId");
                if (json.GetOptList("namespaces") is JList namespaces)
                {
                    // Only each entry's name string is kept and entries without one are skipped,
                    // so [{"name":"urn:x-cast:a"},{}] yields one namespace.
                    foreach (JDictionary name in namespaces)
                    {
                        if (name.GetOptString("name") is {} s)
                        {
                            Namespaces.Add(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Root of a parsed status object, built both for HandleCastMessage events and for launch
        /// replies.
        /// </summary>
        public class CastReceiverStatus
        {
            public bool? IsActiveInput { get; }
            public bool? IsStandby { get; }
            public List<ApplicationStatus> Applications { get; }
            public CastVolumeStatus CastVolumeStatus { get; }
            public EQStatus UserEQ { get; }

            public CastReceiverStatus(JDictionary json)
            {
                IsActiveInput = json.GetOptBool("isActiveInput");
                IsStandby = json.GetOptBool("isStandBy");
                Applications = new();
                // Applications is an empty list rather than null when the array is missing, and
                // null entries are skipped.
                if (json.GetOptList("applications") is JList applications)
                {
                    foreach (JDictionary app in applications)
                    {
                        if (app != null)
                        {
                            Applications.Add(new ApplicationStatus(app));
                        }
                    }
                }
                // CastVolumeStatus and UserEQ stay null when their objects are absent.
                if (json.GetOptObject("volume") is JDictionary volumeJson)
                {
                    CastVolumeStatus = new CastVolumeStatus(volumeJson);
                }
                if (json.GetOptObject("userEq") is JDictionary userEqJson)
                {
                    UserEQ = new EQStatus(userEqJson);
                }
            }
        }
    }
}
