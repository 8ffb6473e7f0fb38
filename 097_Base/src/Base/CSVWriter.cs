using System;
using System.IO;
using System.Text;

namespace Base;

/// <summary>
/// Writes rows of comma-separated values (or another separator). A field holding the separator,
/// a quote or a line break is quoted, with its quotes doubled. Disposing flushes and closes the
/// underlying writer.
/// </summary>
public sealed class CSVWriter : IDisposable
{
    private readonly TextWriter _writer;
    private readonly char _separator;

    public CSVWriter(TextWriter writer, char separator = ',')
    {
        _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        _separator = separator;
    }

    public CSVWriter(Stream stream, char separator = ',')
        : this(new StreamWriter(stream, new UTF8Encoding(false)), separator)
    {
    }

    public void WriteLine(params string[] fields)
    {
        var line = new StringBuilder();
        for (int i = 0; i < fields.Length; i++)
        {
            if (i > 0) line.Append(_separator);
            _AppendField(line, fields[i]);
        }
        _writer.Write(line.Append("\r\n").ToString());
    }

    private void _AppendField(StringBuilder line, string field)
    {
        if (string.IsNullOrEmpty(field)) return;
        if (field.IndexOf(_separator) < 0 && field.IndexOfAny(new[] { '"', '\r', '\n' }) < 0)
        {
            line.Append(field);
            return;
        }
        line.Append('"').Append(field.Replace("\"", "\"\"")).Append('"');
    }

    public void Dispose()
    {
        _writer.Flush();
        _writer.Dispose();
    }
}
