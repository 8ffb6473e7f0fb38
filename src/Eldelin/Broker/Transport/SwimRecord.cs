/*
 * Pairs a profile with a swim media spec and an optional state message, storing both messages as
 * PELRAVIA binary blobs inside a BinaryHelper layout. The reading constructor and WriteTo share
 * the same field order.
 */
using System;
using System.IO;
using Base;
using Messaging;

namespace Eldelin.Broker.Transport;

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
        // The spec blob is decoded as a generic message and then cast, so a blob holding any other
        // message type throws InvalidCastException here.
        SwimMediaSpec = (TransportDb.SwimMediaSpec)Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(BinaryHelper.ReadByteArray(r, ref pos));

        var state = BinaryHelper.ReadOptionalByteArray(r, ref pos);
        if (state != null)
            State = Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(state);
    }

    public void WriteTo(Stream ms)
    {
        BinaryHelper.WriteSooid(ProfileId, ms);
        BinaryHelper.WriteByteArray(Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(SwimMediaSpec), ms);
        // A null State is written as an absent optional array and is read back as null.
        BinaryHelper.WriteOptionalByteArray(State == null ? null : Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(State), ms);
    }

    public ByteBuffer ToByteBuffer()
    {
        using (var stream = new ByteBufferStream()) {
            WriteTo(stream);
            return stream.Buffer.Retain();
        }
    }
}
