using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Base;

/// <summary>
/// Writes rows of text fields, one row a line, with the given separator between fields. A field
/// that holds the separator, a quote or a line break is quoted and its quotes doubled; a null
/// field is written empty. Disposing the writer disposes what it writes to.
/// </summary>
public sealed class CSVWriter : IDisposable
{
    readonly TextWriter _writer;
    readonly char _separator;

    public CSVWriter(Stream stream, char separator = ',') : this(new StreamWriter(stream), separator)
    {
    }

    public CSVWriter(TextWriter writer, char separator = ',')
    {
        _writer = writer;
        _separator = separator;
    }

    public void WriteLine(params string[] fields)
    {
        _writer.WriteLine(string.Join(_separator, fields.Select(_Quote)));
    }

    string _Quote(string field)
    {
        if (field == null)
            return "";
        if (field.IndexOf(_separator) < 0 && field.IndexOfAny(new[] { '"', '\r', '\n' }) < 0)
            return field;
        return "\"" + field.Replace("\"", "\"\"") + "\"";
    }

    public void Dispose()
    {
        _writer.Dispose();
    }
}
