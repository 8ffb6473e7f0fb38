/*
 * Carries the message and optional exception of a failed playback.
 */
using System;

namespace Zalsabex.Broker.Transport
{
    public class PlaybackFailure
    {
        public string Message
        {
            get; set;
        }

        public Exception? Exception
        {
            get; set;
        }
    }
}
