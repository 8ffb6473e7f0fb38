/*
 * Carries the outcome of parsing a convolution filter. It holds a success flag and a list of
 * errors, and each error names a file, an optional line, a message key and its value.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class ConvolutionFilterParseResult
    {
        public bool IsSuccess { get; set; }
        public IList<ConvolutionFilterParseError> Errors { get; set; }

        public ConvolutionFilterParseResult()
        {
            // Errors starts empty, but IsSuccess is not derived from it. A fresh result reports
            // false until a caller sets it.
            this.Errors = new List<ConvolutionFilterParseError>();
        }
    }

    [ByVal]
    public sealed class ConvolutionFilterParseError
    {
        public string FileName { get; set; }
        public int? LineNumber { get; set; }
        public string ErrorKey { get; set; }
        public string Value { get; set; }

        public ConvolutionFilterParseError()
        {
        }
    }
}
