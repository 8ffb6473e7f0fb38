using System.IO;

namespace Zalsabex.Storage
{
    /// <summary>
    /// A backpatched transfer stream was written and then patched at earlier offsets, so it is
    /// only complete once the sender is done: it is read again from position zero to the end.
    /// </summary>
    internal static class Backpatch
    {
        public static void Reassemble(Stream src, Stream dest)
        {
            src.Position = 0;
            src.CopyTo(dest);
        }
    }
}
