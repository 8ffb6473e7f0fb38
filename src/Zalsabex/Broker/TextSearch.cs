/*
 * Scores each node against a parsed text query and returns a result for every node that scores
 * above zero, in the nodes' original order, with the context and score attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Zalsabex.Broker;
using Eldelin.Broker;

namespace Zalsabex.Broker
{
    public static class TextSearch<NODETYPE, CONTEXTTYPE> where NODETYPE : class, ITextSearchNode<CONTEXTTYPE>
    {
        public static bool __debug = false;

        public static ICollection<TextSearchResult<NODETYPE, CONTEXTTYPE>> Search(IEnumerable<NODETYPE> nodes, 
                                                                                 CONTEXTTYPE context,
                                                                                 string query)
        {
            var rv_empty = new TextSearchResult<NODETYPE, CONTEXTTYPE>[] { };

            // Blank queries, and queries that parse to nothing, return an empty array without
            // scoring any node.
            if (string.IsNullOrWhiteSpace(query))
                return rv_empty;

            var tquery = new TextQuery(query, false);

            if (tquery.IsEmpty)
                return rv_empty;

            var rv = nodes.Select(node => new { node, score = node.Score(context, tquery) }).Where(t => t.score > 0.0).Select(t => new TextSearchResult<NODETYPE, CONTEXTTYPE>(t.node, context, t.score)).ToList();

            // The __debug flag only adds a log line with the result count.
            if (__debug)
                Eldelin.Debug.WriteDebug(String.Format("TextSearch: returning {0} results", rv.Count));

            return rv;
        }
    }
}
