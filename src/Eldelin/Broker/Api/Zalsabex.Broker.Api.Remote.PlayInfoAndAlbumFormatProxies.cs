/*
 * Two client-side proxy classes keep local copies of a remote object's property values and expose
 * them through the PlayInfo and AlbumFormat interfaces. Each proxy stores the remoting context and
 * object id it was built with and returns them through IReferenceTypeProxy. Populate decodes a
 * byte buffer made of property ids, each followed by its value, until it reads a zero id. The
 * PropertyMapping array turns each wire id into a local id that picks the field to fill. Getters
 * return the fields through the SharedObject Read method, and NotifyEvent rejects every event id.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
    using global::System;
    using global::System.Security.Principal;
    using global::System.Collections.Generic;
    using Zalsabex.Broker.Remoting;
    using Eldelin.Concurrency;
    using Zalsabex.Broker.Api;

    /// <summary>
    /// Proxy for PlayInfo holding the last played time and play count as Populate last decoded
    /// them.
    /// </summary>
    public class Eldelin_Broker_Api_PlayInfo_Proxy : SharedObject<Eldelin_Broker_Api_PlayInfo_Proxy, RemotingThread>, IReferenceTypeProxy, PlayInfo
    {
        
        /// <summary>
        /// Context and object id are set once in the constructor and never changed, so copies made
        /// by Copy keep the same identity.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        
        internal Eldelin_Broker_Api_PlayInfo_Proxy(IRemotingContext cx, long oid)
        {
            this._cx = cx;
            this._oid = oid;
        }
        
        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares the context reference and object
        /// id, and its value-type fields are copied.
        /// </summary>
        protected override Eldelin_Broker_Api_PlayInfo_Proxy Copy()
        {
          Eldelin_Broker_Api_PlayInfo_Proxy local = (Eldelin_Broker_Api_PlayInfo_Proxy)this.MemberwiseClone();
          return local;
        }
        
        IRemotingContext IReferenceTypeProxy.Context
        {
            get
            {
                return this._cx;
            }
        }
        
        long IReferenceTypeProxy.ObjectId
        {
            get
            {
                return this._oid;
            }
        }

        /// <summary>
        /// Stays null until Populate reads local id 1, and goes back to null on every non-initial
        /// Populate that does not send it.
        /// </summary>
        private DateTime? _backing__Eldelin_Broker_Api_PlayInfo_lastplayedtime;

        /// <summary>
        /// Defaults to zero under the same rule, with local id 2.
        /// </summary>
        private int _backing__Eldelin_Broker_Api_PlayInfo_playcount;

        /// <summary>
        /// Puts every backing field back to its default, so a later update is not mixed with values
        /// left from an earlier one.
        /// </summary>
        internal void Reset()
        {
            this._backing__Eldelin_Broker_Api_PlayInfo_lastplayedtime = null;
            this._backing__Eldelin_Broker_Api_PlayInfo_playcount = 0;
        }
        
        /// <summary>
        /// Fills fields from r starting at pos and leaves pos just past the terminating zero id. If
        /// initial is false, the fields are cleared first, so the buffer must hold the full set of
        /// values. Example: wire ids 4 then 0, where props[4].LocalId is 2 and 4 is followed by the
        /// value 7, give PlayCount 7 and LastPlayedTime null.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (! initial)
            {
                // WriteBarrier is called before Reset and before any field is written, so it comes
                // ahead of every change this update makes.
                this.WriteBarrier(false);
                this.Reset();
            }

            int lpid;

            // A zero id ends the property list, so zero can never stand for a property here.
            while ((lpid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // The wire id indexes props directly. An id at or past props.Length throws
                // IndexOutOfRangeException.
                PropertyMapping prop = props[lpid];

                switch (prop.LocalId)
                {
                    case 1:
                        this._backing__Eldelin_Broker_Api_PlayInfo_lastplayedtime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                        break;
                    case 2:
                        this._backing__Eldelin_Broker_Api_PlayInfo_playcount = RemotingUtils.ReadInteger(r, ref pos);
                        break;                                            
                    default:
                        // Local ids this proxy does not store are passed to the mapping's Skip
                        // with the same pos. That way the next read starts at the following id
                        // rather than partway through a value.
                        prop.Skip(r, ref pos);
                        break;
                }
            }

            if (! initial)
            {
            }
        }
        
        /// <summary>
        /// PlayInfo declares no events here, so every event id, zero included, throws
        /// MissingEventException naming that id.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
                default: throw new MissingEventException("unknown event id: " + eid);
            }
        }

        DateTime? PlayInfo.LastPlayedTime
        {
            // The value is read through Read, which passes the lambda an instance of this proxy
            // type; it is not read straight from this.
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_PlayInfo_lastplayedtime); }
        }

        int PlayInfo.PlayCount
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_PlayInfo_playcount); }
        }

    }

    /// <summary>
    /// Proxy for AlbumFormat built on the same pattern as the PlayInfo proxy, with ten properties
    /// under local ids 1 to 10.
    /// </summary>
    public class Eldelin_Broker_Api_AlbumFormat_Proxy : SharedObject<Eldelin_Broker_Api_AlbumFormat_Proxy, RemotingThread>, IReferenceTypeProxy, AlbumFormat
    {
        
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        
        internal Eldelin_Broker_Api_AlbumFormat_Proxy(IRemotingContext cx, long oid)
        {
            this._cx = cx;
            this._oid = oid;
        }
        
        protected override Eldelin_Broker_Api_AlbumFormat_Proxy Copy()
        {
          Eldelin_Broker_Api_AlbumFormat_Proxy local = (Eldelin_Broker_Api_AlbumFormat_Proxy)this.MemberwiseClone();
          return local;
        }
        
        IRemotingContext IReferenceTypeProxy.Context
        {
            get
            {
                return this._cx;
            }
        }
        
        long IReferenceTypeProxy.ObjectId
        {
            get
            {
                return this._oid;
            }
        }

        /// <summary>
        /// The two flags reset to false. Every other property resets to null, so null means the
        /// last update did not send a value.
        /// </summary>
        private bool _backing__Eldelin_Broker_Api_AlbumFormat_ismixed;

        private bool _backing__Eldelin_Broker_Api_AlbumFormat_isstreaming;

        /// <summary>
        /// Filled by casting an optional integer, so any number sent becomes a FileFormat even if
        /// the enum defines no member with that value.
        /// </summary>
        private FileFormat? _backing__Eldelin_Broker_Api_AlbumFormat_format;

        private int? _backing__Eldelin_Broker_Api_AlbumFormat_samplerate;

        private int? _backing__Eldelin_Broker_Api_AlbumFormat_bitspersample;

        private int? _backing__Eldelin_Broker_Api_AlbumFormat_channels;

        private int? _backing__Eldelin_Broker_Api_AlbumFormat_mqasamplerate;

        private int? _backing__Eldelin_Broker_Api_AlbumFormat_lossybitrate;

        private string _backing__Eldelin_Broker_Api_AlbumFormat_channellayout;

        private string _backing__Eldelin_Broker_Api_AlbumFormat_formatstring;        

        /// <summary>
        /// Clears all ten backing fields, so after a non-initial Populate only the properties that
        /// appear in the buffer have values.
        /// </summary>
        internal void Reset()
        {
            this._backing__Eldelin_Broker_Api_AlbumFormat_ismixed = false;
            this._backing__Eldelin_Broker_Api_AlbumFormat_isstreaming = false;
            this._backing__Eldelin_Broker_Api_AlbumFormat_format = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_samplerate = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_bitspersample = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_channels = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_mqasamplerate = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_lossybitrate = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_channellayout = null;
            this._backing__Eldelin_Broker_Api_AlbumFormat_formatstring = null;
        }
        
        /// <summary>
        /// Same decoding loop as PlayInfo. Example: a buffer whose ids map to local ids 4 and 6,
        /// with values 44100 and 2, then a zero id, sets SampleRate 44100 and Channels 2, and
        /// leaves the rest false or null.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (! initial)
            {
                this.WriteBarrier(false);
                this.Reset();
            }

            int lpid;

            while ((lpid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                PropertyMapping prop = props[lpid];

                switch (prop.LocalId)
                {
                    case 1:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_ismixed = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 2:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_isstreaming = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 3:
                        // A null optional integer stays null through the cast to FileFormat?; it
                        // is not turned into a default enum member.
                        this._backing__Eldelin_Broker_Api_AlbumFormat_format = ((FileFormat?)RemotingUtils.ReadOptionalInteger(r, ref pos));
                        break;
                    case 4:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_samplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 5:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_bitspersample = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 6:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_channels = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 7:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_mqasamplerate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 8:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_lossybitrate = RemotingUtils.ReadOptionalInteger(r, ref pos);
                        break;
                    case 9:
                        // Both string properties come from ReadString, and Reset sets them back to
                        // null.
                        this._backing__Eldelin_Broker_Api_AlbumFormat_channellayout = RemotingUtils.ReadString(r, ref pos);
                        break;
                    case 10:
                        this._backing__Eldelin_Broker_Api_AlbumFormat_formatstring = RemotingUtils.ReadString(r, ref pos);
                        break;                                            
                    default:
                        prop.Skip(r, ref pos);
                        break;
                }
            }

            if (! initial)
            {
            }
        }
        
        /// <summary>
        /// AlbumFormat likewise handles no events, so any event id throws.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
                default: throw new MissingEventException("unknown event id: " + eid);
            }
        }

        /// <summary>
        /// Every getter below reads its own backing field through Read, so each one returns
        /// whatever the last Populate stored or Reset cleared.
        /// </summary>
        bool AlbumFormat.IsMixed
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_ismixed); }
        }

        bool AlbumFormat.IsStreaming
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_isstreaming); }
        }

        FileFormat? AlbumFormat.Format
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_format); }
        }

        int? AlbumFormat.SampleRate
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_samplerate); }
        }

        int? AlbumFormat.BitsPerSample
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_bitspersample); }
        }

        int? AlbumFormat.Channels
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_channels); }
        }

        int? AlbumFormat.MQASampleRate
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_mqasamplerate); }
        }

        int? AlbumFormat.LossyBitRate
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_lossybitrate); }
        }

        string AlbumFormat.ChannelLayout
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_channellayout); }
        }

        string AlbumFormat.FormatString
        {
            get { return this.Read(sop => sop._backing__Eldelin_Broker_Api_AlbumFormat_formatstring); }
        }

    }
}
