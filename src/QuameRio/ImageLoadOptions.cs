using System;

namespace QuameRio
{
    public sealed class ImageLoadOptions
    {
        public static readonly ImageLoadOptions Default = new ImageLoadOptions();
        /// <summary>
        /// Options are part of the pending-load key. Any new property that changes the loaded
        /// result must be added to both Equals and GetHashCode.
        /// </summary>
        public override bool Equals(object o)
        {
            return o is ImageLoadOptions other &&
                   other.EnableQuickAndDirtyLoad == EnableQuickAndDirtyLoad &&
                   other.BodyIdleTimeoutMs == BodyIdleTimeoutMs;
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(EnableQuickAndDirtyLoad, BodyIdleTimeoutMs);
        }
        // If you want a thumbnail quickly, allow the load to return an image which might be wrong, but we'll be back soon
        public bool EnableQuickAndDirtyLoad { get; set; }
        public int BodyIdleTimeoutMs { get; set; }
    }
}
