using System.IO;

namespace PELRAVIA
{
    /// <summary>
    /// The stream that binary PELRAVIA messages are written to; PELRAVIAMessageEncoder writes
    /// each message through it.
    /// </summary>
    public class BinaryWriter
    {
        public BinaryWriter(Stream stream)
        {
            BaseStream = stream;
        }

        public Stream BaseStream { get; private set; }
    }
}
