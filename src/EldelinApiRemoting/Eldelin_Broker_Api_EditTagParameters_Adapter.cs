/*
 * Moves EditTagParameters across the remoting boundary as tagged fields closed by a zero tag.
 * Strings and booleans are encoded inline by RemotingUtils. Profile, Image and the smart and
 * explicit tag edit objects are nested, so they are read and written through the remoting context.
 * Serialize emits the properties in tag order 1 to 10, and each one only when it differs from null
 * or false.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_EditTagParameters_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditTagParameters_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(System.Int64 oid)
    {
        return new Zalsabex.Broker.Api.EditTagParameters();
    }

    /// <summary>
    /// Reads tag and value pairs until a zero tag. Each property is assigned only when its tag
    /// appears, so a property repeated in the stream ends with its last value and absent properties
    /// keep their prior value.
    /// </summary>
    public void Populate(PropertyMapping[] props, Object obj, System.Boolean initial, byte[] r, ref System.Int32 pos)
    {
        var q_ = (Zalsabex.Broker.Api.EditTagParameters)obj;
        int i_;

        while ((i_ = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p_ = props[i_];
            switch(p_.LocalId)
            {
                case  1:
                    q_.Name = RemotingUtils.ReadString(r, ref pos);
                    break;
                case  2:
                    q_.AllowDuplicateName = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case  3:
                    q_.ClearProfile = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case  4:
                    q_.Profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
                    break;
                case  5:
                    q_.ClearDescription = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case  6:
                    q_.Description = RemotingUtils.ReadString(r, ref pos);
                    break;
                case  7:
                    q_.ClearImage = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case  8:
                    q_.Image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                    break;
                case  9:
                    q_.EditSmartTag = (Zalsabex.Broker.Api.EditSmartTagParameters)_cx.GetObject(r, ref pos);
                    break;
                case  10:
                    q_.EditExplicitTag = (Zalsabex.Broker.Api.EditExplicitTagParameters)_cx.GetObject(r, ref pos);
                    break;

                // Tags whose LocalId has no case here are passed to the mapping's Skip, so the
                // position lands on the next tag.
                default:
                    p_.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var q_ = (Zalsabex.Broker.Api.EditTagParameters)obj;
        if (q_.Name != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(q_.Name, stream);
        }


        // False flags are left out, so the reader sees false only through absence. A true Clear
        // flag and a non-null value for the same item can both be written, and Populate assigns
        // both.
        if (q_.AllowDuplicateName != false)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(q_.AllowDuplicateName, stream);
        }


        if (q_.ClearProfile != false)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(q_.ClearProfile, stream);
        }


        if (q_.Profile != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(q_.Profile, stream, false);
        }


        if (q_.ClearDescription != false)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(q_.ClearDescription, stream);
        }


        if (q_.Description != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(q_.Description, stream);
        }


        if (q_.ClearImage != false)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(q_.ClearImage, stream);
        }


        if (q_.Image != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(q_.Image, stream, false);
        }


        if (q_.EditSmartTag != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(q_.EditSmartTag, stream, false);
        }


        if (q_.EditExplicitTag != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(q_.EditExplicitTag, stream, false);
        }


        // The zero tag ends the object. Without it, Populate on the other side would keep reading
        // tags from whatever bytes follow.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind are no-ops for this type.
    /// </summary>
    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    /// <summary>
    /// No remote methods exist on this type, so Call always reports NotSupported through the
    /// callback.
    /// </summary>
    public void Call(Object obj, System.Int32 methodid, byte[] args, ref System.Int32 pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }

}
