/*
 * Holds a profile id, a swim media spec and an optional state message, and converts them to and
 * from a binary form. Both messages are encoded through PELRAVIAMessageHelper and written as byte
 * arrays after the profile id, and the reading constructor follows WriteTo's order.
 */
using System;
using System.IO;
using Base;
using IMessage = global::Messaging.IMessage;
using PELRAVIAMessageHelper = global::Messaging.PELRAVIAMessageHelper;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Transport;

public class SwimRecord
{
    public Sooid ProfileId { get; set; }

    public TransportDb.SwimMediaSpec SwimMediaSpec { get; set; }

    public IMessage State { get; set; }

    public SwimRecord(Sooid profileid, TransportDb.SwimMediaSpec spec, IMessage state)
    {
        ProfileId = profileid;
        SwimMediaSpec = spec;
        State = state;
    }

    public SwimRecord(byte[] r, ref int pos)
    {
        ProfileId = BinaryHelper.ReadSooid(r, ref pos);
        SwimMediaSpec = (TransportDb.SwimMediaSpec)PELRAVIAMessageHelper.DecodeBinaryMessage(BinaryHelper.ReadByteArray(r, ref pos));
        // State is optional: a null State is passed as a null array to WriteOptionalByteArray, and
        // on reading a null array leaves State null instead of being decoded.
        var stateBytes = BinaryHelper.ReadOptionalByteArray(r, ref pos);
        if (stateBytes != null)
        {
            State = PELRAVIAMessageHelper.DecodeBinaryMessage(stateBytes);
        }
    }

    public void WriteTo(Stream ms)
    {
        BinaryHelper.WriteSooid(ProfileId, ms);
        BinaryHelper.WriteByteArray(PELRAVIAMessageHelper.EncodeBinaryMessage(SwimMediaSpec), ms);
        BinaryHelper.WriteOptionalByteArray(State == null ? null : PELRAVIAMessageHelper.EncodeBinaryMessage(State), ms);
    }

    public ByteBuffer ToByteBuffer()
    {
        using (var tmp = new ByteBufferStream())
        {
            WriteTo(tmp);
            return tmp.Buffer.Retain();
        }
    }
}
