using System.Collections.Generic;
using Claunia.PropertyList;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// One request received on the AirPlay 2 event channel; commands arrive
    /// as POST /command with a property list body.
    /// </summary>
    internal sealed class EventRequest
    {
        public EventRequest(string method, string path, string version, IReadOnlyDictionary<string, string> headers, byte[] body)
        {
            Method = method;
            Path = path;
            Version = version;
            Headers = headers;
            Body = body;
        }

        public string Method { get; }
        public string Path { get; }
        public string Version { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }
        public byte[] Body { get; }

        public string CSeq => Headers.TryGetValue("CSeq", out var value) ? value : null;

        /// <summary>
        /// Maps the four-letter commands a sender uses to the control names this player acts on.
        /// Any other code yields no remote control.
        /// </summary>
        private static readonly Dictionary<string, string> _controls = new Dictionary<string, string>
        {
            ["play"] = "play",
            ["paus"] = "pause",
            ["plps"] = "playpause",
            ["nitm"] = "nextitem",
            ["pitm"] = "previtem",
        };

        /// <summary>
        /// The remote control a sender asks for — pause, next, play, and so
        /// on — when this request is one, otherwise null.  The command is
        /// four letters, the name a remote control presses.
        /// </summary>
        public string RemoteControl
        {
            get
            {
                var command = Command;
                return command.type == "sendMediaRemoteCommand" && command.value != null && _controls.TryGetValue(command.value, out var control)
                    ? control
                    : null;
            }
        }

        /// <summary>The command a POST /command sends: its type, and its value where it has one.</summary>
        public (string type, string value) Command
        {
            get
            {
                // Only POST /command with a body is treated as a command.
                if (Method != "POST" || Path != "/command" || Body.Length == 0)
                {
                    return (null, null);
                }
                try
                {
                    if (PropertyListParser.Parse(Body) is not NSDictionary dictionary)
                    {
                        return (null, null);
                    }
                    var type = dictionary.TryGetValue("type", out var named) ? named.ToString() : null;
                    // A value that is not a string is read as null.
                    var value = dictionary.TryGetValue("value", out var bound) && bound is NSString text ? text.ToString() : null;
                    return (type, value);
                }
                catch (System.Exception)
                {
                    return (null, null);
                }
            }
        }
    }
}
