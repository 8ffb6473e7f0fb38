/*
 * Describes one problem found while parsing a convolution filter: an error key plus, where known,
 * the file, the line and the offending text. ToString turns it into a display string.
 */
namespace Zalsabex.Audio;

public sealed class ConvolutionFilterParseError
{
    public ConvolutionFilterParseError( string fn, string errorkey )
    {
        FileName = fn;
        ErrorKey = errorkey;
    }
    public ConvolutionFilterParseError( string fn, int line, string errorkey ) : this( fn, errorkey )
    {
        LineNumber = line;
    }
    public ConvolutionFilterParseError( string fn, int line, string errorkey, string value ) : this( fn, line, errorkey )
    {
        Value = value;
    }
    public ConvolutionFilterParseError( string fn, string errorkey, string value ) : this( fn, errorkey )
    {
        Value = value;
    }

    public string? FileName { get; set; }
    public int? LineNumber { get; set; }
    public string ErrorKey { get; set; }
    public string? Value { get; set; }

    public override string ToString()
    {
        if( FileName == null )
            return $"Error: {ErrorKey}";
        if( LineNumber == null )
            return $"Error: {FileName}:  {ErrorKey}";

        return $"Error: {FileName}:{LineNumber}  {ErrorKey}{(Value == null ? "" : " (" + Value + ")")}";
    }
}
