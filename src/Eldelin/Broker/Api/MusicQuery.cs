/*
 * Converts HistogramItem values of ten element types (TagLite, double, int, AlbumType, Location,
 * ImageSize, GenreLite, NullDate, FileFormat and string) to and from the broker's remoting byte
 * format, with one ITypeAdapter class per element type. Serialize writes the Value, Count and
 * IsPriority fields as a flex-int key followed by the field's bytes, leaves out fields at their
 * default, and closes the record with key 0. Populate walks those pairs until it reads 0, maps
 * each key through the props table to a local field id, and skips ids it does not know. Object
 * values go through the shared IRemotingContext, NullDate goes through a custom value codec, and
 * the other types use RemotingUtils readers and writers directly. In every adapter, Call answers
 * NotSupported and Bind and Unbind do nothing.
 */
using Zalsabex;
namespace Eldelin.Broker.Api
{
    using Base;
    using Zalsabex;
    using Zalsabex.Broker.Api;
    using Zalsabex.Broker.Remoting;
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Adapter for HistogramItem&lt;TagLite&gt;. The TagLite value is an object that the remoting
    /// context encodes and decodes, not an inline scalar.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite___Adapter : ITypeAdapter
    {
        /// <summary>
        /// The context reads and writes the TagLite object in the Value field. Count and IsPriority
        /// go through RemotingUtils and never touch it.
        /// </summary>
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_TagLite___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new empty item for Populate to fill. It does not look at oid, so every call
        /// gives a separate instance.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<TagLite>();
        }

        /// <summary>
        /// Reads key/value pairs from r starting at pos and moves pos past them. Each key indexes
        /// props, and the mapping's LocalId, not the key itself, picks the field, so the wire
        /// numbering can differ from the local one. A field that is missing from the stream keeps
        /// whatever value obj already held.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<TagLite>) obj;
            int k;
            // Key 0 ends the record and matches the WriteFlexInt(0) that Serialize appends. A key
            // at or beyond props.Length makes the props[k] access throw IndexOutOfRangeException.
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // The context decodes the referenced object. The cast throws
                        // InvalidCastException if that object is not a TagLite.
                        o.Value = (TagLite) _cx.GetObject(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>).Value  [<Zalsabex.Broker.Api.TagLite>]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>).IsPriority  [System.Boolean]
                        continue;
                    // Unknown local ids are skipped through their mapping, which keeps pos on the
                    // next key instead of reading value bytes as a key.
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes only fields that differ from their defaults, each as local id then value, and
        /// ends with a 0 key. Example: Value null, Count 5, IsPriority false gives key 2, the
        /// integer 5, then key 0. Populate reading that record changes only Count.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<TagLite>) obj;
            // A null tag is left out entirely. The reader then sees no key 1 and keeps the Value
            // it already has.
            if (o.Value != null) // [Zalsabex.Broker.Api.TagLite]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>.Value
                _cx.PutObject(o.Value, stream, false);
            }
            // A zero count produces no bytes, so the receiver's Count stays as it was.
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            // Only true is ever written. False is carried by the absence of key 3.
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            // This terminator stops the Populate loop. Without it the reader would run on into the
            // bytes that follow.
            RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Binding an instance needs no bookkeeping for this type.
        /// </summary>
        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// The type has no remote methods. Every methodid is answered with NotSupported through
        /// cb_result before the method returns, and args is not read.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;double&gt;. Value is written inline as a double, so the context
    /// field is not used for any of the three fields.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__double___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__double___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new empty item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<double>();
        }

        /// <summary>
        /// Same key loop as the other adapters. Only the Value reader differs, taking a double
        /// straight from r.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<double>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // Reads the double inline and advances pos past it, with no context
                        // lookup.
                        o.Value = RemotingUtils.ReadDouble(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Value  [System.Double]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes a double Value, Count and a true IsPriority in key order 1, 2, 3, then key 0.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<double>) obj;
            // The != 0.0 test treats -0.0 as zero and leaves it out, while NaN compares unequal
            // and is written. Example: Value 2.5 emits key 1 followed by the double 2.5.
            if (o.Value != 0.0) // [System.Double]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Value
                RemotingUtils.WriteDouble(o.Value, stream);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<T>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Every call is rejected with NotSupported.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;int&gt;. Value and Count use the same integer encoding and
    /// differ only by key.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__int___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__int___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item whose fields Populate then overwrites one key at a time.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<int>();
        }

        /// <summary>
        /// Decodes the record by looking up each key in props and switching on LocalId until key 0
        /// appears.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<int>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // Value is read with the same ReadInteger used for Count, so the keys are
                        // the only thing that tells the two apart on the wire.
                        o.Value = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Value  [System.Int32]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes nonzero integers and a true flag, then the 0 key.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<int>) obj;
            // A Value of 0 is left out. For example, an item with Value 0 and Count 3 goes out as
            // key 2, the integer 3, then key 0.
            if (o.Value != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Value
                RemotingUtils.WriteInteger(o.Value, stream);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<T>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// No remote calls are served. cb_result receives NotSupported right away.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;AlbumType&gt;. The enum travels as its underlying integer.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_AlbumType___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<AlbumType>();
        }

        /// <summary>
        /// Reads the enum, count and flag keyed through props, and skips unknown ids.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<AlbumType>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // The integer is cast to AlbumType with no range check, so a number with
                        // no named member is stored as it is.
                        o.Value = (AlbumType) RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Value  [Zalsabex.Broker.Api.AlbumType]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes the enum as an int under key 1 only when that int is nonzero.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<AlbumType>) obj;
            // The enum value whose number is 0 is never written, so the reader keeps its existing
            // Value in that case.
            if ((int) o.Value != 0) // [Zalsabex.Broker.Api.AlbumType]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Value
                RemotingUtils.WriteInteger((int) o.Value, stream);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<T>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Rejects all methods with NotSupported.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;Location&gt;. Like the TagLite adapter, it passes Value as an
    /// object through the remoting context.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new empty item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<Location>();
        }

        /// <summary>
        /// Runs the key loop. Value goes to the context, Count and IsPriority to RemotingUtils.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<Location>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // The context returns the decoded object, and the cast requires it to be a
                        // Location or null.
                        o.Value = (Location) _cx.GetObject(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>).Value  [<Zalsabex.Broker.Api.Location>]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes a non-null Location, a nonzero count and a true flag, then key 0.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<Location>) obj;
            // A null Location is left out. Any other value goes through PutObject on the same
            // context that Populate reads from.
            if (o.Value != null) // [Zalsabex.Broker.Api.Location]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>.Value
                _cx.PutObject(o.Value, stream, false);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.Location>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Always replies NotSupported.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;ImageSize&gt;. The enum Value is sent as an integer, as in the
    /// AlbumType adapter.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_ImageSize___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<ImageSize>();
        }

        /// <summary>
        /// Walks the keys until 0 and maps each through props before decoding.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<ImageSize>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // Casts the integer to ImageSize without checking that a member with that
                        // number exists.
                        o.Value = (ImageSize) RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Value  [Zalsabex.Broker.Api.ImageSize]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes the enum, count and flag only when they are not at their defaults.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<ImageSize>) obj;
            // An ImageSize whose numeric value is 0 is not written, and the reader leaves Value
            // unchanged.
            if ((int) o.Value != 0) // [Zalsabex.Broker.Api.ImageSize]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Value
                RemotingUtils.WriteInteger((int) o.Value, stream);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<T>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Method calls are not supported on this type.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;GenreLite&gt;. The GenreLite value is an object handled by the
    /// remoting context.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_GenreLite___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<GenreLite>();
        }

        /// <summary>
        /// Same loop as the TagLite adapter, with GenreLite as the object type.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<GenreLite>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // The cast fails with InvalidCastException if the context yields an object
                        // of another type.
                        o.Value = (GenreLite) _cx.GetObject(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>).Value  [<Zalsabex.Broker.Api.GenreLite>]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes non-null Value, nonzero Count and true IsPriority, then the terminator.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<GenreLite>) obj;
            // A null genre is left out, so a receiver cannot tell "no genre" from "field not
            // sent".
            if (o.Value != null) // [Zalsabex.Broker.Api.GenreLite]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>.Value
                _cx.PutObject(o.Value, stream, false);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.GenreLite>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Replies NotSupported for every methodid.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;NullDate&gt;. Value uses a custom codec from CustomValues and,
    /// on the write side, is wrapped in a length prefix.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_NullDate___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<NullDate>();
        }

        /// <summary>
        /// Same key loop as the other adapters, except that Value needs one extra integer read
        /// before it is decoded.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<NullDate>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // Serialize wraps the value between BeginLengthPrefix and EndLengthPrefix.
                        // Here one integer is read and discarded before Read decodes the value, so
                        // the two sides must change together.
                        RemotingUtils.ReadInteger(r, ref pos);
                        // The shared NullDate codec is cast to ICustomValue<NullDate> and decodes
                        // from pos, moving pos past the value.
                        o.Value = ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.NullDate>).Value  [<Zalsabex.NullDate>]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.NullDate>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<Zalsabex.NullDate>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes the framed NullDate, the count and the flag, then key 0.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<NullDate>) obj;
            // Only a non-null NullDate is written. Null leaves key 1 out of the record.
            if (o.Value != null) // [Zalsabex.NullDate]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.NullDate>.Value
                // BeginLengthPrefix returns s, which must be passed back to EndLengthPrefix after
                // WriteTo has written the value bytes. The two calls must enclose exactly the
                // custom value.
                var s = RemotingUtils.BeginLengthPrefix(stream);
                ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(o.Value, stream);
                RemotingUtils.EndLengthPrefix(stream, s);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.NullDate>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<Zalsabex.NullDate>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Method calls are refused with NotSupported.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;FileFormat&gt;. The enum is carried as an integer.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_FileFormat___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<FileFormat>();
        }

        /// <summary>
        /// Decodes keyed fields until key 0 and skips mappings with unknown local ids.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<FileFormat>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // The integer becomes a FileFormat through a plain cast, with no check
                        // that it names a defined member.
                        o.Value = (FileFormat) RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Value  [Zalsabex.Broker.Api.FileFormat]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes the nonzero enum, the nonzero count and a true flag, then the terminator.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<FileFormat>) obj;
            // A FileFormat whose number is 0 is not sent, so the receiver keeps its current Value.
            if ((int) o.Value != 0) // [Zalsabex.Broker.Api.FileFormat]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Value
                RemotingUtils.WriteInteger((int) o.Value, stream);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<T>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// All methods return NotSupported.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

    /// <summary>
    /// Adapter for HistogramItem&lt;string&gt;. Value is written inline with the RemotingUtils
    /// string codec.
    /// </summary>
    public class Eldelin_Broker_Api_HistogramItem__string___Adapter : ITypeAdapter
    {
        IRemotingContext _cx;

        public Eldelin_Broker_Api_HistogramItem__string___Adapter(IRemotingContext cx)
        {
            this._cx = cx;
        }

        /// <summary>
        /// Returns a new item, regardless of oid.
        /// </summary>
        public object Create(long oid)
        {
            return new HistogramItem<string>();
        }

        /// <summary>
        /// Reads the string, count and flag by local id, and skips anything else.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
        {
            var o = (HistogramItem<string>) obj;
            int k;
            while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[k];
                switch (p.LocalId)
                {
                    case 1: // Value
                        // Reads the string inline from r and advances pos past it.
                        o.Value = RemotingUtils.ReadString(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Value  [System.String]
                        continue;
                    case 2: // Count
                        o.Count = RemotingUtils.ReadInteger(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).Count  [System.Int32]
                        continue;
                    case 3: // IsPriority
                        o.IsPriority = RemotingUtils.ReadBoolean(r, ref pos);
                        // (Zalsabex.Broker.Api.HistogramItem<T>).IsPriority  [System.Boolean]
                        continue;
                    default:
                        p.Skip(r, ref pos);
                        continue;
                }
            }
        }

        /// <summary>
        /// Writes the non-null string, the nonzero count and a true flag, then key 0.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var o = (HistogramItem<string>) obj;
            // A null string is left out, but an empty string is not null and is written under key
            // 1. For example, Value "" with Count 2 gives key 1, the string, key 2, the integer 2,
            // then key 0.
            if (o.Value != null) // [System.String]
            {
                RemotingUtils.WriteFlexInt(1, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Value
                RemotingUtils.WriteString(o.Value, stream);
            }
            if (o.Count != 0) // [System.Int32]
            {
                RemotingUtils.WriteFlexInt(2, stream); // Zalsabex.Broker.Api.HistogramItem<T>.Count
                RemotingUtils.WriteInteger(o.Count, stream);
            }
            if (!!o.IsPriority) // [System.Boolean]
            {
                RemotingUtils.WriteFlexInt(3, stream); // Zalsabex.Broker.Api.HistogramItem<T>.IsPriority
                RemotingUtils.WriteBoolean(o.IsPriority, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// No remote methods exist. cb_result receives NotSupported for any methodid.
        /// </summary>
        public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
        {
            cb_result(Base.Status.NotSupported);
        }
    }

}
