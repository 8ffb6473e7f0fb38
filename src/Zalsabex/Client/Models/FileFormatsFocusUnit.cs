/*
 * A set of file formats; subscript_get is false for null and otherwise tests list membership.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public class FileFormatsFocusUnit : SetFocusUnit<FileFormat>
    {
        public FileFormatsFocusUnit()
        {
        }

        public bool subscript_get(FileFormat? t)
        {
            return t.HasValue && _list.Contains(t.Value);
        }

    }
}
