/*
 * Carries one radio channel record as a message object. A reader fills it one field at a time
 * through SetField and MakeObjectField, and Serialize writes it back out in a fixed field order.
 * Field names it does not recognise go into a lazily created DynamicMessage, so they survive a
 * read-then-write round trip. Validate checks the single required field, Clone gives a copy whose
 * lists and nested date are independent, and Clear empties the known fields so the instance can be
 * refilled.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace Zalsabex.Broker.Radio.RadioDb
{
    /// <summary>
    /// A radio channel the user created or edited, as the radio database stores it. Language and
    /// BroadcastLocation are the older single-value forms that stored records may still carry;
    /// readers prefer Languages and Location. Timestamp is in UTC ticks.
    /// </summary>
    public class LocalChannelData : IMessage, ICloneable, IReportsUnknownFields
    {
        /// <summary>
        /// Stays null until SetField or MakeObjectField meets a name this class does not know, so
        /// HasUnknownFields turns true on the first such field. Serialize writes these fields after
        /// all the known ones.
        /// </summary>
        private DynamicMessage _dynamicmessage;
        /// <summary>0x1 marks ChannelId as set.</summary>
        private uint _setFlag0;
        private Sooid _ChannelId;
        private string _Name;
        private string _Description;
        private long? _ImageId;
        private string _Website;
        private string _Language;
        /// <summary>
        /// The three list fields are never null: they start empty, their setters copy into a new
        /// list, Clone rebuilds them and Clear empties them in place.
        /// </summary>
        private List<string> _Languages = new List<string>();
        private string _Location;
        private string _BroadcastLocation;
        private string _Frequency;
        private string _Band;
        private List<string> _MediaUrls = new List<string>();
        private List<Sooid> _SourceIds = new List<Sooid>();
        private Eldelin.Msg.Common.DateTime _ImportDate;
        private long? _Timestamp;

        public string MessageTypeName { get { return GetType().FullName; } }

        public bool HasUnknownFields { get { return _dynamicmessage != null; } }

        public Sooid ChannelId
        {
            get { return _ChannelId; }
            // The flag is raised even when the assigned value equals default(Sooid); Validate
            // checks the flag, not the value. SetField goes through this setter rather than the
            // field so that read records raise it too.
            set { _ChannelId = value; _setFlag0 |= 0x1; }
        }
        public string Name { get { return _Name; } set { _Name = value; } }
        public string Description { get { return _Description; } set { _Description = value; } }
        public long? ImageId { get { return _ImageId; } set { _ImageId = value; } }
        public string Website { get { return _Website; } set { _Website = value; } }
        public string Language { get { return _Language; } set { _Language = value; } }
        public IList<string> Languages
        {
            get { return _Languages; }
            // Copying means later edits to the caller's list do not reach this record; a null
            // argument makes the List constructor throw ArgumentNullException.
            set { _Languages = new List<string>(value); }
        }
        public string Location { get { return _Location; } set { _Location = value; } }
        public string BroadcastLocation { get { return _BroadcastLocation; } set { _BroadcastLocation = value; } }
        public string Frequency { get { return _Frequency; } set { _Frequency = value; } }
        public string Band { get { return _Band; } set { _Band = value; } }
        public IList<string> MediaUrls
        {
            get { return _MediaUrls; }
            set { _MediaUrls = new List<string>(value); }
        }
        public IList<Sooid> SourceIds
        {
            get { return _SourceIds; }
            set { _SourceIds = new List<Sooid>(value); }
        }
        public Eldelin.Msg.Common.DateTime ImportDate { get { return _ImportDate; } set { _ImportDate = value; } }
        public long? Timestamp { get { return _Timestamp; } set { _Timestamp = value; } }

        public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

        /// <summary>Array fields arrive one element a call and accumulate.</summary>
        public void SetField(string name, object value)
        {
            // Each case unboxes or casts the incoming object, so a value of the wrong runtime type
            // throws InvalidCastException. For example, a boxed int sent for ImageId or Timestamp
            // fails, because only a boxed long unboxes to long.
            switch (name)
            {
                case "ChannelId": ChannelId = (Sooid)value; return;
                case "Name": _Name = (string)value; return;
                case "Description": _Description = (string)value; return;
                case "ImageId": _ImageId = (long)value; return;
                case "Website": _Website = (string)value; return;
                case "Language": _Language = (string)value; return;
                // Array fields append and never replace. Three calls with "en", "fr" and "en"
                // leave three entries in that order, duplicates included.
                case "Languages": _Languages.Add((string)value); return;
                case "Location": _Location = (string)value; return;
                case "BroadcastLocation": _BroadcastLocation = (string)value; return;
                case "Frequency": _Frequency = (string)value; return;
                case "Band": _Band = (string)value; return;
                case "MediaUrls": _MediaUrls.Add((string)value); return;
                case "SourceIds": _SourceIds.Add((Sooid)value); return;
                case "Timestamp": _Timestamp = (long)value; return;
            }
            // Any name that matched no case above falls through to here and is stored verbatim.
            if (_dynamicmessage == null)
                _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
        }

        public IMessage MakeObjectField(string name)
        {
            // ImportDate is the only nested object this class knows. Each call replaces any
            // earlier value with a fresh, empty instance and hands it back for the reader to fill.
            if (name == "ImportDate")
            {
                _ImportDate = new Eldelin.Msg.Common.DateTime();
                return _ImportDate;
            }
            if (_dynamicmessage == null)
                _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so the lists, the nested date and the
            // unknown-field store are replaced with copies. Without that, adding to the clone's
            // Languages would also change the original.
            var ret = (LocalChannelData)MemberwiseClone();
            ret._Languages = new List<string>(_Languages);
            ret._MediaUrls = new List<string>(_MediaUrls);
            ret._SourceIds = new List<Sooid>(_SourceIds);
            if (_ImportDate != null)
                ret._ImportDate = (Eldelin.Msg.Common.DateTime)_ImportDate.Clone();
            if (_dynamicmessage != null)
                ret._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
            return ret;
        }

        public void Serialize(IMessageWriter writer)
        {
            // ChannelId is written even when it was never set, because the field is not nullable.
            // Every other scalar is skipped while null.
            writer.WriteField("ChannelId", _ChannelId);
            if (_Name != null) writer.WriteField("Name", _Name);
            if (_Description != null) writer.WriteField("Description", _Description);
            if (_ImageId.HasValue) writer.WriteField("ImageId", _ImageId.Value);
            if (_Website != null) writer.WriteField("Website", _Website);
            if (_Language != null) writer.WriteField("Language", _Language);
            // Each list is bracketed by BeginArray and EndArray even when it is empty, so an empty
            // list still produces the pair.
            writer.BeginArray("Languages");
            foreach (var item in _Languages) writer.WriteField("Languages", item);
            writer.EndArray("Languages");
            if (_Location != null) writer.WriteField("Location", _Location);
            if (_BroadcastLocation != null) writer.WriteField("BroadcastLocation", _BroadcastLocation);
            if (_Frequency != null) writer.WriteField("Frequency", _Frequency);
            if (_Band != null) writer.WriteField("Band", _Band);
            writer.BeginArray("MediaUrls");
            foreach (var item in _MediaUrls) writer.WriteField("MediaUrls", item);
            writer.EndArray("MediaUrls");
            writer.BeginArray("SourceIds");
            foreach (var item in _SourceIds) writer.WriteField("SourceIds", item);
            writer.EndArray("SourceIds");
            if (_ImportDate != null) writer.WriteObject("ImportDate", _ImportDate);
            if (_Timestamp.HasValue) writer.WriteField("Timestamp", _Timestamp.Value);
            if (_dynamicmessage != null)
                _dynamicmessage.Serialize(writer);
        }

        public void Validate(string prefix)
        {
            // Only ChannelId is required. With prefix "root", a record that never had it set
            // throws FormatException naming "root/ChannelId", and a present ImportDate is
            // validated under "root/ImportDate".
            if ((_setFlag0 & 0x1) == 0)
                throw new FormatException(string.Format("Non-nullable field {0}/ChannelId is missing", prefix));
            if (_ImportDate != null)
                _ImportDate.Validate(prefix + "/ImportDate");
        }

        public void Clear()
        {
            _ChannelId = default(Sooid);
            _Name = _Description = _Website = _Language = _Location = _BroadcastLocation = _Frequency = _Band = null;
            _ImageId = null;
            _Timestamp = null;
            _ImportDate = null;
            // The lists are emptied in place, so a list reference obtained earlier from a getter
            // sees the clearing.
            _Languages.Clear();
            _MediaUrls.Clear();
            _SourceIds.Clear();
        }
    }
}
