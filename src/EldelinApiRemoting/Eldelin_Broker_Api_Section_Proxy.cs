/*
 * Client-side mirror of a remote Section object, built the same way as the Part proxy. Populate
 * fills private backing fields from numbered property values, and the explicit Section interface
 * getters return them through Read. A non-initial Populate runs WriteBarrier and Reset first, so
 * fields not present in that update go back to their defaults. CS0108 warnings about hidden
 * inherited members are disabled for the file.
 */
#pragma warning disable 108
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public class Eldelin_Broker_Api_Section_Proxy : SharedObject<Eldelin_Broker_Api_Section_Proxy, Zalsabex.Broker.RemotingThread>,
                               IReferenceTypeProxy,
                               Zalsabex.Broker.Api.Section
{
    private readonly IRemotingContext _cx;
    private readonly long  _oid;
        
    /// <summary>
    /// Unlike the Part proxy, SequenceNumber is nullable here and is reset to null instead of 0.
    /// </summary>
    private long _backing__Eldelin_Broker_Api_Section_sectionid;
    private int? _backing__Eldelin_Broker_Api_Section_sequencenumber;
    private string _backing__Eldelin_Broker_Api_Section_title;
    private string _backing__Eldelin_Broker_Api_Section_firstline;
    private string _backing__Eldelin_Broker_Api_Section_role;
    private int? _backing__Eldelin_Broker_Api_Section_importance;
    

    internal Eldelin_Broker_Api_Section_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_Section_Proxy Copy()
    {
        // Shallow copy: the context and object id are shared with the original.
        var n = (Eldelin_Broker_Api_Section_Proxy)MemberwiseClone();
        return n;
    }

    IRemotingContext IReferenceTypeProxy.Context => _cx;
    long IReferenceTypeProxy.ObjectId => _oid;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Section_sectionid = 0;
        _backing__Eldelin_Broker_Api_Section_sequencenumber = null;
        _backing__Eldelin_Broker_Api_Section_title = null;
        _backing__Eldelin_Broker_Api_Section_firstline = null;
        _backing__Eldelin_Broker_Api_Section_role = null;
        _backing__Eldelin_Broker_Api_Section_importance = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if ( ! initial )
        {
            WriteBarrier();
            // For example, an update that carries only Role leaves SectionId at 0 and Title at
            // null afterwards.
            Reset();
        }

        int f;
        // Reads flex-encoded property indexes until a 0 terminator, using each one as an index
        // into props.
        while ( (f = RemotingUtils.ReadFlexInt(r, ref pos)) != 0 )
        {
            var p = props[f];
            // LocalIds 1 to 6 are decoded into backing fields; any other LocalId is skipped by its
            // mapping, so later values stay aligned.
            switch ( p.LocalId )
            {
                case 1:
                    _backing__Eldelin_Broker_Api_Section_sectionid = RemotingUtils.ReadLong(r, ref pos);
                    break;
                case 2:
                    // Uses the optional-integer reader, so the value can be null, matching the
                    // nullable property.
                    _backing__Eldelin_Broker_Api_Section_sequencenumber = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_Section_title = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_Section_firstline = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Section_role = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_Section_importance = RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                default:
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
                // Section has no events, so any event id sent to it throws.
                throw new MissingEventException("unknown event id: "+eid);
        }
    }


    long Zalsabex.Broker.Api.Section.SectionId
    {
        get
        {
            // Explicit interface getters: each returns its backing field through Read, with src
            // typed as this proxy.
            return Read(src => src._backing__Eldelin_Broker_Api_Section_sectionid);
        }
    }

    int? Zalsabex.Broker.Api.Section.SequenceNumber
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Section_sequencenumber);
        }
    }

    string Zalsabex.Broker.Api.Section.Title
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Section_title);
        }
    }

    string Zalsabex.Broker.Api.Section.FirstLine
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Section_firstline);
        }
    }

    string Zalsabex.Broker.Api.Section.Role
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Section_role);
        }
    }

    int? Zalsabex.Broker.Api.Section.Importance
    {
        get
        {
            return Read(src => src._backing__Eldelin_Broker_Api_Section_importance);
        }
    }
    

}
