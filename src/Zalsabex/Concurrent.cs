/*
 * Runs a callback over items, or runs a set of actions, on dedicated background threads and blocks
 * until all of them finish. All items go into a shared concurrent queue first, and each thread
 * takes items from it until it is empty.
 */
using System.Collections.Concurrent;

namespace Zalsabex
{
    public static class Concurrent
    {
        public static void ForEach<T>(IEnumerable<T> e, Action<T> cb, int concurrency = 1)
        {
            // 0 means one thread per processor.
            if (concurrency == 0) 
                concurrency = Environment.ProcessorCount;

            var threads = new List<Thread>();
            // The enumerable is read in full into the queue before any thread starts.
            var q = new ConcurrentQueue<T>(e);
            for (var idx = 0; idx < concurrency; idx++)
            {
                var t = new Thread(() =>
                {
                    while (true)
                    {
                        if (q.TryDequeue(out T x) == false)
                            break;
                        cb(x);
                    }
                }) { IsBackground = true };
                threads.Add(t);
            }

            // start threads, then join
            foreach (var t in threads) t.Start();
            foreach (var t in threads) t.Join();
        }

        public static void Do(int concurrency, params Action[] action_array)
        {
            // A single action runs inline on the caller's thread whatever the concurrency; an
            // empty array does nothing.
            if (action_array.Length == 1) 
                Do(concurrency, action_array[0]);
            else if (action_array.Length == 0)
                ;
            else
            {
                // For example, 3 actions with concurrency 2 start two threads that together take
                // all three from the queue, so one thread runs two.
                ForEach(action_array, (Action x) => x(), concurrency);
            }
        }
        public static void Do(int concurrency, Action action)
        {
            action();
        }
        public static void Do(int concurrency, IEnumerable<Action> actions)
        {
            var actions_list = actions.ToArray();
            Do(concurrency, actions_list);
        }
    }
}
