/*
 * Holds a response message whose one known field, Objects, is a list of nested messages; any other
 * field name is kept in a lazily created DynamicMessage. SetField and MakeObjectField fill the
 * message field by field, Serialize writes Objects first and then the extra fields, and Clone
 * copies both parts. HasUnknownFields reports true when extra fields exist here or inside any
 * nested object.
 */
using Messaging;
using Eldelin.Msg.Metadata;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Eldelin.Msg.Metadata
{
    public class GetMetadataResponse : ICustomLogMessage, IMessage, ICloneable, IReportsUnknownFields
    {
        private Messaging.DynamicMessage _dynamicmessage;

        /// <summary>
        /// Logs only the object count, never the objects' contents.
        /// </summary>
        public string ToStringForLog()
        {
            return "Metadata.GetMetadataResponse { <" + this.Objects.Count.ToString() + " objects> }";
        }

        private List<IMessage> _Objects = new();
        public GetMetadataResponse()
        {
        }
        /// <summary>
        /// Returns one shared instance, so anything added through it is seen by every caller of
        /// Empty.
        /// </summary>
        public static GetMetadataResponse Empty { get => Singleton.Instance; } 
        public string MessageTypeName { get => GetType().FullName!;  } 
        public bool HasUnknownFields
        {
            get
            {
                // Any stored extra field counts as unknown, even one set with an empty value.
                if (_dynamicmessage is not null)
                {
                    return true;
                }
                foreach (IMessage message in this._Objects)
                {
                    if (Messaging.UnknownFields.In(message))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public IList<IMessage> Objects
        {
            get
            {
                return this._Objects;
            }
            set
            {
                // Copies the given list, so later changes to the caller's list do not reach this
                // message; the getter, by contrast, returns the live list.
                this._Objects = new List<IMessage>(value);
            }
        }
        public override string ToString()
        {
            return Messaging.StringMessageWriter.MessageToStringForLog(this);
        }
        public void SetField(string name, object value)
        {
            // The name must be non-empty because its first character is read; that character is
            // checked before the full string comparison.
            char c = name[0];
            if ('O' == c && name == "Objects")
            {
                // Each call with "Objects" appends one item rather than replacing the list; a
                // value that is not an IMessage throws InvalidCastException.
                IMessage item = (IMessage)value;
                this._Objects.Add(item);
                return;
            }
            if (_dynamicmessage is null)
            {
                _dynamicmessage = new Messaging.DynamicMessage();
            }
            this._dynamicmessage.SetField(name, value);
        }
        public object Clone()
        {
            GetMetadataResponse getMetadataResponse = new GetMetadataResponse();
            IEnumerator<IMessage> enumerator = this._Objects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Every element must implement ICloneable, or this cast throws.
                getMetadataResponse.Objects.Add((IMessage)((ICloneable)enumerator.Current).Clone());
            }
            if (_dynamicmessage is not null)
            {
                getMetadataResponse._dynamicmessage = (Messaging.DynamicMessage)this._dynamicmessage.Clone();
            }
            return getMetadataResponse;
        }
        public void Serialize(IMessageWriter writer)
        {
            // The array is written even when the list is empty.
            writer.BeginArray("Objects");
            IEnumerator<IMessage> enumerator = this._Objects.GetEnumerator();
            while (enumerator.MoveNext())
            {
                writer.WriteMessage("Objects", enumerator.Current);
            }
            writer.EndArray("Objects");
            if (_dynamicmessage is not null)
            {
                this._dynamicmessage.Serialize(writer);
            }
        }
        public IMessage MakeObjectField(string name)
        {
            if (name == "Objects")
            {
                // Objects gets null here; other names create the extra-field store first.
                return null;
            }
            if (_dynamicmessage is null)
            {
                _dynamicmessage = new Messaging.DynamicMessage();
            }
            return this._dynamicmessage.MakeObjectField(name);
        }
        public void Validate(string prefix)
        {
        }
        public void Clear()
        {
            // Only the Objects list is emptied; stored extra fields remain.
            this._Objects.Clear();
        }
        internal class Singleton
        {
            private Singleton()
            {
            }
            public static GetMetadataResponse Instance = new GetMetadataResponse();
        }
    }
}
