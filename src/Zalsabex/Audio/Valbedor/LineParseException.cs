/*
 * A format error that the request and unsolicited handlers catch and log as a parse failure.
 */
using System;
namespace Zalsabex.Audio.Valbedor;

public class LineParseException : FormatException
{
    public LineParseException (string s) : base(s)
    {
    }
    public LineParseException (string s, Exception inner) : base(s, inner)
    {
    }
}
