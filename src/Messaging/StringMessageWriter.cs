/*
 * Renders a message as one log line by walking it through Serialize, as the binary writer does,
 * but writing into a StringBuilder. Two parallel stacks hold, for each open level (a message body
 * or an array), whether an item has been written yet and whether its items are array elements.
 * Every push in _Body and BeginArray is matched by a pop, so the stacks return to their base
 * entries when a message ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Messaging
{
    /// <summary>
    /// A message as one line of text for the log: TypeName{ Field=value, Array=[a, b], Child={ ... } }.
    /// </summary>
    public class StringMessageWriter : IMessageWriter
    {
        readonly StringBuilder _sb = new StringBuilder();
        readonly Stack<bool> _first = new Stack<bool>();
        readonly Stack<bool> _inarray = new Stack<bool>();

        public StringMessageWriter() { _first.Push(true); _inarray.Push(false); }

        public static string MessageToStringForLog(IMessage m)
        {
            if (m is ICustomLogMessage c) return c.ToStringForLog();
            var w = new StringMessageWriter();
            w._sb.Append(m.MessageTypeName);
            w._Body(m);
            return w.ToString();
        }

        void _Body(IMessage m)
        {
            _sb.Append("{ ");
            _first.Push(true); _inarray.Push(false);
            m.Serialize(this);
            _first.Pop(); _inarray.Pop();
            _sb.Append(" }");
        }

        /// <summary>
        /// Example: inside an array the first element adds nothing and the second adds ", " before
        /// its value; outside arrays each item also adds its name and '=', giving Title="X",
        /// Rating=3.
        /// </summary>
        void _Sep(string name)
        {
            if (!_first.Peek()) _sb.Append(", ");
            _first.Pop(); _first.Push(false);
            if (!_inarray.Peek()) _sb.Append(name).Append('=');
        }

        public void WriteField(string name, object value)
        {
            // Handed to WriteObject before _Sep runs, because WriteObject writes its own separator
            // and name.
            if (value is IMessage m) { WriteObject(name, m); return; }
            _Sep(name);
            switch (value)
            {
                case null: _sb.Append("null"); break;
                case string s: _sb.Append('"').Append(s).Append('"'); break;
                case byte[] b: _sb.Append('<').Append(b.Length).Append(" bytes>"); break;
                // Invariant culture keeps numbers and dates from changing with the machine's
                // culture.
                case IFormattable f: _sb.Append(f.ToString(null, CultureInfo.InvariantCulture)); break;
                default: _sb.Append(value); break;
            }
        }

        public void WriteObject(string name, IMessage value)
        {
            _Sep(name);
            if (value == null) { _sb.Append("null"); return; }
            if (value is IPrettyPrintMessage p) { _sb.Append(p.ToPrettyString()); return; }
            _Body(value);
        }

        public void WriteMessage(string name, IMessage value)
        {
            _Sep(name);
            if (value == null) { _sb.Append("null"); return; }
            _sb.Append(value.MessageTypeName);
            _Body(value);
        }

        public void BeginArray(string name)
        {
            _Sep(name);
            _sb.Append('[');
            _first.Push(true); _inarray.Push(true);
        }

        public void EndArray(string name)
        {
            _first.Pop(); _inarray.Pop();
            _sb.Append(']');
        }

        public override string ToString() { return _sb.ToString(); }
    }
}
