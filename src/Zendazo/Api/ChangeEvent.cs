/*
 * Carries one changed value for the event stream and converts it to a JSON object with path, old,
 * new and a Unix-millisecond timestamp.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zendazo.Api
{
    public struct ChangeEvent
    {
        public string Path;
        public string OldValue;
        public string NewValue;
        public DateTimeOffset Timestamp;

        public JObject ToJson() => new JObject
        {
            ["path"] = Path,
            ["old"] = OldValue,
            ["new"] = NewValue,
            ["ts"] = Timestamp.ToUnixTimeMilliseconds()
        };
    }
}
