/*
 * Implements the media playback namespace over a cast application channel. Nested enums and
 * classes convert between JSON dictionaries and typed values: MediaInformation, Image and
 * MediaMetadata serialize outgoing data with ToJson, while MediaStatus and MediaStreamVolume are
 * read from replies. Each Request method builds a typed payload through CreateTypedRequestPayload,
 * which also hands back the request id. It adds its optional fields only when supplied and sends
 * the message on the media namespace via _client.SendCastMessage, passing the raw reply dictionary
 * to the caller's callback. Incoming MEDIA_STATUS messages are parsed into a list raised through
 * MediaStatusChangedEvent, and media error types are logged.
 */
using Base;
using Zalsabex.Audio.Cast.Protobuf;
using Eldelin;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Audio.Cast
{
    public class CastMediaChannel : CastApplicationChannel
	{
        /// <summary>
        /// Every request method below passes this namespace to CreateMessage explicitly; the
        /// derived custom channel also registers it through its constructor.
        /// </summary>
        protected const string KMediaPlaybackNamespace = "urn:x-cast:com.google.cast.media";

        /// <summary>
        /// Serialized by upper-casing the member name, so Playback_Pause becomes PLAYBACK_PAUSE in
        /// the SEEK payload's resumeState.
        /// </summary>
        public enum MediaSeekResumeState
        {
            Playback_Start,
            Playback_Pause
        }

        /// <summary>
        /// Parsed case-insensitively from a status's idleReason, so "FINISHED" maps to Finished; an
        /// unrecognized string leaves MediaStatus.IdleReason null.
        /// </summary>
        public enum IdleReason
        {
            Cancelled,
            Interrupted,
            Finished,
            Error
        }

        /// <summary>
        /// Bit values combine: a supportedMediaCommands of 3 reads as Pause | Seek, and 15 adds
        /// StreamVolume and StreamMute. Because MediaStatus casts the raw integer, bits with no
        /// named member, such as 64, are kept in the value rather than dropped.
        /// </summary>
        [Flags]
        public enum MediaCommandsFlags
        {
            None            = 0,
            Pause           = 1 << 0,
            Seek            = 1 << 1,
            StreamVolume    = 1 << 2,
            StreamMute      = 1 << 3,
            SkipForward     = 1 << 4,
            SkipBackward    = 1 << 5
        }

        // https://developers.google.com/cast/docs/reference/web_receiver/cast.framework.messages#.PlayerState
        public enum PlayerState
        {
            Idle,
            Playing,
            Buffering,
            Paused
        }

        // https://developers.google.com/cast/docs/reference/web_receiver/cast.framework.messages#.StreamType
        public enum StreamType
        {
            None,
            Buffered,
            Live
        }

        /// <summary>
        /// Both fields are nullable, so a volume object lacking level or muted leaves the matching
        /// property without a value.
        /// </summary>
        public class MediaStreamVolume
        {
            public double? Level { get; }
            public bool? Muted { get; }
            public MediaStreamVolume(JDictionary json)
            {
                Level = json.GetOptDouble("level");
                Muted = json.GetOptBool("muted");
            }
        }

        /// <summary>
        /// The first constructor builds media for a LOAD request; the second reads it from a status
        /// reply. The JSON constructor does not read metadata, and it leaves StreamType at None
        /// when streamType is missing or not a member name.
        /// </summary>
        public class MediaInformation
        {
            public string ContentId { get; set; }
            public StreamType StreamType { get; set; }
            public string ContentType { get; set; }
            public MediaMetadata Metadata { get; set; }
            public double? Duration { get; set; }
            public JDictionary CustomData { get; set; }

            public MediaInformation(
                string contentId,
                string contentType,
                StreamType streamType = StreamType.Buffered
            )
            {
                ContentId = contentId;
                ContentType = contentType;
                StreamType = streamType;
            }

            public MediaInformation(JDictionary json)
            {
                ContentId = json.GetOptString("contentId");
                if (Enum.TryParse<StreamType>(json.GetOptString("streamType"), true, out var streamType))
                {
                    StreamType = streamType;
                }
                ContentType = json.GetOptString("contentType");
                Duration = json.GetOptDouble("duration");
                CustomData = json.GetOptObject("customData") as JDictionary;
            }

            /// <summary>
            /// contentId, streamType and contentType are always written, even when null; streamType
            /// is upper-cased, so Buffered is sent as BUFFERED. Metadata, duration and customData
            /// are added only when set.
            /// </summary>
            public JDictionary ToJson()
            {
                var dict = new JDictionary {
                    { "contentId", ContentId },
                    { "streamType", StreamType.ToString().ToUpperInvariant() },
                    { "contentType", ContentType }
                };
                if (Metadata != null)
                {
                    dict["metadata"] = Metadata.ToJson();
                }
                if (Duration.HasValue)
                {
                    dict["duration"] = Duration.Value;
                }
                if (CustomData != null)
                {
                    dict["customData"] = CustomData;
                }
                return dict;
            }
        }

        public class Image
        {
            public string Url { get; set; }
            public int? Height { get; set; }
            public int? Width { get; set; }

            /// <summary>
            /// url is always written; height and width are added only when they hold a value, so an
            /// image with only Url set serializes to a single key.
            /// </summary>
            public JDictionary ToJson()
            {
                var dict = new JDictionary {
                    { "url", Url }
                };
                if (Height.HasValue)
                {
                    dict["height"] = Height.Value;
                }
                if (Width.HasValue)
                {
                    dict["width"] = Width.Value;
                }
                return dict;
            }
        }

        /// <summary>
        /// metadataType is always written from the virtual MetadataType, so a subclass changes the
        /// type code by overriding it. Text fields are added only when non-null, and images only
        /// when the list has at least one entry, so an empty list is omitted rather than sent as an
        /// empty array.
        /// </summary>
        public class MediaMetadata
        {
            public virtual int MetadataType => 0;
            public virtual string Title { get; set; }
            public virtual string Subtitle { get; set; }
            public virtual List<Image> Images { get; set; }
            public virtual string ReleaseDate { get; set; }

            public virtual JDictionary ToJson()
            {
                var json = new JDictionary()
                {
                    { "metadataType", MetadataType }
                };
                if (Title != null)
                {
                    json["title"] = Title;
                }
                if (Subtitle != null)
                {
                    json["subtitle"] = Subtitle;
                }
                if (ReleaseDate != null)
                {
                    json["releaseDate"] = ReleaseDate;
                }
                if (Images != null && Images.Count > 0)
                {
                    json["images"] = new JList(
                        Images.Select(img => img.ToJson())
                    );
                }
                return json;
            }
        }

        /// <summary>
        /// Overrides MetadataType to 3 and inherits ToJson, so serialization goes through the base
        /// method.
        /// </summary>
        public class MusicTrackMediaMetadata : MediaMetadata
        {
            public override int MetadataType => 3;
            public virtual string AlbumName { get; set; }
            public virtual string AlbumArtist { get; set; }
            public virtual string Artist { get; set; }
            public virtual string Composer { get; set; }
            public virtual int? TrackNumber { get; set; }
            public virtual int? DiscNumber { get; set; }
        }

        /// <summary>
        /// Read-only view of one entry of a MEDIA_STATUS message's status list. Each property is
        /// nullable and stays null when its key is missing, its enum text is unrecognized, or its
        /// nested value is not a dictionary.
        /// </summary>
        public class MediaStatus
        {
            public int? MediaSessionId { get; }
            public MediaInformation Media { get; }
            public double? PlaybackRate { get; }
            public PlayerState? PlayerState { get; }
            public IdleReason? IdleReason { get; }
            public double? CurrentTime { get; }
            public MediaCommandsFlags? SupportedMediaCommands { get; }
            public MediaStreamVolume Volume { get; }
            public JDictionary CustomData { get; }

            public MediaStatus(JDictionary json)
            {
                MediaSessionId = json.GetOptInt("mediaSessionId");
                PlaybackRate = json.GetOptDouble("playbackRate");
                // Case-insensitive name match: "PLAYING" becomes Playing and "BUFFERING" becomes
                // Buffering.
                if (Enum.TryParse<PlayerState>(json.GetOptString("playerState"), true, out var playerState))
                {
                    PlayerState = playerState;
                }
                if (Enum.TryParse<IdleReason>(json.GetOptString("idleReason"), true, out var idleReason))
                {
                    IdleReason = idleReason;
                }
                CurrentTime = json.GetOptDouble("currentTime");
                var mediaCommands = json.GetOptInt("supportedMediaCommands");
                // The conditional casts to the nullable enum so that an absent key gives null
                // instead of None.
                SupportedMediaCommands = mediaCommands.HasValue ? (MediaCommandsFlags?)mediaCommands.Value : null;
                var volJson = json.GetOptObject("volume") as JDictionary;
                if (volJson != null)
                {
                    Volume = new MediaStreamVolume(volJson);
                }
                var mediaInfoJson = json.GetOptObject("media") as JDictionary;
                if (mediaInfoJson != null)
                {
                    Media = new MediaInformation(mediaInfoJson);
                }
                CustomData = json.GetOptObject("customData") as JDictionary;
            }
        }

        /// <summary>
        /// Raised with every dictionary entry of a MEDIA_STATUS message parsed into a MediaStatus;
        /// it fires even when the list ends up empty.
        /// </summary>
        public event Action<List<MediaStatus>> MediaStatusChangedEvent;

        public CastMediaChannel(
            CastClient client,
            string[] namespaces,
            CastReceiverChannel.ApplicationStatus appStatus
        ) : base(
            client,
            namespaces,
            appStatus
        ) { }

        /// <summary>
        /// mediaSessionId and customData are optional and left out of the payload when not given;
        /// the raw reply dictionary goes to resultAction without interpretation.
        /// </summary>
        public void RequestMediaStatus(int? mediaSessionId = null, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            var payload = CreateTypedRequestPayload("MEDIA_STATUS", out int requestId);
            if (mediaSessionId.HasValue)
            {
                payload["mediaSessionId"] = mediaSessionId.Value;
            }
            if (customData != null)
            {
                payload["customData"] = customData;
            }
            var msg = CreateMessage(payload, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// sessionId is copied from the inherited SessionId at call time. mediaInfo is dereferenced
        /// for ToJson, so passing null throws NullReferenceException.
        /// </summary>
        public void RequestLoad(
            MediaInformation mediaInfo,
            Action<JDictionary> resultAction = null,
            bool? autoplay = null,
            double? currentTime = null,
            JDictionary customData = null)
        {
            var payload = CreateTypedRequestPayload("LOAD", out int requestId);
            payload["sessionId"] = SessionId;
            payload["media"] = mediaInfo.ToJson();
            if (autoplay.HasValue)
            {
                payload["autoplay"] = autoplay.Value;
            }
            if (currentTime.HasValue)
            {
                payload["currentTime"] = currentTime.Value;
            }
            if (customData != null)
            {
                payload["customData"] = customData;
            }
            var msg = CreateMessage(payload, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// PAUSE, STOP and PLAY share one shape: a required mediaSessionId, optional customData,
        /// and the raw reply handed to resultAction.
        /// </summary>
        public void RequestPause(int mediaSessionId, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            var payload = CreateTypedRequestPayload("PAUSE", out int requestId);
            payload["mediaSessionId"] = mediaSessionId;
            if (customData != null)
            {
                payload["customData"] = customData;
            }
            var msg = CreateMessage(payload, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// For example, mediaSessionId 5, currentTime 42.5 and resumeState Playback_Start add
        /// mediaSessionId 5, currentTime 42.5 and resumeState PLAYBACK_START to whatever
        /// CreateTypedRequestPayload already placed in the payload.
        /// </summary>
        public void RequestSeek(
            int mediaSessionId,
            Action<JDictionary> resultAction = null,
            double? currentTime = null,
            MediaSeekResumeState? resumeState = null,
            JDictionary customData = null
        )
        {
            var payload = CreateTypedRequestPayload("SEEK", out int requestId);
            payload["mediaSessionId"] = mediaSessionId;
            if (currentTime.HasValue)
            {
                payload["currentTime"] = currentTime.Value;
            }
            if (resumeState.HasValue)
            {
                // ToString on the nullable yields the underlying member name, which is then
                // upper-cased to match the wire form.
                payload["resumeState"] = resumeState.ToString().ToUpperInvariant();
            }
            if (customData != null)
            {
                payload["customData"] = customData;
            }
            var msg = CreateMessage(payload, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        public void RequestStop(
            int mediaSessionId,
            Action<JDictionary> resultAction = null,
            JDictionary customData = null
        )
        {
            var payload = CreateTypedRequestPayload("STOP", out int requestId);
            payload["mediaSessionId"] = mediaSessionId;
            if (customData != null)
            {
                payload["customData"] = customData;

            }
            var msg = CreateMessage(payload, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }


        public void RequestPlay(int mediaSessionId, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            var payload = CreateTypedRequestPayload("PLAY", out int requestId);
            payload["mediaSessionId"] = mediaSessionId;
            if (customData != null)
            {
                payload["customData"] = customData;
            }
            var msg = CreateMessage(payload, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// Switches on type without checking msg.Namespace; the derived channel sends only messages
        /// from other namespaces here. Unknown types and payloads that are not dictionaries are
        /// ignored.
        /// </summary>
        public override void HandleCastMessage(CastMessage msg)
        {
            var payload = JSON.JsonDecode(msg.PayloadUtf8) as JDictionary;
            if (payload != null)
            {
                switch (payload.GetOptString("type"))
                {
                    case "MEDIA_STATUS":
                        var statusJson = payload.GetOptList("status");
                        var statusi = new List<MediaStatus>();
                        // Entries that are not dictionaries are skipped, so the event's list can
                        // be shorter than the received status array.
                        foreach (var status in statusJson)
                        {
                            if (status is JDictionary json)
                            {
                                statusi.Add(new MediaStatus(json));
                            }
                        }
                        MediaStatusChangedEvent?.Invoke(statusi);
                        break;

                    // These four reply types are only logged with the whole message; no event is
                    // raised for them.
                    case "INVALID_PLAYER_STATE":
                    case "LOAD_FAILED":
                    case "LOAD_CANCELLED":
                    case "INVALID_REQUEST":
                        _logger.WriteError("Media error: {0}", msg);
                        break;
                }
            }
        }
    }
}
