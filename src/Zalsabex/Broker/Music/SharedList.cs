/*
 * Binds the broker's generic SharedList to MediaThread, forwarding each constructor unchanged to
 * the base.
 */
using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    public class SharedList<T> : Zalsabex.Broker.SharedList<T, MediaThread>
    {
        public SharedList()
        {
        }

        public SharedList(IEnumerable<T> items) : base(items)
        {
        }

        public SharedList(int n) : base(n)
        {
        }
    }
}
