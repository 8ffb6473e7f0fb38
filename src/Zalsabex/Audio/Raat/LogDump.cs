/*
 * Collects logs from every device discovered within a fixed time window. A background thread runs
 * an event loop that starts discovery. Each newly seen device gets a client, which on connecting
 * sends a get_log request and formats the entries it gets back. The caller sleeps for the timeout,
 * stops the loop and then sets a flag under a lock, so late responses are ignored. The background
 * thread then disposes discovery and every client it created.
 */
using Base;
using Zalsabex.JSONExtensions;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace Zalsabex.Audio.Raat
{
    /// <summary>
    /// Pairs a discovered device with its formatted log text.
    /// </summary>
    public class RaatDeviceLog
    {
        public DiscoveryData Device { get; set; }
        public string Log { get; set; }
    }

    public static class LogDump
    {
        /// <summary>
        /// The timeout is in milliseconds, and the call always blocks for the full time, even if
        /// every log arrives sooner.
        /// </summary>
        public static IEnumerable<RaatDeviceLog> DumpAll(int timeout = 5000)
        {
            // Guards ret and done, which both the loop thread and the caller touch.
            var mutex = new object();
            var ret = new List<RaatDeviceLog>();
            var done = false;

            var loop = new EventLoop();

            new Thread(() =>
                {
                    var clients = new List<Client>();
                    Discovery disco = null;

                    try
                    {
                        // Discovery may report a device more than once; this set keeps it to one
                        // client for each UniqueId.
                        var ids = new HashSet<string>();

                        loop.Post(() =>
                            {
                                disco = new Discovery();
                                disco.Start();
                                disco.EndpointDiscovered += (Discovery _, DiscoveryData device) =>
                                {
                                    if (!ids.Add(device.UniqueId))
                                    {
                                        return;
                                    }

                                    Eldelin.Debug.WriteTrace("[raat/logdump] connecting to {0}", device.Summary);
                                    var client = new Client(new IPEndPoint(device.Address, device.Port), "");
                                    // Added before connecting so that the cleanup also disposes
                                    // clients that never connected.
                                    clients.Add(client);
                                    client.StateChanged += (_, state) =>
                                        {
                                            // Only Connected sends the request, so a device that
                                            // fails to connect adds nothing.
                                            if (state == ClientState.Connected)
                                            {
                                                Eldelin.Debug.WriteTrace("[raat/logdump] connected to {0}", device.Summary);
                                                var request = new JDictionary
                                                    {
                                                        { "request", "get_log" }
                                                    };
                                                client.SendRequest_LL(request, (r, isf) =>
                                                {
                                                    Eldelin.Debug.WriteTrace("[raat/logdump] got log from {0}", device.Summary);
                                                    var response = (JDictionary)r;
                                                    // A response with any other status adds nothing for
                                                    // that device.
                                                    if (response.GetString("status") == "Success")
                                                    {
                                                        var sb = new StringBuilder();
                                                        foreach (var l in response.GetList("entries"))
                                                        {
                                                            var seq = l.GetInt("seq");
                                                            var level = l.GetString("level");
                                                            var time = l.GetDouble("time");
                                                            var text = l.GetOptString("text");
                                                            if (text != null)
                                                            {
                                                                // Entries without text are skipped, and time is
                                                                // divided by a million and shown to three decimals:
                                                                // seq 7, time 1234567890, level info, text hi gives
                                                                // "[D#7] 1234.568 info hi".
                                                                sb.AppendFormat("[D#{0}] {1:0.000} {2} {3}\n", seq, time / 1000000, level, text);
                                                            }
                                                        }

                                                        lock (mutex)
                                                        {
                                                            // Once done is set, logs are discarded, so the list
                                                            // is not changed after it has been returned.
                                                            if (!done)
                                                            {
                                                                ret.Add(new RaatDeviceLog { Device = device, Log = sb.ToString() });
                                                            }
                                                        }
                                                    }
                                                });
                                            }
                                        };
                                    client.Connect();
                                };
                            });

                        // The cleanup in finally runs once Start returns.
                        loop.Start();
                    }
                    catch (Exception e)
                    {
                        Log.WriteException("while dumping raat logs", e);
                    }
                    finally
                    {
                        // Disposal errors are swallowed so that every client is still disposed.
                        try { disco.Dispose(); }
                        catch { }
                        foreach (var c in clients)
                        {
                            try { c.Dispose(); }
                            catch { }
                        }
                    }
                })
            { IsBackground = true }.Start();

            // The caller waits here while the background thread gathers logs.
            Thread.Sleep(timeout);
            // Stopping the loop lets the background thread reach its cleanup.
            loop.Stop();

            lock (mutex)
            { done = true; }

            // Holds only the logs added before done was set.
            return ret;
        }
    }
}
