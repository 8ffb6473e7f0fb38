/*
 * Outcome of ConvolutionFilterParser.Parse: the parsed filter specs and the errors found. The
 * parser empties Specs whenever IsSuccess is false.
 */
using System.Collections.Generic;

namespace Zalsabex.Audio;

public sealed class ConvolutionFilterParseResult
{
    public ConvolutionFilterParseResult()
    {
        Specs = new List<ConvolutionFilterSpec>();
        Errors = new List<ConvolutionFilterParseError>();
    }

    public bool IsSuccess { get; internal set; }
    public IList<ConvolutionFilterSpec> Specs { get; internal set; }
    public IList<ConvolutionFilterParseError> Errors { get; internal set; }
}
