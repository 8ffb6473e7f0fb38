/*
 * Builds and reads the media-playback messages of a cast receiver application, and sends its
 * playback requests. Each Request method takes a typed payload and request id from the base
 * channel, adds its fields, and wraps the payload in a message under the media namespace. It then
 * hands the message to the client with an optional result callback. Incoming payloads reach
 * HandleCastMessage, which decodes the JSON and builds either a list of MediaStatus objects or a
 * MediaError, then raises the matching event. The MediaStatus constructors in turn build the
 * nested media, queue, track and metadata readers. Enum values go out through ToCastWire and come
 * back through case-insensitive enum parsing (sometimes with underscores removed) or through
 * ParseRepeatMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Audio.Cast.Protobuf;

namespace Zalsabex.Audio.Cast
{
    /// <summary>
    /// Keeps no playback state of its own, so the mediaSessionId for Pause, Seek, Stop and Play
    /// must be taken from a received MediaStatus and passed back in by the caller.
    /// </summary>
    public class CastMediaChannel : CastApplicationChannel
    {
        /// <summary>
        /// Every request in this class is wrapped by CreateMessage under this namespace.
        /// </summary>
        protected const string KMediaPlaybackNamespace = "urn:x-cast:com.google.cast.media";

        /// <summary>Maps a C# enum member (PascalCase) to spec wire vocabulary (SCREAMING_SNAKE_CASE).</summary>
        internal static string ToCastWire(Enum value)
        {
            // Walks the enum name once, upper-casing every character and inserting an underscore
            // where a new word begins.
            var name = value.ToString();
            // The four extra characters leave room for a few inserted underscores before the
            // builder has to grow.
            var sb = new System.Text.StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                // Only a capital after the first character can trigger an underscore, so the
                // result never starts with one.
                if (i > 0 && char.IsUpper(c))
                {
                    char prev = name[i - 1];
                    // A lower-case letter or a digit before a capital marks a word boundary:
                    // DropShadow becomes DROP_SHADOW and Mpeg2Ts becomes MPEG2_TS. An existing
                    // underscore does not count as a separator, so Playback_Start becomes
                    // PLAYBACK_START rather than PLAYBACK__START.
                    bool prevIsSeparator = !char.IsUpper(prev) && prev != '_';
                    // Inside a run of capitals, the last capital before a lower-case letter starts
                    // the next word. In EAc3 the A is followed by c, giving E_AC3, while Ac3 stays
                    // AC3.
                    bool peekIsLower = i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if (prevIsSeparator || (char.IsUpper(prev) && peekIsLower))
                        sb.Append('_');
                }
                // The invariant culture keeps the output the same on every machine; digits and
                // underscores pass through unchanged.
                sb.Append(char.ToUpperInvariant(c));
            }
            return sb.ToString();
        }

        /// <summary>Parses a spec wire token (SCREAMING_SNAKE) to its C# enum member.</summary>
        internal static RepeatMode? ParseRepeatMode(string wire)
        {
            // The repeat tokens carry a REPEAT_ prefix and REPEAT_SINGLE pairs with One, so this
            // mapping is written out by hand instead of reversing ToCastWire. A null or unknown
            // token reaches default and leaves the caller's RepeatMode null.
            switch (wire)
            {
                case "REPEAT_OFF": return RepeatMode.Off;
                case "REPEAT_ALL": return RepeatMode.All;
                case "REPEAT_SINGLE": return RepeatMode.One;
                case "REPEAT_ALL_AND_SHUFFLE": return RepeatMode.AllAndShuffle;
                default: return null;
            }
        }

        /// <summary>
        /// Written through ToCastWire, so TsAac goes out as TS_AAC and EAc3 as E_AC3. On input,
        /// underscores are stripped before a case-insensitive parse.
        /// </summary>
        public enum HlsSegmentFormat { Aac, Ac3, EAc3, Fmp4, Mp3, Ts, TsAac }
        /// <summary>
        /// Mpeg2Ts is written as MPEG2_TS; on input the underscore is removed and mpeg2ts is
        /// matched ignoring case.
        /// </summary>
        public enum HlsVideoSegmentFormat { Mpeg2Ts, Fmp4 }
        /// <summary>
        /// Parsed from the idleReason field of a status; a token that matches no member leaves
        /// IdleReason null.
        /// </summary>
        public enum IdleReason { Cancelled, Interrupted, Finished, Error }
        /// <summary>
        /// Single-word names, so AUDIO, VIDEO and IMAGE match directly in a case-insensitive parse.
        /// </summary>
        public enum MediaCategory { Audio, Video, Image }

        /// <summary>
        /// Bit set cast straight from the integer supportedMediaCommands field, so bits with no
        /// named member survive the cast. QueueRepeat and AllBasicMedia are unions meant for tests
        /// such as (flags &amp; QueueRepeat) != 0. StreamTransfer, at bit 18, is declared after
        /// them but belongs to neither.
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
            SkipBackward    = 1 << 5,
            QueueNext       = 1 << 6,
            QueuePrev       = 1 << 7,
            QueueShuffle    = 1 << 8,
            SkipAd          = 1 << 9,
            QueueRepeatAll  = 1 << 10,
            QueueRepeatOne  = 1 << 11,
            QueueRepeat     = QueueRepeatOne | QueueRepeatAll,
            EditTracks      = 1 << 12,
            PlaybackRate    = 1 << 13,
            Like            = 1 << 14,
            Dislike         = 1 << 15,
            Follow          = 1 << 16,
            Unfollow        = 1 << 17,
            AllBasicMedia   = Pause | Seek | StreamVolume | StreamMute | EditTracks | PlaybackRate,
            StreamTransfer  = 1 << 18
        }

        /// <summary>
        /// ToCastWire keeps the underscore in these names, giving PLAYBACK_START and PLAYBACK_PAUSE
        /// for RequestSeek.
        /// </summary>
        public enum MediaSeekResumeState { Playback_Start, Playback_Pause }
        /// <summary>
        /// Matched case-insensitively, so PLAYING reads as Playing; anything else leaves
        /// PlayerState null.
        /// </summary>
        public enum PlayerState { Idle, Playing, Buffering, Paused }
        /// <summary>
        /// Read only through ParseRepeatMode; nothing in this class writes it with ToCastWire.
        /// </summary>
        public enum RepeatMode { Off, One, All, AllAndShuffle }
        /// <summary>
        /// None is the default value, so a MediaInformation read from JSON without a recognised
        /// streamType keeps None and writes NONE back out.
        /// </summary>
        public enum StreamType { None, Buffered, Live }
        /// <summary>
        /// The text-track style enums are parsed with underscores removed, so DROP_SHADOW,
        /// MONOSPACED_SANS_SERIF and ROUNDED_CORNERS match their members and the ToCastWire output
        /// round-trips.
        /// </summary>
        public enum TextTrackEdgeType { None, Outline, DropShadow, Raised, Depressed }
        public enum TextTrackFontGenericFamily { SansSerif, MonospacedSansSerif, Serif, MonospacedSerif, Casual, Cursive, SmallCapitals }
        public enum TextTrackFontStyle { Normal, Bold, BoldItalic, Italic }
        /// <summary>
        /// Unlike the style enums, subtype is parsed without removing underscores; every member
        /// here is a single word, so the raw token matches ignoring case.
        /// </summary>
        public enum TextTrackType { Subtitles, Captions, Descriptions, Chapters, Metadata }
        public enum TextTrackWindowType { None, Normal, RoundedCorners }
        public enum TrackType { Text, Audio, Video }

        /// <summary>
        /// Read-only volume snapshot from a status.
        /// </summary>
        public class MediaStreamVolume
        {
            public double? Level { get; }
            public bool? Muted { get; }
            /// <summary>
            /// Either field stays null when the status leaves it out.
            /// </summary>
            public MediaStreamVolume(JDictionary json)
            {
                Level = json.GetOptDouble("level");
                Muted = json.GetOptBool("muted");
            }
        }

        /// <summary>
        /// Raised once per MEDIA_STATUS message with every parsed entry, possibly an empty list;
        /// handlers run synchronously inside HandleCastMessage.
        /// </summary>
        public event Action<List<MediaStatus>> MediaStatusChangedEvent;
        /// <summary>
        /// Raised after logging for each error message type listed in HandleCastMessage, superseded
        /// loads included.
        /// </summary>
        public event Action<MediaError> MediaErrorEvent;

        /// <summary>
        /// Track descriptor that is either read from a received status or built by the sender and
        /// serialised with ToJson.
        /// </summary>
        public class Track
        {
            public int TrackId { get; set; }
            public TrackType? Type { get; set; }
            public string TrackContentId { get; set; }
            public string TrackContentType { get; set; }
            public string Name { get; set; }
            public string Language { get; set; }
            public TextTrackType? Subtype { get; set; }
            public JDictionary CustomData { get; set; }

            /// <summary>
            /// Sender-side constructor; fields are then set through the properties.
            /// </summary>
            public Track() { }
            public Track(JDictionary json)
            {
                // A missing trackId becomes 0, and ToJson always writes trackId, so such a track
                // goes back out with id 0.
                TrackId = json.GetOptInt("trackId") ?? default;
                // Track type tokens are single words, so AUDIO, TEXT or VIDEO match directly;
                // anything else leaves Type null.
                if (Enum.TryParse<TrackType>(json.GetOptString("type"), true, out var type)) Type = type;
                TrackContentId = json.GetOptString("trackContentId");
                TrackContentType = json.GetOptString("trackContentType");
                Name = json.GetOptString("name");
                Language = json.GetOptString("language");
                if (Enum.TryParse<TextTrackType>(json.GetOptString("subtype"), true, out var subtype)) Subtype = subtype;
                // A customData value that is not an object is dropped instead of throwing.
                CustomData = json.GetOptObject("customData") as JDictionary;
            }

            /// <summary>
            /// trackId is the only field always written; every other field appears only when set,
            /// with enums in upper-case wire form (Captions goes out as CAPTIONS).
            /// </summary>
            public JDictionary ToJson()
            {
                var json = new JDictionary {
                    ["trackId"] = TrackId,
                };
                if (Type.HasValue) json["type"] = CastMediaChannel.ToCastWire(Type.Value);
                if (TrackContentId != null) json["trackContentId"] = TrackContentId;
                if (TrackContentType != null) json["trackContentType"] = TrackContentType;
                if (Name != null) json["name"] = Name;
                if (Language != null) json["language"] = Language;
                if (Subtype.HasValue) json["subtype"] = CastMediaChannel.ToCastWire(Subtype.Value);
                if (CustomData != null) json["customData"] = CustomData;
                return json;
            }
        }

        /// <summary>
        /// Caption appearance settings; colour and font-family strings are passed through as given,
        /// with no format check.
        /// </summary>
        public class TextTrackStyle
        {
            public double? FontScale { get; set; }
            public string ForegroundColor { get; set; }
            public string BackgroundColor { get; set; }
            public string FontFamily { get; set; }
            public TextTrackFontGenericFamily? FontGenericFamily { get; set; }
            public TextTrackFontStyle? FontStyle { get; set; }
            public TextTrackEdgeType? EdgeType { get; set; }
            public string EdgeColor { get; set; }
            public string WindowColor { get; set; }
            public TextTrackWindowType? WindowType { get; set; }
            public JDictionary CustomData { get; set; }

            public TextTrackStyle() { }
            public TextTrackStyle(JDictionary json)
            {
                FontScale = json.GetOptDouble("fontScale");
                ForegroundColor = json.GetOptString("foregroundColor");
                BackgroundColor = json.GetOptString("backgroundColor");
                FontFamily = json.GetOptString("fontFamily");
                // The null-conditional skips Replace when the key is absent, and TryParse then
                // fails on null and leaves the property null. MONOSPACED_SANS_SERIF becomes
                // MONOSPACEDSANSSERIF, which matches MonospacedSansSerif ignoring case.
                if (Enum.TryParse<TextTrackFontGenericFamily>(json.GetOptString("fontGenericFamily")?.Replace("_", ""), true, out var fontGeneric)) FontGenericFamily = fontGeneric;
                if (Enum.TryParse<TextTrackFontStyle>(json.GetOptString("fontStyle")?.Replace("_", ""), true, out var fontStyle)) FontStyle = fontStyle;
                if (Enum.TryParse<TextTrackEdgeType>(json.GetOptString("edgeType")?.Replace("_", ""), true, out var edgeType)) EdgeType = edgeType;
                EdgeColor = json.GetOptString("edgeColor");
                WindowColor = json.GetOptString("windowColor");
                if (Enum.TryParse<TextTrackWindowType>(json.GetOptString("windowType")?.Replace("_", ""), true, out var windowType)) WindowType = windowType;
                CustomData = json.GetOptObject("customData") as JDictionary;
            }

            /// <summary>
            /// Builds the style object field by field; an instance with nothing set serialises as
            /// an empty object.
            /// </summary>
            public JDictionary ToJson()
            {
                var json = new JDictionary();
                if (FontScale.HasValue) json["fontScale"] = FontScale;
                if (ForegroundColor != null) json["foregroundColor"] = ForegroundColor;
                if (BackgroundColor != null) json["backgroundColor"] = BackgroundColor;
                if (FontFamily != null) json["fontFamily"] = FontFamily;
                if (FontGenericFamily.HasValue) json["fontGenericFamily"] = CastMediaChannel.ToCastWire(FontGenericFamily.Value);
                if (FontStyle.HasValue) json["fontStyle"] = CastMediaChannel.ToCastWire(FontStyle.Value);
                if (EdgeType.HasValue) json["edgeType"] = CastMediaChannel.ToCastWire(EdgeType.Value);
                if (EdgeColor != null) json["edgeColor"] = EdgeColor;
                if (WindowColor != null) json["windowColor"] = WindowColor;
                if (WindowType.HasValue) json["windowType"] = CastMediaChannel.ToCastWire(WindowType.Value);
                if (CustomData != null) json["customData"] = CustomData;
                return json;
            }
        }

        /// <summary>
        /// Ad break placed on the content timeline, which refers to its clips by their ids.
        /// </summary>
        public class Break
        {
            public string Id { get; set; }
            public double? Position { get; set; }
            public List<string> BreakClipIds { get; set; }
            public double? Duration { get; set; }
            public bool? IsEmbedded { get; set; }
            public bool? IsWatched { get; set; }

            public Break() { }
            public Break(JDictionary json)
            {
                Id = json.GetOptString("id");
                Position = json.GetOptDouble("position");
                Duration = json.GetOptDouble("duration");
                IsEmbedded = json.GetOptBool("isEmbedded");
                IsWatched = json.GetOptBool("isWatched");
                // Only string entries of breakClipIds are kept; numbers or objects in the list are
                // skipped silently. A missing list leaves BreakClipIds null rather than empty.
                if (json.GetOptObject("breakClipIds") is JList clips)
                {
                    BreakClipIds = new List<string>();
                    foreach (var c in clips)
                        if (c is string s) BreakClipIds.Add(s);
                }
            }

            public JDictionary ToJson()
            {
                var json = new JDictionary();
                if (Id != null)
                    json["id"] = Id;
                if (Position.HasValue)
                    json["position"] = Position;
                if (Duration.HasValue)
                    json["duration"] = Duration;
                if (IsEmbedded.HasValue)
                    json["isEmbedded"] = IsEmbedded;
                if (IsWatched.HasValue)
                    json["isWatched"] = IsWatched;
                // An empty clip list is omitted just like a null one, so reading this JSON back
                // yields null and not an empty list.
                if (BreakClipIds != null && BreakClipIds.Count > 0)
                    json["breakClipIds"] = new JList(BreakClipIds.Cast<object>());
                return json;
            }
        }

        /// <summary>
        /// Single ad clip, matched to Break.BreakClipIds through Id; its VAST request and
        /// customData objects are carried as opaque dictionaries.
        /// </summary>
        public class BreakClip
        {
            public string Id { get; set; }
            public string Title { get; set; }
            public double? Duration { get; set; }
            public string ContentId { get; set; }
            public string ContentUrl { get; set; }
            public string ContentType { get; set; }
            public string PosterUrl { get; set; }
            public string ClickThroughUrl { get; set; }
            public double? WhenSkippable { get; set; }
            public JDictionary CustomData { get; set; }
            public JDictionary VastAdsRequest { get; set; }

            public BreakClip() { }
            public BreakClip(JDictionary json)
            {
                Id = json.GetOptString("id");
                Title = json.GetOptString("title");
                Duration = json.GetOptDouble("duration");
                ContentId = json.GetOptString("contentId");
                ContentUrl = json.GetOptString("contentUrl");
                ContentType = json.GetOptString("contentType");
                PosterUrl = json.GetOptString("posterUrl");
                ClickThroughUrl = json.GetOptString("clickThroughUrl");
                WhenSkippable = json.GetOptDouble("whenSkippable");
                CustomData = json.GetOptObject("customData") as JDictionary;
                VastAdsRequest = json.GetOptObject("vastAdsRequest") as JDictionary;
            }

            /// <summary>
            /// Writes only the fields that are set, so an instance read from an empty object
            /// serialises back to an empty object.
            /// </summary>
            public JDictionary ToJson()
            {
                var json = new JDictionary();
                if (Id != null) json["id"] = Id;
                if (Title != null) json["title"] = Title;
                if (Duration.HasValue) json["duration"] = Duration;
                if (ContentId != null) json["contentId"] = ContentId;
                if (ContentUrl != null) json["contentUrl"] = ContentUrl;
                if (ContentType != null) json["contentType"] = ContentType;
                if (PosterUrl != null) json["posterUrl"] = PosterUrl;
                if (ClickThroughUrl != null) json["clickThroughUrl"] = ClickThroughUrl;
                if (WhenSkippable.HasValue) json["whenSkippable"] = WhenSkippable;
                if (CustomData != null) json["customData"] = CustomData;
                if (VastAdsRequest != null) json["vastAdsRequest"] = VastAdsRequest;
                return json;
            }
        }

        /// <summary>
        /// Content description used both in LOAD requests and in status reports, with nested
        /// metadata, tracks, text style and ad breaks.
        /// </summary>
        public class MediaInformation
        {
            public string ContentId { get; set; }
            public StreamType StreamType { get; set; }
            public string ContentType { get; set; }
            public MediaMetadata Metadata { get; set; }
            public double? Duration { get; set; }
            public JDictionary CustomData { get; set; }
            public string ContentUrl { get; set; }
            public string Entity { get; set; }
            public MediaCategory? MediaCategory { get; set; }
            public double? StartAbsoluteTime { get; set; }
            public HlsSegmentFormat? HlsSegmentFormat { get; set; }
            public HlsVideoSegmentFormat? HlsVideoSegmentFormat { get; set; }
            public List<Track> Tracks { get; set; }
            public TextTrackStyle TextTrackStyle { get; set; }
            public List<Break> Breaks { get; set; }
            public List<BreakClip> BreakClips { get; set; }

            /// <summary>
            /// Sender-side constructor; it sets exactly the three fields that ToJson always emits.
            /// </summary>
            public MediaInformation(string contentId, string contentType, StreamType streamType = StreamType.Buffered)
            {
                ContentId = contentId;
                ContentType = contentType;
                StreamType = streamType;
            }

            public MediaInformation(JDictionary json)
            {
                ContentId = json.GetOptString("contentId");
                // A missing or unrecognised streamType leaves the enum default None.
                if (Enum.TryParse<StreamType>(json.GetOptString("streamType"), true, out var st)) StreamType = st;
                ContentType = json.GetOptString("contentType");
                if (json.GetOptObject("metadata") is JDictionary dict)
                {
                    // The metadataType number picks the class: 3 gives MusicTrackMediaMetadata,
                    // and any other value or none gives the base class. The base class reports
                    // MetadataType 0, so a metadataType of 1 read here is written back as 0.
                    Metadata = dict.GetOptInt("metadataType") switch {
                        3 => new MusicTrackMediaMetadata(dict),
                        _ => new MediaMetadata(dict)
                    };
                }
                Duration = json.GetOptDouble("duration");
                CustomData = json.GetOptObject("customData") as JDictionary;
                ContentUrl = json.GetOptString("contentUrl");
                Entity = json.GetOptString("entity");
                if (Enum.TryParse<MediaCategory>(json.GetOptString("mediaCategory"), true, out var cat)) MediaCategory = cat;
                StartAbsoluteTime = json.GetOptDouble("startAbsoluteTime");
                // Underscores are removed before matching, so TS_AAC matches TsAac and E_AC3
                // matches EAc3.
                if (Enum.TryParse<HlsSegmentFormat>(json.GetOptString("hlsSegmentFormat")?.Replace("_", ""), true, out var hlsSeg)) HlsSegmentFormat = hlsSeg;
                if (Enum.TryParse<HlsVideoSegmentFormat>(json.GetOptString("hlsVideoSegmentFormat")?.Replace("_", ""), true, out var hlsVideo)) HlsVideoSegmentFormat = hlsVideo;
                // Only object entries in tracks are read and other entries are skipped; a missing
                // list leaves Tracks null.
                if (json.GetOptObject("tracks") is JList tlist)
                {
                    Tracks = new List<Track>();
                    foreach (var t in tlist)
                        if (t is JDictionary td) Tracks.Add(new Track(td));
                }
                // A textTrackStyle that is not an object leaves TextTrackStyle null.
                if (json.GetOptObject("textTrackStyle") is JDictionary textTrackStyle) TextTrackStyle = new TextTrackStyle(textTrackStyle);
                if (json.GetOptObject("breaks") is JList breaks)
                {
                    Breaks = new List<Break>();
                    foreach (var b in breaks)
                        if (b is JDictionary bd) Breaks.Add(new Break(bd));
                }
                if (json.GetOptObject("breakClips") is JList breakClips)
                {
                    BreakClips = new List<BreakClip>();
                    foreach (var bc in breakClips)
                        if (bc is JDictionary bcd) BreakClips.Add(new BreakClip(bcd));
                }
            }

            /// <summary>
            /// contentId, streamType and contentType are always written, even when null, so those
            /// keys can carry a null value. Every other member appears only when it is set and, for
            /// lists, non-empty.
            /// </summary>
            public JDictionary ToJson()
            {
                var json = new JDictionary {
                    ["contentId"] = ContentId,
                    ["streamType"] = CastMediaChannel.ToCastWire(StreamType),
                    ["contentType"] = ContentType,
                };
                if (Metadata != null) json["metadata"] = Metadata.ToJson();
                if (Duration.HasValue) json["duration"] = Duration.Value;
                if (CustomData != null) json["customData"] = CustomData;
                if (ContentUrl != null) json["contentUrl"] = ContentUrl;
                if (Entity != null) json["entity"] = Entity;
                if (MediaCategory.HasValue) json["mediaCategory"] = CastMediaChannel.ToCastWire(MediaCategory.Value);
                if (StartAbsoluteTime.HasValue) json["startAbsoluteTime"] = StartAbsoluteTime;
                if (HlsSegmentFormat.HasValue) json["hlsSegmentFormat"] = CastMediaChannel.ToCastWire(HlsSegmentFormat.Value);
                if (HlsVideoSegmentFormat.HasValue) json["hlsVideoSegmentFormat"] = CastMediaChannel.ToCastWire(HlsVideoSegmentFormat.Value);
                // Each nested list is built by serialising its elements in order; a list with zero
                // items is left out entirely.
                if (Tracks != null && Tracks.Count > 0) json["tracks"] = new JList(Tracks.Select(t => t.ToJson()));
                if (TextTrackStyle != null) json["textTrackStyle"] = TextTrackStyle.ToJson();
                if (Breaks != null && Breaks.Count > 0) json["breaks"] = new JList(Breaks.Select(b => b.ToJson()));
                if (BreakClips != null && BreakClips.Count > 0) json["breakClips"] = new JList(BreakClips.Select(bc => bc.ToJson()));
                return json;
            }
        }

        /// <summary>
        /// Artwork reference: Url is always written, even when null, and Height and Width only when
        /// known.
        /// </summary>
        public class Image
        {
            public string Url { get; set; }
            public int? Height { get; set; }
            public int? Width { get; set; }

            public JDictionary ToJson()
            {
                var json = new JDictionary {
                    ["url"] = Url,
                };
                if (Height.HasValue) json["height"] = Height.Value;
                if (Width.HasValue) json["width"] = Width.Value;
                return json;
            }
        }

        /// <summary>
        /// Generic metadata with type 0. Its properties are virtual so a subclass can add fields
        /// while reusing this reader and writer.
        /// </summary>
        public class MediaMetadata
        {
            public virtual int MetadataType => 0;
            public virtual string Title { get; set; }
            public virtual string Subtitle { get; set; }
            public virtual List<Image> Images { get; set; }
            public virtual string ReleaseDate { get; set; }

            public MediaMetadata() { }
            public MediaMetadata(JDictionary json)
            {
                Title = json.GetOptString("title");
                Subtitle = json.GetOptString("subtitle");
                ReleaseDate = json.GetOptString("releaseDate");
                // Each image is built inline from url, height and width, and non-object entries
                // are ignored.
                if (json.GetOptObject("images") is JList images)
                {
                    Images = new List<Image>();
                    foreach (var i in images)
                        if (i is JDictionary id) Images.Add(new Image { Url = id.GetOptString("url"), Height = id.GetOptInt("height"), Width = id.GetOptInt("width") });
                }
            }

            /// <summary>
            /// metadataType comes from the virtual property, so a subclass instance writes its own
            /// type number through this method.
            /// </summary>
            public virtual JDictionary ToJson()
            {
                var json = new JDictionary {
                    ["metadataType"] = MetadataType,
                };
                if (Title != null) json["title"] = Title;
                if (Subtitle != null) json["subtitle"] = Subtitle;
                if (ReleaseDate != null) json["releaseDate"] = ReleaseDate;
                if (Images != null && Images.Count > 0) json["images"] = new JList(Images.Select(img => img.ToJson()));
                return json;
            }
        }

        /// <summary>
        /// Music-track metadata with type 3. Its constructor runs the base reader first, then fills
        /// in the music fields and the fallbacks.
        /// </summary>
        public class MusicTrackMediaMetadata : MediaMetadata
        {
            public override int MetadataType => 3;
            public virtual string AlbumName { get; set; }
            public virtual string AlbumArtist { get; set; }
            public virtual string Artist { get; set; }
            public virtual string Composer { get; set; }
            public virtual int?   TrackNumber { get; set; }
            public virtual int?   DiscNumber { get; set; }
            public virtual string ContentRating { get; set; }
            public virtual Image  SecondaryImage { get; set; }

            public MusicTrackMediaMetadata() { }

            /// <summary>
            /// base(json) has already set Title, Subtitle, ReleaseDate and Images before this body
            /// runs; the fallbacks below rely on that.
            /// </summary>
            public MusicTrackMediaMetadata(JDictionary json) : base(json) {
                AlbumName         = json.GetOptString("albumName");
                AlbumArtist       = json.GetOptString("albumArtist");
                Artist            = json.GetOptString("artist");
                Composer          = json.GetOptString("composer");
                TrackNumber       = json.GetOptInt("trackNumber");
                DiscNumber        = json.GetOptInt("discNumber");
                ContentRating     = json.GetOptString("contentRating");
                // The secondary image is read the same way as each entry of the base images list.
                if (json.GetOptObject("secondaryImage") is JDictionary sd)
                    SecondaryImage = new Image {
                        Url    = sd.GetOptString("url"),
                        Height = sd.GetOptInt("height"),
                        Width  = sd.GetOptInt("width")
                    };
                // artistName and songName are consulted only when artist and title are absent, so
                // artist and title win when both forms are present.
                if (Artist == null)
                    Artist = json.GetOptString("artistName");
                if (Title == null)
                    Title = json.GetOptString("songName");
                // A positive releaseYear becomes a January-first date padded to four digits: 1999
                // gives 1999-01-01 and 987 gives 0987-01-01. A zero, negative or missing year
                // leaves ReleaseDate null.
                if (ReleaseDate == null)
                {
                    var releaseYear = json.GetOptInt("releaseYear");
                    if (releaseYear.HasValue && releaseYear.Value > 0)
                        ReleaseDate = $"{releaseYear.Value:D4}-01-01";
                }
            }
            /// <summary>
            /// Starts from the base writer's dictionary, so metadataType 3, title, subtitle, date
            /// and images come first and the music fields are added after.
            /// </summary>
            public override JDictionary ToJson()
            {
                var json = base.ToJson();
                if (AlbumName    != null) json["albumName"]     = AlbumName;
                if (AlbumArtist  != null) json["albumArtist"]   = AlbumArtist;
                if (Artist       != null) json["artist"]        = Artist;
                if (Composer     != null) json["composer"]      = Composer;
                if (TrackNumber.HasValue) json["trackNumber"]   = TrackNumber.Value;
                if (DiscNumber.HasValue)  json["discNumber"]    = DiscNumber.Value;
                if (ContentRating != null) json["contentRating"] = ContentRating;
                if (SecondaryImage != null) json["secondaryImage"] = SecondaryImage.ToJson();
                return json;
            }
        }

        /// <summary>
        /// Seekable window of a live stream as reported in a status; every field is nullable and
        /// read-only.
        /// </summary>
        public class LiveSeekableRange
        {
            public double? Start { get; }
            public double? End { get; }
            public bool? IsMovingWindow { get; }
            public bool? IsLiveDone { get; }

            public LiveSeekableRange(JDictionary json)
            {
                Start = json.GetOptDouble("start");
                End = json.GetOptDouble("end");
                IsMovingWindow = json.GetOptBool("isMovingWindow");
                IsLiveDone = json.GetOptBool("isLiveDone");
            }
        }

        /// <summary>
        /// Block nested in MediaStatus under extendedStatus, read for only a player state and a
        /// media description.
        /// </summary>
        public class ExtendedMediaStatus
        {
            public PlayerState? PlayerState { get; }
            public MediaInformation Media { get; }

            /// <summary>
            /// Uses the same case-insensitive player-state parse and MediaInformation reader as the
            /// main status.
            /// </summary>
            public ExtendedMediaStatus(JDictionary json)
            {
                if (Enum.TryParse<PlayerState>(json.GetOptString("playerState"), true, out var state)) PlayerState = state;
                if (json.GetOptObject("media") is JDictionary md) Media = new MediaInformation(md);
            }
        }

        /// <summary>
        /// Video properties from a status; HdrType is kept as the raw string.
        /// </summary>
        public class VideoInformation
        {
            public int? Width { get; }
            public int? Height { get; }
            public string HdrType { get; }

            public VideoInformation(JDictionary json)
            {
                Width = json.GetOptInt("width");
                Height = json.GetOptInt("height");
                HdrType = json.GetOptString("hdrType");
            }
        }

        /// <summary>
        /// Read-only queue entry taken from the items list of a status.
        /// </summary>
        public class QueueItem
        {
            public int? ItemId { get; }
            public int? OrderId { get; }
            public MediaInformation Media { get; }
            public bool? Autoplay { get; }
            public double? StartTime { get; }
            public double? PreloadTime { get; }
            public double? PlaybackDuration { get; }
            public List<int> ActiveTrackIds { get; }
            public JDictionary CustomData { get; }

            /// <summary>
            /// Every field stays null when absent; media is read only if it is an object.
            /// </summary>
            public QueueItem(JDictionary json)
            {
                ItemId = json.GetOptInt("itemId");
                OrderId = json.GetOptInt("orderId");
                if (json.GetOptObject("media") is JDictionary md) Media = new MediaInformation(md);
                Autoplay = json.GetOptBool("autoplay");
                StartTime = json.GetOptDouble("startTime");
                PreloadTime = json.GetOptDouble("preloadTime");
                PlaybackDuration = json.GetOptDouble("playbackDuration");
                // The decoded JSON may hold numbers as int, long or double, so all three are
                // accepted. A double is truncated toward zero, so 4.0 gives 4, and entries of any
                // other type are dropped.
                if (json.GetOptList("activeTrackIds") is JList tracks)
                {
                    ActiveTrackIds = new List<int>();
                    foreach (var t in tracks)
                    {
                        if (t is int i) ActiveTrackIds.Add(i);
                        else if (t is long l) ActiveTrackIds.Add((int)l);
                        else if (t is double d) ActiveTrackIds.Add((int)d);
                    }
                }
                CustomData = json.GetOptObject("customData") as JDictionary;
            }
        }

        /// <summary>
        /// Queue description from a status. Its repeatMode goes through ParseRepeatMode because
        /// those tokens do not follow the ToCastWire form.
        /// </summary>
        public class QueueData
        {
            public string Id { get; }
            public string Name { get; }
            public string Description { get; }
            public RepeatMode? RepeatMode { get; }
            public bool? Shuffle { get; }
            public int? StartIndex { get; }
            public double? StartTime { get; }
            public string Entity { get; }
            public string QueueType { get; }

            public QueueData(JDictionary json)
            {
                Id = json.GetOptString("id");
                Name = json.GetOptString("name");
                Description = json.GetOptString("description");
                RepeatMode = CastMediaChannel.ParseRepeatMode(json.GetOptString("repeatMode"));
                Shuffle = json.GetOptBool("shuffle");
                StartIndex = json.GetOptInt("startIndex");
                StartTime = json.GetOptDouble("startTime");
                Entity = json.GetOptString("entity");
                QueueType = json.GetOptString("queueType");
            }
        }

        /// <summary>
        /// One entry of a MEDIA_STATUS message. Every member is optional and stays null when its
        /// key is absent or has the wrong shape.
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
            public List<int> ActiveTrackIds { get; }
            public int? CurrentItemId { get; }
            public int? LoadingItemId { get; }
            public int? PreloadedItemId { get; }
            public RepeatMode? RepeatMode { get; }
            public List<QueueItem> Items { get; }
            public QueueData QueueData { get; }
            public LiveSeekableRange LiveSeekableRange { get; }
            public ExtendedMediaStatus ExtendedStatus { get; }
            public VideoInformation VideoInfo { get; }

            public MediaStatus(JDictionary json)
            {
                // The value that Pause, Seek, Stop and Play require as their mediaSessionId.
                MediaSessionId = json.GetOptInt("mediaSessionId");
                PlaybackRate = json.GetOptDouble("playbackRate");
                if (Enum.TryParse<PlayerState>(json.GetOptString("playerState"), true, out var state)) PlayerState = state;
                if (Enum.TryParse<IdleReason>(json.GetOptString("idleReason"), true, out var reason)) IdleReason = reason;
                CurrentTime = json.GetOptDouble("currentTime");
                // The integer is cast to the flag enum without filtering, so a value of 3 reads as
                // Pause | Seek.
                var flags = json.GetOptInt("supportedMediaCommands");
                SupportedMediaCommands = flags.HasValue ? (MediaCommandsFlags?)flags.Value : null;
                if (json.GetOptObject("volume") is JDictionary vol) Volume = new MediaStreamVolume(vol);
                if (json.GetOptObject("media") is JDictionary md) Media = new MediaInformation(md);
                CustomData = json.GetOptObject("customData") as JDictionary;
                // Uses the same int, long and double handling as QueueItem.ActiveTrackIds.
                if (json.GetOptObject("activeTrackIds") is JList ats)
                {
                    ActiveTrackIds = new List<int>();
                    foreach (var t in ats)
                    {
                        if (t is int i) ActiveTrackIds.Add(i);
                        else if (t is long l) ActiveTrackIds.Add((int)l);
                        else if (t is double d) ActiveTrackIds.Add((int)d);
                    }
                }
                CurrentItemId = json.GetOptInt("currentItemId");
                LoadingItemId = json.GetOptInt("loadingItemId");
                PreloadedItemId = json.GetOptInt("preloadedItemId");
                // Repeat mode can appear both here and in QueueData; the two are parsed
                // independently.
                RepeatMode = CastMediaChannel.ParseRepeatMode(json.GetOptString("repeatMode"));
                if (json.GetOptObject("items") is JList items)
                {
                    Items = new List<QueueItem>();
                    foreach (var i in items)
                        if (i is JDictionary id) Items.Add(new QueueItem(id));
                }
                // The nested blocks below are each built only when their key holds an object.
                if (json.GetOptObject("queueData") is JDictionary qd) QueueData = new QueueData(qd);
                if (json.GetOptObject("liveSeekableRange") is JDictionary lr) LiveSeekableRange = new LiveSeekableRange(lr);
                if (json.GetOptObject("extendedStatus") is JDictionary es) ExtendedStatus = new ExtendedMediaStatus(es);
                if (json.GetOptObject("videoInfo") is JDictionary vi) VideoInfo = new VideoInformation(vi);
            }
        }

        /// <summary>
        /// Error message from the receiver: ErrorType is the message type and the other fields come
        /// from the payload.
        /// </summary>
        public class MediaError
        {
            public const string KLoadFailed = "LOAD_FAILED";
            public const string KLoadCancelled = "LOAD_CANCELLED";
            public const string KLoadInterrupted = "LOAD_INTERRUPTED";
            public const string KGenericError = "ERROR";
            public const string KInvalidPlayerState = "INVALID_PLAYER_STATE";
            public const string KInvalidRequest = "INVALID_REQUEST";

            /// <summary>
            /// Detail code that lets IsLoadTyped count a generic ERROR as a failed LOAD, for
            /// example an ERROR carrying 905.
            /// </summary>
            public const int KLoadFailedDetailCode = 905;

            public string ErrorType { get; }
            public string Reason { get; }
            public int? RequestId { get; }
            public int? DetailedErrorCode { get; }

            /// <summary>
            /// json may be null; the null-conditional calls then leave every payload-derived field
            /// null.
            /// </summary>
            public MediaError(string errorType, JDictionary json)
            {
                ErrorType = errorType;
                // IsSessionInvalidating checks this reason, so INVALID_PLAYER_STATE or
                // INVALID_REQUEST count as session-ending only when they carry
                // INVALID_MEDIA_SESSION_ID.
                Reason = json?.GetOptString("reason");
                RequestId = json?.GetOptInt("requestId");
                DetailedErrorCode = json?.GetOptInt("detailedErrorCode");
            }

            /// <summary>True when the player's media session is no longer valid: the only recovery is a new app launch and session.</summary>
            public bool IsSessionInvalidating =>
                ErrorType == KLoadFailed || ErrorType == KLoadCancelled || ErrorType == KLoadInterrupted ||
                Reason == "INVALID_MEDIA_SESSION_ID";

            /// <summary>True for LOAD_CANCELLED / LOAD_INTERRUPTED: a newer LOAD superseded the one reported, expected during rapid queue transitions.</summary>
            public bool IsExpectedSupersession => ErrorType == KLoadCancelled || ErrorType == KLoadInterrupted;

            /// <summary>True for errors attributable to a LOAD command, incl. the ERROR variant carrying the load-failed detailed code.</summary>
            public bool IsLoadTyped =>
                ErrorType == KLoadFailed || ErrorType == KLoadCancelled || ErrorType == KLoadInterrupted ||
                (ErrorType == KGenericError && DetailedErrorCode == KLoadFailedDetailCode);
        }

        /// <summary>
        /// Passes the client, namespaces and application status to the base channel, which supplies
        /// the SessionId, _client and _logger members used below.
        /// </summary>
        public CastMediaChannel(CastClient client, string[] namespaces, CastReceiverChannel.ApplicationStatus appStatus)
            : base(client, namespaces, appStatus)
        {
        }

        /// <summary>
        /// Request media status, optionally for a single media session.
        /// </summary>
        public void RequestMediaStatus(int? mediaSessionId = null, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            // The mediaSessionId field is left out entirely when no session is given; the request
            // id ties the reply to resultAction.
            var json = CreateTypedRequestPayload("GET_STATUS", out var requestId);
            if (mediaSessionId.HasValue) json["mediaSessionId"] = mediaSessionId.Value;
            if (customData != null) json["customData"] = customData;
            var msg = CreateMessage(json, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// Ask receiver to load a piece of content
        /// </summary>
        /// <param name="mediaInfo">CastMediaChannel.MediaInformation structure.</param>
        /// <param name="resultAction">Called with result of call.</param>
        /// <param name="autoplay">If true, playback starts after load, otherwise playback must be started by sender.</param>
        /// <param name="currentTime">Time in seconds from position zero.</param>
        /// <param name="customData">Custom application-specific JSON data.</param>
        /// <returns>Request Id for this transaction, will be provided in any events or resultAction</returns>
        public int RequestLoad(MediaInformation mediaInfo, Action<JDictionary> resultAction = null, bool? autoplay = null, double? currentTime = null, JDictionary customData = null)
        {
            // LOAD is addressed with the application SessionId from the base channel, not with a
            // mediaSessionId.
            var json = CreateTypedRequestPayload("LOAD", out var requestId);
            json["sessionId"] = SessionId;
            json["media"] = mediaInfo.ToJson();

            // autoplay and currentTime are sent only when given; otherwise the request carries no
            // value for them.
            if (autoplay.HasValue)
                json["autoplay"] = autoplay.Value;

            if (currentTime.HasValue)
                json["currentTime"] = (double)currentTime.Value;

            if (customData != null)
                json["customData"] = customData;

            var msg = CreateMessage(json, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
            // Returning the id lets a caller match later errors to this load, such as a
            // LOAD_CANCELLED carrying the same requestId.
            return requestId;
        }

        /// <summary>
        /// Ask current media receiver to pause playback.
        /// </summary>
        /// <param name="resultAction">Called with result of call.</param>
        /// <param name="customData">Custom application-specific JSON data.</param>
        public void RequestPause(int mediaSessionId, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            // PAUSE needs a mediaSessionId taken from a received MediaStatus.
            var json = CreateTypedRequestPayload("PAUSE", out var requestId);
            json["mediaSessionId"] = mediaSessionId;

            if (customData != null)
                json["customData"] = customData;

            var msg = CreateMessage(json, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// Ask current media receiver to seek to given playback position.
        /// </summary>
        /// <param name="resultAction">Called with result of call.</param>
        /// <param name="currentTime">Time in seconds from position zero.</param>
        /// <param name="resumeState">Enumeration of behaviour after seek, holding or continuing playing.</param>
        /// <param name="customData">Custom application-specific JSON data.</param>
        public void RequestSeek(int mediaSessionId, Action<JDictionary> resultAction = null, double? currentTime = null, MediaSeekResumeState? resumeState = null, JDictionary customData = null)
        {
            var json = CreateTypedRequestPayload("SEEK", out var requestId);
            json["mediaSessionId"] = mediaSessionId;

            if (currentTime.HasValue)
                json["currentTime"] = (double)currentTime.Value;

            // resumeState goes through ToCastWire, giving PLAYBACK_START or PLAYBACK_PAUSE; when
            // it is null, no resume state is sent.
            if (resumeState.HasValue)
                json["resumeState"] = CastMediaChannel.ToCastWire(resumeState.Value);

            if (customData != null)
                json["customData"] = customData;

            var msg = CreateMessage(json, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// Ask current media receiver to stop playing current item.
        /// </summary>
        /// <param name="mediaSessionId">Unique Id of Media Session to act on.</param>
        /// <param name="resultAction">Called with result of call.</param>
        /// <param name="customData">Custom application-specific JSON data.</param>
        public void RequestStop(int mediaSessionId, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            // STOP follows the same pattern as PAUSE and changes only the type string.
            var json = CreateTypedRequestPayload("STOP", out var requestId);
            json["mediaSessionId"] = mediaSessionId;

            if (customData != null)
                json["customData"] = customData;

            var msg = CreateMessage(json, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        /// <summary>
        /// Ask current media receiver to resume playback of current item.
        /// </summary>
        /// <param name="mediaSessionId">Unique Id of Media Session to act on.</param>
        /// <param name="resultAction">Called with result of call.</param>
        /// <param name="customData">Custom application-specific JSON data.</param>
        public void RequestPlay(int mediaSessionId, Action<JDictionary> resultAction = null, JDictionary customData = null)
        {
            // PLAY follows the same pattern, again requiring the current mediaSessionId.
            var json = CreateTypedRequestPayload("PLAY", out var requestId);
            json["mediaSessionId"] = mediaSessionId;

            if (customData != null)
                json["customData"] = customData;

            var msg = CreateMessage(json, KMediaPlaybackNamespace);
            _client.SendCastMessage(msg, requestId, resultAction);
        }

        public override void HandleCastMessage(CastMessage msg)
        {
            // A payload that does not decode to a JSON object is ignored silently.
            var json = JSON.JsonDecode(msg.PayloadUtf8) as JDictionary;
            if (json == null)
                return;

            var msgType = json.GetOptString("type");

            // Message types other than MEDIA_STATUS and the listed error types fall through the
            // switch and are dropped.
            switch (msgType)
            {
                case "MEDIA_STATUS":
                {
                    // A missing status list still raises the event, with an empty list; non-object
                    // entries are skipped.
                    var statusList = json.GetOptList("status");
                    var mediaStatuses = new List<MediaStatus>();
                    if (statusList != null) {
                        foreach (var s in statusList) {
                            if (s is JDictionary statusDict)
                                mediaStatuses.Add(new MediaStatus(statusDict));
                        }
                    }
                    MediaStatusChangedEvent?.Invoke(mediaStatuses);
                    break;
                }

                // Each of these error types builds a MediaError from the message type and its
                // payload.
                case MediaError.KLoadFailed:
                case MediaError.KLoadCancelled:
                case MediaError.KLoadInterrupted:
                case MediaError.KInvalidPlayerState:
                case MediaError.KGenericError:
                case MediaError.KInvalidRequest:
                {
                    var mediaError = new MediaError(msgType, json);
                    // Superseded loads are logged at debug level; all other errors are logged as
                    // errors with their reason and detailed code.
                    if (mediaError.IsExpectedSupersession)
                        _logger.WriteDebug("Media load superseded (expected during track transitions): type={0} requestId={1}", msgType, mediaError.RequestId);
                    else
                        _logger.WriteError("Media error: type={0} requestId={1} reason={2} detailedErrorCode={3}", msgType, mediaError.RequestId, mediaError.Reason, mediaError.DetailedErrorCode);
                    // The event fires for superseded loads too, so handlers must check
                    // IsExpectedSupersession or IsSessionInvalidating themselves.
                    MediaErrorEvent?.Invoke(mediaError);
                    break;
                }
            }
        }
    }
}
