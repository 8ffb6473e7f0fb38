using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// A dynamic element (image, label, button etc) that can appear in the instrumentation of an album.
    /// </summary>
    [ByVal]
    public sealed class InstrumentationElement
    {
        /// <summary>
        /// Type decides how Name and Count are to be read.
        /// </summary>
        public InstrumentationElementType Type { get; set; }

        public string Name { get; set; }


        /// <summary>
        /// True when the element was entered by hand rather than taken from metadata.
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// The number of times this specific instrument is used in this recording.  Used for enums such as Instrumentation.Primary.
        /// Will not be present for instruments such as tertiary.
        /// </summary>
        public int? Count { get; set; }
    }
}
