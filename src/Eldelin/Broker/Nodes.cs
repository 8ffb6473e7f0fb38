/*
 * Declares text-search contracts: nodes score a query in two ways, and results pair a score with a
 * node.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker
{
    public interface ITextSearchNode<CONTEXT>
    {
        double Score(CONTEXT context, TextQuery query);
        double InstantScore(CONTEXT context, TextQuery query);
    }

    public interface ITextSearchResult
    {
        double Score { get; }
        object Node { get; }
    }
}
