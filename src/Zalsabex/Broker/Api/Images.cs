/*
 * Exposes base local paths and adds an image from its bytes, passing the new Image to a callback.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface Images {
        string BaseLocalPath { get; }
        string BaseLocalTempPath { get; }

        void AddImage(byte[] imagebytes, Base.ResultCallback<Image> cb_image);
    }
}
