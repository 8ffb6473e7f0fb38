using System.IO;

namespace Messaging
{
    /// <summary>
    /// Writes messages one after another to a stream: each as its length (7-bit encoded) followed
    /// by the bytes of PELRAVIAMessageHelper.EncodeBinaryMessage, so a PELRAVIAMessageDecoder on
    /// the other end finds where each one ends.
    /// </summary>
    public class PELRAVIAMessageEncoder
    {
        readonly PELRAVIA.BinaryWriter _writer;

        public PELRAVIAMessageEncoder(PELRAVIA.BinaryWriter writer)
        {
            _writer = writer;
        }

        public void EncodeMessage(IMessage m)
        {
            var data = PELRAVIAMessageHelper.EncodeBinaryMessage(m);
            var s = _writer.BaseStream;
            new BinaryWriter(s).Write7BitEncodedInt(data.Length);
            s.Write(data, 0, data.Length);
            s.Flush();
        }
    }

    /// <summary>
    /// Reads the messages a PELRAVIAMessageEncoder wrote, one a call; null at the end of the stream.
    /// </summary>
    public class PELRAVIAMessageDecoder
    {
        readonly PELRAVIA.BinaryReader _reader;

        public PELRAVIAMessageDecoder(PELRAVIA.BinaryReader reader)
        {
            _reader = reader;
        }

        public IMessage DecodeMessage()
        {
            var s = _reader.BaseStream;
            int length;
            try
            {
                length = new BinaryReader(s).Read7BitEncodedInt();
            }
            catch (EndOfStreamException)
            {
                return null;
            }
            var data = new byte[length];
            s.ReadExactly(data, 0, length);
            return PELRAVIAMessageHelper.DecodeBinaryMessage(data);
        }
    }
}
