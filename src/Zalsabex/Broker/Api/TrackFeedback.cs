/*
 * Feedback states: Unmarked, ThumbsUp or ThumbsDown.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    public enum TrackFeedback
    {
        Unmarked,
        ThumbsUp,
        ThumbsDown
    }
}
