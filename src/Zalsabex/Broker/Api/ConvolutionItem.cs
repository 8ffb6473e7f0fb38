/*
 * A filter reaches the device in one of two ways. UploadFilter sends it whole, or, when
 * SupportsChunkedFilterUpload is true, the caller makes a Begin call, repeated chunk calls and an
 * End call that all share one uuid. Only the final call returns the parse result.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface ConvolutionItem
    {
        string FilterName { get; }
        void UploadFilter(string filename, byte[] filterdata, ResultCallback<ConvolutionFilterParseResult> cb_result);
        bool SupportsChunkedFilterUpload { get; }
        void BeginUploadFilter(string uuid, string filename);
        void UploadFilterChunk(string uuid, byte[] filterdata);
        void EndUploadFilter(string uuid, ResultCallback<ConvolutionFilterParseResult> cb_result);
        void Clear(ResultCallback cb_result);
        event Action<ConvolutionItem> Changed;
    }
}
