/*
 * Validates search terms by handing them to the shared QueryValidator.
 */
using Zalsabex.Search.Utils;

namespace Zalsabex.Client
{
    public class SearchUtils
    {
        public bool method_is_valid_search_query(string terms, string source)
        {
            return QueryValidator.IsValidQuery(terms);
        }
    }
}
