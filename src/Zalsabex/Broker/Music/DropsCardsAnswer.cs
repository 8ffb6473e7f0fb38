using Base;
using Zalsabex.ServiceProxies.DropsDiscovery;

namespace Zalsabex.Broker.Music
{
    /// Which answer the popular-drops cards are judged by: the performer
    /// lookup's outcome and the cards' own result meet here.
    public static class DropsCardsAnswer
    {
        /// A failed lookup fails the answer (it must not read as "this artist
        /// has no drops"); a lookup without a performer id is an empty answer;
        /// otherwise the cards result as fetched.
        public static Result<PopularDropsResponse> From(
            Status lookup, bool hasPerformerId, Result<PopularDropsResponse> populars)
        {
            // Any lookup status other than Success or NotFound fails the answer, so a
            // lookup error is never shown as an empty cards list.
            // NotFound = the artist has no indexed name — "no drops" is the honest answer there
            if (lookup != Status.Success && lookup != Status.NotFound)
                return new Result<PopularDropsResponse>(lookup,
                    "the performer lookup failed");
            // Checked after the lookup status, so a failed lookup fails even without a performer
            // id.
            if (!hasPerformerId)
                return new Result<PopularDropsResponse>(new PopularDropsResponse());
            // Having a performer id but no cards result is treated as an error, not as no drops.
            if (populars == null)
                return new Result<PopularDropsResponse>(Status.UnexpectedError,
                    "popular-drops was not asked");
            return populars;
        }

        /// Successful cards become a failure carrying the feed's status when
        /// the feed was asked for and failed; otherwise the cards as they are.
        public static Result<PopularDropsResponse> FailedIfFeedFailed(
            Result<PopularDropsResponse> cards, Result<FeedResponse> feed)
        {
            // Failed cards keep their own status; a feed that was never asked (null) or that
            // succeeded leaves the cards as they are.
            if (!cards.IsSuccess || feed == null || feed.IsSuccess)
                return cards;
            return new Result<PopularDropsResponse>(feed.Status,
                "the feed could not be had");
        }
    }
}
