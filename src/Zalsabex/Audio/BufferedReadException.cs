using System;

namespace Zalsabex.Audio
{
    /// <summary>
    /// Raised by a buffered signal's Read when its background reader failed; the reader's own
    /// exception is the InnerException.
    /// </summary>
    public class BufferedReadException : Exception
    {
        public BufferedReadException(Exception inner) : base("buffered read failed: " + inner.Message, inner)
        {
        }
    }
}
