using System.IO;

namespace PELRAVIA
{
    /// <summary>
    /// The stream that binary PELRAVIA messages are read from; PELRAVIAMessageDecoder reads each
    /// message through it.
    /// </summary>
    public class BinaryReader
    {
        public BinaryReader(Stream stream)
        {
            BaseStream = stream;
        }

        public BinaryReader(byte[] data) : this(new MemoryStream(data, false))
        {
        }

        public Stream BaseStream { get; private set; }
    }
}
