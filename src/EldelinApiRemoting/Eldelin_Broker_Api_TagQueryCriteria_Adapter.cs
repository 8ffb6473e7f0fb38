/*
 * Converts TagQueryCriteria to and from the keyed remoting format, where each present property is
 * a key followed by its value and a zero key ends the record. It carries two strings, a nested
 * ordering object sent through the remoting context, a list of Sooid values and a nullable
 * boolean. The list is wrapped in a length-prefixed block that holds a count and then the ids.
 * Populate resolves keys through props and skips unknown local ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_TagQueryCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TagQueryCriteria_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new TagQueryCriteria();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var criteria = (TagQueryCriteria)obj;
        int key;

        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var mapping = props[key];

            switch (mapping.LocalId)
            {
                case 1:
                    criteria.UiLanguage = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2:
                    criteria.Ordering = (TagQueryOrdering)_cx.GetObject(r, ref pos);
                    break;
                case 3:
                    criteria.TextFilter = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4:
                    // The leading integer is discarded so that pos reaches the count. It fills the
                    // slot that Serialize reserves with BeginLengthPrefix.
                    RemotingUtils.ReadInteger(r, ref pos);
                    var count = RemotingUtils.ReadInteger(r, ref pos);
                    // Each decode replaces the list with a new one sized to the count, so a count
                    // of 0 gives an empty list rather than null.
                    criteria.RequireProfiles = new List<Sooid>(count);
                    for (var i = 0; i < count; i++)
                    {
                        var profileId = RemotingUtils.ReadSooid(r, ref pos);
                        criteria.RequireProfiles.Add(profileId);
                    }
                    break;
                case 5:
                    criteria.IncludeTagsWithNoProfile = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                default:
                    mapping.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var criteria = (TagQueryCriteria)obj;

        if (criteria.UiLanguage != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(criteria.UiLanguage, stream);
        }
        if (criteria.Ordering != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(criteria.Ordering, stream, false);
        }
        if (criteria.TextFilter != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(criteria.TextFilter, stream);
        }
        if (criteria.RequireProfiles != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            // For two profile ids, the block holds the count 2 followed by both ids, and
            // EndLengthPrefix closes it after the second id.
            var lengthPosition = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(criteria.RequireProfiles.Count, stream);
            foreach (var profileId in criteria.RequireProfiles)
            {
                RemotingUtils.WriteSooid(profileId, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, lengthPosition);
        }
        // A null value is never written, so the receiver keeps its existing value. Only true or
        // false cross the wire.
        if (criteria.IncludeTagsWithNoProfile.HasValue)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalBoolean(criteria.IncludeTagsWithNoProfile, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Result<byte[]>)Status.NotSupported);
    }
}
