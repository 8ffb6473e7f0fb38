/*
 * Holds an image's face regions as a list of Rect values.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface ImageFeatures
    {
        IList<Rect>                 Faces                         { get; }
    }
}
