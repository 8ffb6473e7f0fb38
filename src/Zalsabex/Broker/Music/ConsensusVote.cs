using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Tells whether every vote named the same value. Value is that value; once two votes differ,
    /// or while no vote has been cast, it is the default.
    /// </summary>
    internal sealed class ConsensusVote<T>
    {
        private T _value;
        private bool _any;
        private bool _split;

        public T Value => _split ? default(T) : _value;

        public void Add(T value)
        {
            if (!_any)
            {
                _value = value;
                _any = true;
            }
            else if (!EqualityComparer<T>.Default.Equals(_value, value))
            {
                _split = true;
            }
        }
    }
}
