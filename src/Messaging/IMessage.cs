using System;
using System.IO;

namespace Messaging
{
    /// <summary>
    /// A message: named fields that a writer reads out (Serialize) and a reader puts back in
    /// (SetField for values, MakeObjectField for nested messages).
    /// </summary>
    public interface IMessage
    {
        string MessageTypeName { get; }
        void SetField(string name, object value);
        IMessage MakeObjectField(string name);
        void Serialize(IMessageWriter writer);
        void Validate(string prefix);
        void Clear();
    }

    /// <summary>
    /// Receives a message's fields in order. An array field is framed by BeginArray/EndArray and
    /// each element comes as its own WriteField/WriteObject under the array's name.
    /// </summary>
    public interface IMessageWriter
    {
        void WriteField(string name, object value);
        void WriteObject(string name, IMessage value);
        void WriteMessage(string name, IMessage value);
        void BeginArray(string name);
        void EndArray(string name);
    }

    /// <summary>
    /// A message with a registered (SchemaId, TypeId) and its own compact binary body.
    /// </summary>
    public interface IBinaryMessage : IMessage
    {
        int TypeId { get; }
        int SchemaId { get; }
        void Serialize(Stream s);
        void Deserialize(byte[] r, ref int pos);
    }

    public interface IReportsUnknownFields
    {
        bool HasUnknownFields { get; }
    }

    /// <summary>
    /// A message too frequent to be worth logging in full (Ping, Pong).
    /// </summary>
    public interface IMutedMessage : IMessage
    {
    }

    /// <summary>
    /// A message that gives its own text for the log.
    /// </summary>
    public interface ICustomLogMessage : IMessage
    {
        string ToStringForLog();
    }

    /// <summary>
    /// A message shown by its pretty string when it is a field of another message.
    /// </summary>
    public interface IPrettyPrintMessage : IMessage
    {
        string ToPrettyString();
    }

    /// <summary>
    /// A stored record that is not a message but is reported as one.
    /// </summary>
    public interface IStoredRecord
    {
        string RecordTypeName { get; }
        bool HasUnknownFields { get; }
    }

    public static class UnknownFields
    {
        /// <summary>
        /// True when the message holds fields its type did not know; null holds none.
        /// </summary>
        public static bool In(object message)
        {
            var r = message as IReportsUnknownFields;
            return r != null && r.HasUnknownFields;
        }
    }
}
