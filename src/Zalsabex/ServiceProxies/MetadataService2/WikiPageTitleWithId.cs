/*
 * Pairs a page title with an object identifier for MessagePack serialization.
 */
namespace Zalsabex.ServiceProxies.MetadataService2
{
    using MessagePack;
    /// <summary>
    /// Field names become the serialized map keys, so renaming one changes the wire format.
    /// </summary>
    [MessagePackObject(true)]
    public class WikiPageTitleWithId
    {
        public string pageTitle;
        public string objectId;
    }
}
