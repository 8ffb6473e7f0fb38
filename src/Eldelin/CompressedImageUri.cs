using System.Text;

namespace Eldelin
{
    /// <summary>
    /// An image's remote URI kept as UTF-8 bytes, half the memory of the string for the ASCII URIs
    /// images have; ToString gives the URI back (null for null).
    /// </summary>
    public sealed class CompressedImageUri
    {
        readonly byte[] _utf8;

        public CompressedImageUri(string uri)
        {
            _utf8 = uri == null ? null : Encoding.UTF8.GetBytes(uri);
        }

        public override string ToString()
        {
            return _utf8 == null ? null : Encoding.UTF8.GetString(_utf8);
        }
    }
}
