/*
 * Extends TagLite with an image, description, sample images, an image fetch capped by max_count,
 * and a Deleted event.
 */
using Zalsabex.Broker.Remoting;
using Base;
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface Tag : TagLite
    {
        Image Image { get; }
        string Description { get; }
        DataList<Image> SampleImages { get; }

        void GetImages(int max_count, ResultCallback<IList<Image>> cb_result);

        event Action<Tag> Deleted;
    }
}
