/*
 * Lets scripts time intervals by id. Start creates and starts a Stopwatch under a new GUID string,
 * and stop halts it and reports its elapsed whole milliseconds.
 */
using System;
using Zalsabex;
using QuameRio;
using Zendazo.Runtime;
using System.Diagnostics;
using System.Collections.Generic;

namespace Zalsabex.Client
{
	public class StopwatchScriptObject {
        private Dictionary<string, Stopwatch> _stopwatches = new Dictionary<string, Stopwatch>();

        public string constmethod_start() 
        {
            string guid = Guid.NewGuid().ToString();
            _stopwatches[guid] = new Stopwatch();
            _stopwatches[guid].Start();
            return guid;
        }

        /// <summary>
        /// An unknown id returns -1. A stopped watch stays in the dictionary, so stopping it again
        /// returns the same elapsed time.
        /// </summary>
        public int constmethod_stop(string guid) 
        {
            Stopwatch obj;
            if (!_stopwatches.TryGetValue(guid, out obj))
                return -1;
            else
            {
                obj.Stop();
                // ElapsedMilliseconds is a long, and the cast keeps only an int result for the
                // script.
                return (int)obj.ElapsedMilliseconds;
            }
        }

	}
}
