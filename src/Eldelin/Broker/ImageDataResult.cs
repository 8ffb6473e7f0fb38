/*
 * Carries the result of an image request: status, image record, cache age and etag, the bytes with
 * content type, and size and feature details.
 */
using Base;

namespace Eldelin.Broker
{
    public class ImageDataResult
    {
        public Base.Status Status;
        public Api.Image Image;

        public int? CacheMaxAge;
        public string ETag;

        public ByteBuffer Data;
        public string ContentType;

        public bool IsQuickAndDirty;
        public int? OriginalWidth;
        public int? OriginalHeight;
        public string Features;
    }
}
