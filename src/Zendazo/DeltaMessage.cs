/*
 * Carries one delta as public fields: a sequence number, a reset flag, a root id, added entries by
 * string key and evicted ids; both collections start empty rather than null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zendazo
{
    public sealed class DeltaMessage
    {
        public long seq;

        public bool reset;

        public long root;

        public Dictionary<string, object> add = new Dictionary<string, object>();

        public List<long> evict = new List<long>();
    }
}
