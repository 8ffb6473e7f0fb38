/*
 * A set of image sizes; subscript_get reports membership and returns false for a null size without
 * searching.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class AlbumMainImageSizesFocusUnit : SetFocusUnit<ImageSize>
    {
        public AlbumMainImageSizesFocusUnit()
        {
        }

        public bool subscript_get(ImageSize? t)
        {
            return t.HasValue && _list.Contains(t.Value);
        }

    }
}
