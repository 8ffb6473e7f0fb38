/*
 * Mirrors a remote Part object on the client. Populate decodes a stream of numbered property
 * values into private backing fields, and the explicit Part interface getters hand those fields
 * out through the base class's Read. The proxy is identified by the remoting context and object id
 * given at construction, which the IReferenceTypeProxy members expose. A non-initial Populate
 * calls WriteBarrier and then clears every backing field before decoding, so each update replaces
 * the whole state. Warning CS0108, about members hiding inherited ones, is switched off for the
 * file.
 */
#pragma warning disable 108
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_Part_Proxy : SharedObject<Eldelin_Broker_Api_Part_Proxy, Zalsabex.Broker.RemotingThread>,
                               IReferenceTypeProxy,
                               Zalsabex.Broker.Api.Part
{
    private readonly IRemotingContext _cx;
    private readonly long  _oid;
        
    /// <summary>
    /// Backing fields hold the last decoded values; they are assigned only in Reset and Populate
    /// and are read through Read.
    /// </summary>
    private long _backing__Eldelin_Broker_Api_Part_partid;
    private Zalsabex.Broker.Api.Section _backing__Eldelin_Broker_Api_Part_section;
    private int _backing__Eldelin_Broker_Api_Part_sequencenumber;
    private string _backing__Eldelin_Broker_Api_Part_title;
    private bool _backing__Eldelin_Broker_Api_Part_isalternate;
    private string _backing__Eldelin_Broker_Api_Part_firstline;
    private string _backing__Eldelin_Broker_Api_Part_role;
    private int? _backing__Eldelin_Broker_Api_Part_importance;
    

    internal Eldelin_Broker_Api_Part_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_Part_Proxy Copy()
    {
        // MemberwiseClone makes a shallow copy, so the copy refers to the same context, object id
        // and Section proxy as this one.
        var n = (Eldelin_Broker_Api_Part_Proxy)MemberwiseClone();
        return n;
    }

    IRemotingContext IReferenceTypeProxy.Context => _cx;
    long IReferenceTypeProxy.ObjectId => _oid;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Part_partid = 0;
        _backing__Eldelin_Broker_Api_Part_section = null;
        _backing__Eldelin_Broker_Api_Part_sequencenumber = 0;
        _backing__Eldelin_Broker_Api_Part_title = null;
        _backing__Eldelin_Broker_Api_Part_isalternate = false;
        _backing__Eldelin_Broker_Api_Part_firstline = null;
        _backing__Eldelin_Broker_Api_Part_role = null;
        _backing__Eldelin_Broker_Api_Part_importance = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if ( ! initial )
        {
            WriteBarrier();
            // Clearing before decoding means a property missing from this update reads as its
            // default. For example, an update carrying only Title leaves PartId at 0 and Section
            // at null.
            Reset();
        }

        int f;
        // Each property is prefixed by a flex-encoded index into props, and index 0 ends the list.
        // An index outside props throws IndexOutOfRangeException.
        while ( (f = RemotingUtils.ReadFlexInt(r, ref pos)) != 0 )
        {
            var p = props[f];
            // Dispatches on the mapping's LocalId, not on the wire index, so the sender's
            // numbering can differ from the cases below.
            switch ( p.LocalId )
            {
                case 1:
                    _backing__Eldelin_Broker_Api_Part_partid = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 2:
                    // The value is resolved through the context to an object, and the cast throws
                    // InvalidCastException if that object is not a Section.
                    _backing__Eldelin_Broker_Api_Part_section = (Zalsabex.Broker.Api.Section)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_Part_sequencenumber = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_Part_title = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Part_isalternate = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_Part_firstline = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_Part_role = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_Part_importance = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                default:
                    // Unknown properties are skipped by their mapping, so pos stays aligned for
                    // the next index.
                    p.Skip(r, ref pos);
                    break;
            }
        }

        if ( !initial )
        {
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch ( eid )
        {
            default:
                // Part declares no events, so every event id is rejected.
                throw new MissingEventException("unknown event id: "+eid);
        }
    }


    long Zalsabex.Broker.Api.Part.PartId
    {
        get
        {
            // Getters are explicit interface members, reachable only through a Part reference.
            // Each reads its field through Read, with this proxy type as src.
            return Read(src => src._backing__Eldelin_Broker_Api_Part_partid);
        }
    }

    Zalsabex.Broker.Api.Section Zalsabex.Broker.Api.Part.Section
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_section);
        }
    }

    int Zalsabex.Broker.Api.Part.SequenceNumber
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_sequencenumber);
        }
    }

    string Zalsabex.Broker.Api.Part.Title
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_title);
        }
    }

    bool Zalsabex.Broker.Api.Part.IsAlternate
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_isalternate);
        }
    }

    string Zalsabex.Broker.Api.Part.FirstLine
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_firstline);
        }
    }

    string Zalsabex.Broker.Api.Part.Role
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_role);
        }
    }

    int? Zalsabex.Broker.Api.Part.Importance
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Part_importance);
        }
    }
    

}
