using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    /// <summary>
    /// Enumerates the size of an image.
    ///
    /// Note that dimensions of the image may not correspond exactly with these enumerations. For example, the 
    /// user may request a size of ImageSize::Medium, but it's possible the actual images used to generate the 
    /// are 250x200, meaning the actual image delivered is larger than the name indicates.
    /// 
    /// Image size depends on the aspect (VERTICAL/SQUARE/HORIZONTAL).
    /// </summary>
    public enum ImageSize
    {
        /// <summary>
        /// Nominal sizes only; the delivered image can be larger than its name suggests and depends
        /// on the aspect.
        /// </summary>
        Small       = 0,
        Medium      = 1,
        Large       = 2,
    }
}
