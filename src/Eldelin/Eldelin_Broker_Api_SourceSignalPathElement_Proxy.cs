/*
 * Keeps a local copy of one remote source signal path element, meaning its format, sample and bit
 * rates, channel count, DTS flag, content source and audio input media object, tied to a remoting
 * context and an object id. Populate decodes indexed property records from a byte buffer into the
 * backing fields. On an update it first calls WriteBarrier and Reset, and once every record is
 * read it fires Changed. Each interface getter returns its field through the inherited Read
 * helper. Warnings 108 and 162 are suppressed for this file and restored at its end.
 */
#pragma warning disable 108
#pragma warning disable 162
namespace Eldelin
{
    using global::System;
    using global::System.Threading.Tasks;

    using global::System.Collections.Generic;
    using global::Eldelin.Concurrency;
    using global::Zalsabex.Broker.Remoting;
    using global::Messaging;

    public class Eldelin_Broker_Api_SourceSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_SourceSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.SourceSignalPathElement
    {
        /// <summary>
        /// Context and ObjectId return these two fields, and _cx also resolves the AudioInputMedia
        /// object reference during Populate.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long _oid;

        internal
        Eldelin_Broker_Api_SourceSignalPathElement_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_SourceSignalPathElement_Proxy Copy()
        {
            // The shallow clone shares _cx, the format string and the AudioInputMedia reference
            // with the source proxy.
            var rv = (Eldelin_Broker_Api_SourceSignalPathElement_Proxy)MemberwiseClone();
            return rv;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        #region _backing

        private string _backing__Eldelin_Broker_Api_SourceSignalPathElement_format;
        /// <summary>
        /// The int? fields are filled by ReadOptionalInteger and become null after Reset, so they
        /// never fall back to 0 on their own.
        /// </summary>
        private int? _backing__Eldelin_Broker_Api_SourceSignalPathElement_samplerate;
        private int? _backing__Eldelin_Broker_Api_SourceSignalPathElement_bitspersample;
        private int? _backing__Eldelin_Broker_Api_SourceSignalPathElement_channels;
        private bool _backing__Eldelin_Broker_Api_SourceSignalPathElement_isdts;
        private int? _backing__Eldelin_Broker_Api_SourceSignalPathElement_bitrate;
        private int? _backing__Eldelin_Broker_Api_SourceSignalPathElement_mqasamplerate;
        /// <summary>
        /// Populate fills this by casting an int?, so a null read stays null, and any integer is
        /// turned into a MediaSource value without a check that it is a defined member.
        /// </summary>
        private Zalsabex.Broker.Api.MediaSource? _backing__Eldelin_Broker_Api_SourceSignalPathElement_contentsource;
        private Zalsabex.Broker.Api.AudioInputMedia _backing__Eldelin_Broker_Api_SourceSignalPathElement_audioinputmedia;

        /// <summary>
        /// Clears every backing field to its default. Because Populate runs this before an update,
        /// a property left out of that update reads afterwards as null, false or
        /// default(AudioInputMedia) rather than keeping its previous value.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_format = default(string);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_samplerate = default(int?);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_bitspersample = default(int?);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_channels = default(int?);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_isdts = default(bool);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_bitrate = default(int?);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_mqasamplerate = default(int?);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_contentsource = default(Zalsabex.Broker.Api.MediaSource?);
            _backing__Eldelin_Broker_Api_SourceSignalPathElement_audioinputmedia = default(Zalsabex.Broker.Api.AudioInputMedia);
        }

        #endregion

        /// <summary>
        /// Reads property records from r starting at pos, leaving pos just after the terminating
        /// zero. When initial is true the fields are filled without a reset or an event. When it is
        /// false the update fully replaces the previous state and Changed fires.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (initial == false)
            {
                // WriteBarrier is called before any field is cleared or assigned.
                WriteBarrier(false);
                Reset();
            }

            int loc;
            // A flex-encoded index of 0 ends the loop, and any other index selects a mapping in
            // props. For example, if props[3].LocalId is 2, the bytes index 3, an optional
            // integer, then 0 set SampleRate and stop.
            while ((loc = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // The wire index goes straight into props, so an index at or past props.Length
                // throws IndexOutOfRangeException.
                var pm = props[loc];
                switch (pm.LocalId)
                {
                    case 1:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_format = RemotingUtils.ReadString(r, ref pos);
                        break;
                    case 2:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_samplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 3:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_bitspersample = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 4:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_channels = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 5:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_isdts = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 6:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_bitrate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 7:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_mqasamplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 8:
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_contentsource = (Zalsabex.Broker.Api.MediaSource?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 9:
                        // The cast throws InvalidCastException if the context returns a non-null
                        // object that is not an AudioInputMedia.
                        _backing__Eldelin_Broker_Api_SourceSignalPathElement_audioinputmedia = (Zalsabex.Broker.Api.AudioInputMedia)_cx.GetObject(r, ref pos);
                        break;
                    default:
                        // An unmapped LocalId is stepped over by the mapping's own Skip, so the
                        // records that follow are still read from the correct position.
                        pm.Skip(r, ref pos);
                        break;
                }
            }
            if (initial == false)
            {
                // Fired after the loop ends, so handlers see every field of the update, and each
                // handler is passed this proxy.
                FireEvent<Action<Zalsabex.Broker.Api.SourceSignalPathElement>>(_Eldelin_Broker_Api_SourceSignalPathElement_Changed_Event_, h => h(this));
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
                default:
                    // This type declares no events, so every id throws MissingEventException.
                    throw new MissingEventException("unknown event id: " + eid);
            }
        }

        #region events

        /// <summary>
        /// The Event instance is static, so all proxies of this class share it, and AddHandler and
        /// RemoveHandler receive it along with each handler.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.SourceSignalPathElement>> _Eldelin_Broker_Api_SourceSignalPathElement_Changed_Event_ = new Event<Action<Zalsabex.Broker.Api.SourceSignalPathElement>>();

        event Action<Zalsabex.Broker.Api.SourceSignalPathElement> Zalsabex.Broker.Api.SourceSignalPathElement.Changed
        {
            add { AddHandler(_Eldelin_Broker_Api_SourceSignalPathElement_Changed_Event_, value); }
            remove { RemoveHandler(_Eldelin_Broker_Api_SourceSignalPathElement_Changed_Event_, value); }
        }

        #endregion

        #region blocking properties

        string Zalsabex.Broker.Api.SourceSignalPathElement.Format
        {
            // Read is given a lambda that takes the instance to read from, so the field is looked
            // up on that argument and not on this.
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_format); }
        }

        int? Zalsabex.Broker.Api.SourceSignalPathElement.SampleRate
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_samplerate); }
        }

        int? Zalsabex.Broker.Api.SourceSignalPathElement.BitsPerSample
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_bitspersample); }
        }

        int? Zalsabex.Broker.Api.SourceSignalPathElement.Channels
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_channels); }
        }

        bool Zalsabex.Broker.Api.SourceSignalPathElement.IsDts
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_isdts); }
        }

        int? Zalsabex.Broker.Api.SourceSignalPathElement.BitRate
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_bitrate); }
        }

        int? Zalsabex.Broker.Api.SourceSignalPathElement.MQASampleRate
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_mqasamplerate); }
        }

        Zalsabex.Broker.Api.MediaSource? Zalsabex.Broker.Api.SourceSignalPathElement.ContentSource
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_contentsource); }
        }

        Zalsabex.Broker.Api.AudioInputMedia Zalsabex.Broker.Api.SourceSignalPathElement.AudioInputMedia
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SourceSignalPathElement_audioinputmedia); }
        }

        #endregion
    }
}
#pragma warning restore 162
#pragma warning restore 108
