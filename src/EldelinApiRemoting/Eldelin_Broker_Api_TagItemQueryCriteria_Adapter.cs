/*
 * Reads and writes TagItemQueryCriteria for remoting as tagged fields ended by a zero tag. Strings
 * go inline, and Ordering is a nested object handled by the remoting context. LanguagePreferences
 * is a string list whose count and items are wrapped in a length prefix.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_TagItemQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TagItemQueryCriteria_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.TagItemQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.TagItemQueryCriteria)obj;
        int i_;

        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.UiLanguage = RemotingUtils.ReadString(r, ref pos);
                    break;
                case  2:
                    // Discards the length prefix that BeginLengthPrefix and EndLengthPrefix put
                    // before the list, then reads the element count.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int xlen0 = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is clamped to the bytes left in r. For example, a count of
                    // 1,000,000 with 40 bytes remaining preallocates 40 slots, and a negative
                    // count gives 0 so the loop below never runs.
                    q_.LanguagePreferences = new System.Collections.Generic.List<System.String>(Math.Max(0, Math.Min(xlen0, r.Length - pos)));
                    // A new list is built for each occurrence of tag 2, so if the tag appears
                    // twice the later list replaces the earlier one.
                    for (int i = 0; i < xlen0; i++)
                    {
                        string q = RemotingUtils.ReadString(r, ref pos);
                        // Items are appended in the order they were written.
                        q_.LanguagePreferences.Add(q);
                    }

                    break;
                case  3:
                    q_.Ordering = (Zalsabex.Broker.Api.TagItemQueryOrdering)_cx.GetObject(r, ref pos);
                    break;
                case  4:
                    q_.TextFilter = RemotingUtils.ReadString(r, ref pos);
                    break;

                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.TagItemQueryCriteria)obj;
        if (q_.UiLanguage != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(q_.UiLanguage, stream);
        }


        if (q_.LanguagePreferences != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            // BeginLengthPrefix returns a marker that EndLengthPrefix needs after the items are
            // written. The two calls must therefore bracket the count and every string.
            int w_ = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(q_.LanguagePreferences.Count, stream);
            foreach(string w in q_.LanguagePreferences)
            {
                RemotingUtils.WriteString(w, stream);
            }

            RemotingUtils.EndLengthPrefix(stream, w_);
        }


        if (q_.Ordering != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(q_.Ordering, stream, false);
        }


        if (q_.TextFilter != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(q_.TextFilter, stream);
        }


        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    public void Call(Object obj, System.Int32 methodid, byte[] args, ref System.Int32 pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }

}
