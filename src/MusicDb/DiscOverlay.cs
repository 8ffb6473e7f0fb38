/*
 * Holds one disc's overlay message: a required media number, a list of anchor track ids, and
 * optional values and flags for title, release date, link and image, where a nullable entry left
 * null counts as not set. A message reader builds it by calling SetField for scalar and list
 * values and MakeObjectField for the nested ReleaseDate and Link messages. Any name it does not
 * know is kept in a lazily created DynamicMessage. Serialize writes the known fields and then the
 * kept unknown ones, Validate checks that MediaNumber was assigned, and Clone makes a deep copy.
 * DateTime here is the messaging library's type, not System.DateTime, and is a reference that can
 * be null.
 */
using Messaging;
namespace MusicDb
{
    using Eldelin.Msg.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DateTime = Eldelin.Msg.Common.DateTime;
    
    public class DiscOverlay : IMessage, ICloneable, Messaging.IReportsUnknownFields
    {
        public DiscOverlay()
        {
        }
        
        /// <summary>
        /// Returns the same instance on every call, built once by the nested Singleton class, so
        /// callers share one object rather than each getting a fresh empty overlay.
        /// </summary>
        public static DiscOverlay Empty
        {
            get
            { 
                return Singleton.Instance;
            }
        }
        /// <summary>
        /// Uses the runtime type, so for this class it yields "MusicDb.DiscOverlay" and a subclass
        /// would report its own name.
        /// </summary>
        public string MessageTypeName
        {
            get
            {
                return GetType().FullName;
            }
        }
        /// <summary>
        /// True when an unrecognized name reached SetField or MakeObjectField, since only those
        /// create _dynamicmessage, or when the nested release date or link reports unknown fields
        /// itself; a null nested message counts as having none.
        /// </summary>
        public bool HasUnknownFields
        {
            get
            {
                if (_dynamicmessage != null)
                {
                    return true;
                }
                if (_ReleaseDate != null && _ReleaseDate.HasUnknownFields)
                {
                    return true;
                }
                if (_Link != null && _Link.HasUnknownFields)
                {
                    return true;
                }
                return false;
            }
        }
        
        private Messaging.DynamicMessage _dynamicmessage;
        /// <summary>
        /// Bit 1 records that MediaNumber was assigned through its setter; Validate reads it
        /// because an int cannot be null, so a stored 0 alone could not tell a missing value from a
        /// real one.
        /// </summary>
        private uint _setFlag0;
        private int _MediaNumber;
        private List<System.Sooid> _AnchorTrackIds = new List<System.Sooid>();
        /// <summary>
        /// The nullable members from here on use null for "not set", and Serialize writes only
        /// those that hold a value.
        /// </summary>
        private System.Nullable<bool> _ClearBaseTitle;
        private System.Nullable<bool> _PreferLocalTitle;
        private string _Title;
        private System.Nullable<bool> _ClearBaseReleaseDate;
        private System.Nullable<bool> _PreferLocalReleaseDate;
        private DateTime _ReleaseDate;
        private System.Nullable<bool> _ClearBaseLink;
        private DiscLink _Link;
        private System.Nullable<bool> _ClearBaseImageId;
        private System.Nullable<long> _ImageId;
        private System.Nullable<bool> _PreferLocalImage;
        public int MediaNumber
        {
            get
            { 
                return _MediaNumber;
            }
            // Setting any value, including 0, marks the field as present for Validate.
            set
            { 
                _MediaNumber = value;
                _setFlag0 |= 1U;
            }
        }
        public IList<System.Sooid> AnchorTrackIds
        {
            // Returns the live list, so items added through it change this message; SetField
            // relies on this to append elements.
            get
            { 
                return _AnchorTrackIds;
            }
            // Copies the given items into a new list, so later changes to the caller's collection
            // do not reach this message; a null value makes the List constructor throw.
            set
            {
                _AnchorTrackIds = new List<System.Sooid>(value);
            }
        }
        public System.Nullable<bool> ClearBaseTitle
        {
            get
            { 
                return _ClearBaseTitle;
            }
            set
            { 
                _ClearBaseTitle = value;
            }
        }
        public System.Nullable<bool> PreferLocalTitle
        {
            get
            { 
                return _PreferLocalTitle;
            }
            set
            { 
                _PreferLocalTitle = value;
            }
        }
        public string Title
        {
            get
            { 
                return _Title;
            }
            set
            { 
                _Title = value;
            }
        }
        public System.Nullable<bool> ClearBaseReleaseDate
        {
            get
            { 
                return _ClearBaseReleaseDate;
            }
            set
            { 
                _ClearBaseReleaseDate = value;
            }
        }
        public System.Nullable<bool> PreferLocalReleaseDate
        {
            get
            { 
                return _PreferLocalReleaseDate;
            }
            set
            { 
                _PreferLocalReleaseDate = value;
            }
        }
        public DateTime ReleaseDate
        {
            get
            { 
                return _ReleaseDate;
            }
            set
            { 
                _ReleaseDate = value;
            }
        }
        public System.Nullable<bool> ClearBaseLink
        {
            get
            { 
                return _ClearBaseLink;
            }
            set
            { 
                _ClearBaseLink = value;
            }
        }
        public DiscLink Link
        {
            get
            { 
                return _Link;
            }
            set
            { 
                _Link = value;
            }
        }
        public System.Nullable<bool> ClearBaseImageId
        {
            get
            { 
                return _ClearBaseImageId;
            }
            set
            { 
                _ClearBaseImageId = value;
            }
        }
        public System.Nullable<long> ImageId
        {
            get
            { 
                return _ImageId;
            }
            set
            { 
                _ImageId = value;
            }
        }
        public System.Nullable<bool> PreferLocalImage
        {
            get
            { 
                return _PreferLocalImage;
            }
            set
            { 
                _PreferLocalImage = value;
            }
        }


        /// <summary>
        /// Holds the shared instance behind Empty; the private constructor keeps it from being
        /// instantiated, and the static field is initialized once when the class is first used.
        /// </summary>
        internal class Singleton
        {
            private Singleton()
            {
            }
            public static DiscOverlay Instance = new DiscOverlay();
        }
        
        public override string ToString()
        { 
            return Messaging.StringMessageWriter.MessageToStringForLog(this);
        }
        
        /// <summary>
        /// Routes a named value to its property by switching on the first character and then
        /// comparing the full name. For example, "ClearBaseLink" lands in case 'C' and matches the
        /// third test. A name with a known first letter but no match, such as "Mood", breaks out
        /// and ends in the dynamic message like any other unknown name. An empty name makes name[0]
        /// throw IndexOutOfRangeException, and a value of the wrong type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void SetField(string name, object value)
        {
            switch (name[0])
            {
                case 'M':
                    if ("MediaNumber" == name)
                    {
                        var val = (int) value;
                        // Goes through the property setter so the presence bit is set.
                        MediaNumber = val;
                        return;
                    }
                    break;
                case 'A':
                    if ("AnchorTrackIds" == name)
                    {
                        var val = (System.Sooid) value;
                        // Each call appends one element, so a list arrives as a sequence of
                        // SetField calls with the same name rather than as one collection.
                        AnchorTrackIds.Add(val);
                        return;
                    }
                    break;
                case 'C':
                    if ("ClearBaseTitle" == name)
                    {
                        var val = (bool) value;
                        ClearBaseTitle = val;
                        return;
                    }
                    if ("ClearBaseReleaseDate" == name)
                    {
                        var val = (bool) value;
                        ClearBaseReleaseDate = val;
                        return;
                    }
                    if ("ClearBaseLink" == name)
                    {
                        var val = (bool) value;
                        ClearBaseLink = val;
                        return;
                    }
                    if ("ClearBaseImageId" == name)
                    {
                        var val = (bool) value;
                        ClearBaseImageId = val;
                        return;
                    }
                    break;
                case 'P':
                    if ("PreferLocalTitle" == name)
                    {
                        var val = (bool) value;
                        PreferLocalTitle = val;
                        return;
                    }
                    if ("PreferLocalReleaseDate" == name)
                    {
                        var val = (bool) value;
                        PreferLocalReleaseDate = val;
                        return;
                    }
                    if ("PreferLocalImage" == name)
                    {
                        var val = (bool) value;
                        PreferLocalImage = val;
                        return;
                    }
                    break;
                case 'T':
                    if ("Title" == name)
                    {
                        var val = (string) value;
                        Title = val;
                        return;
                    }
                    break;
                case 'R':
                    if ("ReleaseDate" == name)
                    {
                        var val = (DateTime) value;
                        ReleaseDate = val;
                        return;
                    }
                    break;
                case 'L':
                    if ("Link" == name)
                    {
                        var val = (DiscLink) value;
                        Link = val;
                        return;
                    }
                    break;
                case 'I':
                    if ("ImageId" == name)
                    {
                        var val = (long) value;
                        ImageId = val;
                        return;
                    }
                    break;
            }
            // Created only on first need, so a message with no unknown fields keeps this null and
            // HasUnknownFields can stay false.
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new Messaging.DynamicMessage();
            }
            _dynamicmessage.SetField(name, value);
        }
        
        /// <summary>
        /// Builds a new overlay whose list, nested release date, link and unknown-field store are
        /// copies, so edits to the clone do not reach this one. The title string is shared, which
        /// is harmless since strings are immutable.
        /// </summary>
        public object Clone()
        { 
            var result = new DiscOverlay();
            // Assigning through the setter marks MediaNumber as present on the clone even when it
            // was never set here, so the clone passes that Validate check with the value 0.
            result.MediaNumber = MediaNumber;
            {
                var _iter = _AnchorTrackIds.GetEnumerator();
                while (_iter.MoveNext())
                    result.AnchorTrackIds.Add(_iter.Current);
            }
            result.ClearBaseTitle = ClearBaseTitle;
            result.PreferLocalTitle = PreferLocalTitle;
            result.Title = Title;
            result.ClearBaseReleaseDate = ClearBaseReleaseDate;
            result.PreferLocalReleaseDate = PreferLocalReleaseDate;
            // Nested messages are cloned only when present; otherwise the clone's field stays
            // null.
            if (_ReleaseDate != null)
                result.ReleaseDate = (DateTime) ReleaseDate.Clone();
            result.ClearBaseLink = ClearBaseLink;
            if (_Link != null)
                result.Link = (DiscLink) Link.Clone();
            result.ClearBaseImageId = ClearBaseImageId;
            result.ImageId = ImageId;
            result.PreferLocalImage = PreferLocalImage;
            if (_dynamicmessage != null)
                result._dynamicmessage = (Messaging.DynamicMessage) _dynamicmessage.Clone();
            return result;
        }
    
        /// <summary>
        /// MediaNumber and the AnchorTrackIds array are written every time, the array even when
        /// empty, while each optional field is written only when it holds a value. Unknown fields
        /// kept from reading are appended last, after all known ones.
        /// </summary>
        public void Serialize(IMessageWriter writer)
        {
            writer.WriteField("MediaNumber", _MediaNumber);
            // Each element is written under the array's own name between BeginArray and EndArray.
            writer.BeginArray("AnchorTrackIds");
            {
                var _iter = _AnchorTrackIds.GetEnumerator();
                while (_iter.MoveNext())
                    writer.WriteField("AnchorTrackIds", _iter.Current);
            }
            writer.EndArray("AnchorTrackIds");
            if (_ClearBaseTitle != null)
            {
                writer.WriteField("ClearBaseTitle", (bool) _ClearBaseTitle);
            }
            if (_PreferLocalTitle != null)
            {
                writer.WriteField("PreferLocalTitle", (bool) _PreferLocalTitle);
            }
            if (_Title != null)
            {
                writer.WriteField("Title", _Title);
            }
            if (_ClearBaseReleaseDate != null)
            {
                writer.WriteField("ClearBaseReleaseDate", (bool) _ClearBaseReleaseDate);
            }
            if (_PreferLocalReleaseDate != null)
            {
                writer.WriteField("PreferLocalReleaseDate", (bool) _PreferLocalReleaseDate);
            }
            if (_ReleaseDate != null)
            {
                writer.WriteObject("ReleaseDate", _ReleaseDate);
            }
            if (_ClearBaseLink != null)
            {
                writer.WriteField("ClearBaseLink", (bool) _ClearBaseLink);
            }
            if (_Link != null)
            {
                writer.WriteObject("Link", _Link);
            }
            if (_ClearBaseImageId != null)
            {
                writer.WriteField("ClearBaseImageId", (bool) _ClearBaseImageId);
            }
            if (_ImageId != null)
            {
                writer.WriteField("ImageId", (long) _ImageId);
            }
            if (_PreferLocalImage != null)
            {
                writer.WriteField("PreferLocalImage", (bool) _PreferLocalImage);
            }
            if (_dynamicmessage != null)
            {
                _dynamicmessage.Serialize(writer);
            }
        }
    
        /// <summary>
        /// Called by a reader when it meets a nested message. For ReleaseDate or Link it replaces
        /// any existing instance with a new empty one and returns it to be filled. Any other name
        /// gets its container from the dynamic message, which is created first if needed.
        /// </summary>
        public IMessage MakeObjectField(string name)
        {
            if (name == "ReleaseDate")
            {
                _ReleaseDate = new DateTime();
                return _ReleaseDate;
            }
            if (name == "Link")
            {
                _Link = new DiscLink();
                return _Link;
            }
            if (_dynamicmessage == null)
            {
                _dynamicmessage = new Messaging.DynamicMessage();
            }
            return _dynamicmessage.MakeObjectField(name);
        }
    
        /// <summary>
        /// Throws FormatException naming the path, e.g. prefix "/Album/Discs" gives "Non-nullable
        /// field /Album/Discs/MediaNumber is missing". It then validates the nested messages that
        /// are present, extending the prefix with their field name. Optional fields and the anchor
        /// list have no checks here.
        /// </summary>
        public void Validate(string prefix)
        { 
            // Tests the presence bit, not the value, so a MediaNumber explicitly set to 0 passes.
            if ((_setFlag0 & 1) != 1)
            {
                throw new FormatException(string.Format("Non-nullable field {0}/MediaNumber is missing", prefix));
            }

            if (_ReleaseDate != null)
            {
                _ReleaseDate.Validate(prefix + "/ReleaseDate");
            }
            if (_Link != null)
            {
                _Link.Validate(prefix + "/Link");
            }
        }
            
        /// <summary>
        /// Resets every known field to its default, which is null for the nullable ones. The anchor
        /// list is cleared in place, so a reference obtained earlier from AnchorTrackIds also sees
        /// it empty. _setFlag0 and _dynamicmessage are left as they are.
        /// </summary>
        public void Clear()
        { 
            _MediaNumber = 0;
            _AnchorTrackIds.Clear();
            _ClearBaseTitle = new System.Nullable<bool>();
            _PreferLocalTitle = new System.Nullable<bool>();
            _Title = null;
            _ClearBaseReleaseDate = new System.Nullable<bool>();
            _PreferLocalReleaseDate = new System.Nullable<bool>();
            _ReleaseDate = null;
            _ClearBaseLink = new System.Nullable<bool>();
            _Link = null;
            _ClearBaseImageId = new System.Nullable<bool>();
            _ImageId = new System.Nullable<long>();
            _PreferLocalImage = new System.Nullable<bool>();
        }
    }
}
