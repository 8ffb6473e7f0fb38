/*
 * Keeps a local, read-only mirror of a remote track-info object, identified by a remoting context
 * and an object id. Populate decodes a byte buffer of numbered property entries into private
 * backing fields. Each ExtendedTrackInfo getter returns one of those fields through the base
 * class's Read, passing a lambda that receives the instance to read from. On an update after the
 * first fill, every field is reset to its default first, so a value survives only if the buffer
 * carries it again. The proxy handles no events, and its interface properties have no setters.
 */
#nullable enable

using Zalsabex.Broker.Api;
namespace Eldelin.Broker.Api {
    using System;
    using Zalsabex.Broker.Remoting;

    // {{{ class Eldelin_Broker_Api_ExtendedTrackInfo_Proxy

    public class Eldelin_Broker_Api_ExtendedTrackInfo_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_ExtendedTrackInfo_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy,
ExtendedTrackInfo {
        /// <summary>
        /// Resolves nested object references during Populate and is handed out as the proxy's
        /// Context. It is readonly, so it never changes after construction.
        /// </summary>
        readonly IRemotingContext _cx;
        /// <summary>
        /// Pairs with _cx to identify the remote object. Because it is readonly, a copy made by
        /// Copy keeps the same id.
        /// </summary>
        readonly long _oid;
        /// <summary>
        /// One backing field per interface property, set only by Populate and cleared by Reset.
        /// Populate's local ids 1 through 22 map to these fields in their declaration order.
        /// </summary>
        TrackLite? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_track;
        MediaSource _backing__Eldelin_Broker_Api_ExtendedTrackInfo_contentsource;
        string? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_viewonserviceurl;
        FileFormat _backing__Eldelin_Broker_Api_ExtendedTrackInfo_format;
        int? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_samplerate;
        int? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitspersample;
        int? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_channels;
        int? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitrate;
        int? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_mqasamplerate;
        bool _backing__Eldelin_Broker_Api_ExtendedTrackInfo_iscorrupt;
        bool _backing__Eldelin_Broker_Api_ExtendedTrackInfo_islossless;
        string? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisiblepath;
        string? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisibledirectory;
        DateTime? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_importdate;
        FileMetadata? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_filemetadata;
        DataList<Image>? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_fileimages;
        /// <summary>
        /// Key/value string pairs that Populate rebuilds as a new list for local id 17. It is a
        /// plain list rather than a dictionary, so the same key may appear more than once.
        /// </summary>
        System.Collections.Generic.IList<System.Tuple<string, string>>? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_filetagsmulti;
        FilePathInfo? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_pathinfo;
        DateTime? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_modificationtime;
        DateTime? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_creationtime;
        VolumeNormalizationData? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_volumenormalizationdata;
        double? _backing__Eldelin_Broker_Api_ExtendedTrackInfo_loudnessrange;

        /// <summary>
        /// Every backing field starts at its language default, which is exactly what Reset
        /// produces. That lets the first Populate pass initial as true and skip the reset.
        /// </summary>
        internal Eldelin_Broker_Api_ExtendedTrackInfo_Proxy(IRemotingContext cx, long oid) {
            _cx = cx;
            _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Value fields are duplicated, but the tag list, the
        /// image list and the nested objects are shared by reference with the source instance.
        /// </summary>
        protected override Eldelin_Broker_Api_ExtendedTrackInfo_Proxy Copy() {
            var h = (Eldelin_Broker_Api_ExtendedTrackInfo_Proxy)MemberwiseClone();

            return h;
        }

        /// <summary>
        /// Context and ObjectId are explicit interface members, so they can be reached only through
        /// an IReferenceTypeProxy reference.
        /// </summary>
        IRemotingContext IReferenceTypeProxy.Context => _cx;

        long IReferenceTypeProxy.ObjectId => _oid;

        /// <summary>
        /// Returns every backing field to its default: null for references and nullable values, the
        /// zero value for the two enums, and false for the two flags. Populate relies on this to
        /// drop any value that an update omits.
        /// </summary>
        internal void Reset() {
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_track = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_contentsource = default(MediaSource);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_viewonserviceurl = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_format = default(FileFormat);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_samplerate = default(int?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitspersample = default(int?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_channels = default(int?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitrate = default(int?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_mqasamplerate = default(int?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_iscorrupt = false;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_islossless = false;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisiblepath = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisibledirectory = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_importdate = default(DateTime?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_filemetadata = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_fileimages = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_filetagsmulti = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_pathinfo = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_modificationtime = default(DateTime?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_creationtime = default(DateTime?);
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_volumenormalizationdata = null;
            _backing__Eldelin_Broker_Api_ExtendedTrackInfo_loudnessrange = default(double?);
        }

        /// <summary>
        /// Reads property entries from r, starting at pos, until it meets a zero key. It advances
        /// pos past that terminator so the caller can keep reading the same buffer. props maps each
        /// wire key to a PropertyMapping whose LocalId picks the field. initial is true for the
        /// first fill and false for later updates.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos
        ) {
            if (! initial) {
                // This runs before any field is cleared, so whatever the base class does here
                // happens while the old values are still present.
                WriteBarrier(false);

                // Clearing first makes each update a full replacement. If the buffer carries only
                // a SampleRate entry, Bitrate reads as null afterwards even if it was set before.
                Reset();
            }

            for (;;) {
                // Each entry starts with a variable-length key. The value bytes that follow depend
                // on which property the key selects.
                int k = RemotingUtils.ReadFlexInt(r, ref pos);

                // Key 0 ends the list, so no property can use key 0. An empty update is a single
                // 0; when initial is false, that leaves every field reset.
                if (k == 0) break;

                // The key indexes props directly. A key at or beyond props.Length throws
                // IndexOutOfRangeException before any value bytes are read.
                PropertyMapping p = props[k];

                // The switch dispatches on the local id, not the wire key. The wire numbering can
                // therefore differ from the 1 to 22 numbering here, as long as props maps between
                // them.
                switch (p.LocalId) {
                 case /* property */ 1:
                    // The context reads the object reference from the buffer and returns the
                    // object. A result of another type throws InvalidCastException at the cast.
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_track = (TrackLite?)_cx.GetObject(r, ref pos);
                    break;

                 case /* property */ 2:
                    // The integer is cast to the enum without a range check, so an undefined value
                    // is stored unchanged. The same holds for Format under local id 4.
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_contentsource = (MediaSource)RemotingUtils.ReadInteger(r, ref pos);
                    break;

                 case /* property */ 3:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_viewonserviceurl = RemotingUtils.ReadString(r, ref pos);
                    break;

                 case /* property */ 4:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_format = (FileFormat)RemotingUtils.ReadInteger(r, ref pos);
                    break;

                 case /* property */ 5:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_samplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;

                 case /* property */ 6:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitspersample = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;

                 case /* property */ 7:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_channels = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;

                 case /* property */ 8:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitrate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;

                 case /* property */ 9:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_mqasamplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;

                 case /* property */ 10:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_iscorrupt = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                 case /* property */ 11:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_islossless = RemotingUtils.ReadBoolean(r, ref pos);
                    break;

                 case /* property */ 12:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisiblepath = RemotingUtils.ReadString(r, ref pos);
                    break;

                 case /* property */ 13:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisibledirectory = RemotingUtils.ReadString(r, ref pos);
                    break;

                 case /* property */ 14:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_importdate = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;

                 case /* property */ 15:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_filemetadata = (FileMetadata?)_cx.GetObject(r, ref pos);
                    break;

                 case /* property */ 16:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_fileimages = (DataList<Image>?)_cx.GetObject(r, ref pos);
                    break;

                 case /* property */ 17:
                    // The list's leading flags integer is read only to move pos past it; its value
                    // is discarded.
                    RemotingUtils.ReadInteger(r, ref pos); // skip flags

                    // The count sizes the new list. A count of 0 gives an empty list rather than
                    // null, so FileTagsMulti is non-null whenever this entry was present. A
                    // negative count makes the List constructor throw ArgumentOutOfRangeException.
                    int count = RemotingUtils.ReadInteger(r, ref pos); // number of items

                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_filetagsmulti = new System.Collections.Generic.List<System.Tuple<string, string>>(count);

                    // Each item is laid out as flags, then the key string, then the value string.
                    // With a count of 2, the loop reads six values in that order after the count.
                    for (int i = 0; i < count; ++i) {
                        RemotingUtils.ReadInteger(r, ref pos); // skip flags

                        string key = RemotingUtils.ReadString(r, ref pos);

                        string value = RemotingUtils.ReadString(r, ref pos);

                        var tag = System.Tuple.Create(key, value);

                        (_backing__Eldelin_Broker_Api_ExtendedTrackInfo_filetagsmulti).Add(tag);
                    }

                    break;

                 case /* property */ 18:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_pathinfo = (FilePathInfo?)_cx.GetObject(r, ref pos);
                    break;

                 case /* property */ 19:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_modificationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;

                 case /* property */ 20:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_creationtime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;

                 case /* property */ 21:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_volumenormalizationdata = (VolumeNormalizationData?)_cx.GetObject(r, ref pos);
                    break;

                 case /* property */ 22:
                    _backing__Eldelin_Broker_Api_ExtendedTrackInfo_loudnessrange = RemotingUtils.ReadOptionalDouble(r, ref pos);
                    break;

                 default:
                    // For an unrecognised local id, the mapping's Skip still consumes the value so
                    // that pos lands on the next key. Without it, the next read would take value
                    // bytes as a key.
                    p.Skip(r, ref pos); break;
                }
            }

            if (! initial) {
            }
        }

        /// <summary>
        /// No event ids are handled. Every call throws MissingEventException naming the id, and r
        /// and pos are left untouched.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
            int k;

            switch (k = eid) {

             default:
                throw new MissingEventException("unknown event id: " + eid);

            }
        }

        // {{{ property Track

        TrackLite? ExtendedTrackInfo.Track => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_track);

        // }}} property Track

        // {{{ property ContentSource

        MediaSource ExtendedTrackInfo.ContentSource => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_contentsource);

        // }}} property ContentSource

        // {{{ property ViewOnServiceUrl

        string? ExtendedTrackInfo.ViewOnServiceUrl => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_viewonserviceurl);

        // }}} property ViewOnServiceUrl

        // {{{ property Format

        FileFormat ExtendedTrackInfo.Format => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_format);

        // }}} property Format

        // {{{ property SampleRate

        int? ExtendedTrackInfo.SampleRate => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_samplerate);

        // }}} property SampleRate

        // {{{ property BitsPerSample

        int? ExtendedTrackInfo.BitsPerSample => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitspersample);

        // }}} property BitsPerSample

        // {{{ property Channels

        int? ExtendedTrackInfo.Channels => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_channels);

        // }}} property Channels

        // {{{ property Bitrate

        int? ExtendedTrackInfo.Bitrate => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_bitrate);

        // }}} property Bitrate

        // {{{ property MQASampleRate

        int? ExtendedTrackInfo.MQASampleRate => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_mqasamplerate);

        // }}} property MQASampleRate

        // {{{ property IsCorrupt

        bool ExtendedTrackInfo.IsCorrupt => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_iscorrupt);

        // }}} property IsCorrupt

        // {{{ property IsLossless

        bool ExtendedTrackInfo.IsLossless => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_islossless);

        // }}} property IsLossless

        // {{{ property UserVisiblePath

        string? ExtendedTrackInfo.UserVisiblePath => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisiblepath);

        // }}} property UserVisiblePath

        // {{{ property UserVisibleDirectory

        string? ExtendedTrackInfo.UserVisibleDirectory => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_uservisibledirectory);

        // }}} property UserVisibleDirectory

        // {{{ property ImportDate

        DateTime? ExtendedTrackInfo.ImportDate => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_importdate);

        // }}} property ImportDate

        // {{{ property FileMetadata

        FileMetadata? ExtendedTrackInfo.FileMetadata => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_filemetadata);

        // }}} property FileMetadata

        // {{{ property FileImages

        DataList<Image>? ExtendedTrackInfo.FileImages => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_fileimages);

        // }}} property FileImages

        // {{{ property FileTagsMulti

        System.Collections.Generic.IList<System.Tuple<string, string>>? ExtendedTrackInfo.FileTagsMulti => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_filetagsmulti);

        // }}} property FileTagsMulti

        // {{{ property PathInfo

        FilePathInfo? ExtendedTrackInfo.PathInfo => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_pathinfo);

        // }}} property PathInfo

        // {{{ property ModificationTime

        DateTime? ExtendedTrackInfo.ModificationTime => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_modificationtime);

        // }}} property ModificationTime

        // {{{ property CreationTime

        DateTime? ExtendedTrackInfo.CreationTime => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_creationtime);

        // }}} property CreationTime

        // {{{ property VolumeNormalizationData

        VolumeNormalizationData? ExtendedTrackInfo.VolumeNormalizationData => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_volumenormalizationdata);

        // }}} property VolumeNormalizationData

        // {{{ property LoudnessRange

        double? ExtendedTrackInfo.LoudnessRange => Read(self => self._backing__Eldelin_Broker_Api_ExtendedTrackInfo_loudnessrange);

        // }}} property LoudnessRange
    }

// }}} class Eldelin_Broker_Api_ExtendedTrackInfo_Proxy
}
