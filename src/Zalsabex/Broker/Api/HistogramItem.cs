/*
 * A single histogram bucket: a value, its count, and an IsPriority flag.
 */
namespace Zalsabex.Broker.Api {
    using Zalsabex.Broker.Remoting;
    using Eldelin;

    [ByVal]
    public sealed class HistogramItem<T> {
        public HistogramItem() { }

        /// <summary>
        /// Sets only Value and Count, so IsPriority stays false until it is assigned.
        /// </summary>
        public HistogramItem(T value, int count) {
            Value = value;
            Count = count;
        }

        public T Value {
            get;
            set;
        }

        public int Count {
            get;
            set;
        }

        public bool IsPriority {
            get;
            set;
        }
    }
}
