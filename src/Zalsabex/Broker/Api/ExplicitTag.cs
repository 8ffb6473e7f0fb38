/*
 * Tag with an item count, whose items are fetched as a Query through GetItems with criteria.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    [ByRef]
    public interface ExplicitTag : Tag, TagLite, TagBase, ExplicitTagLite
    {
        int ItemCount { get; }
        void GetItems(TagItemQueryCriteria criteria, ResultCallback<Query<TagItem>> cb_result);
    }
}
