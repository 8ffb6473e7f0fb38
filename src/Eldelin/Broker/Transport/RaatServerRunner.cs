/*
 * Keeps RAATServer.exe running on a background thread. An endless loop connects to or starts the
 * process, blocks until it exits while logging status updates and exceptions, then pauses briefly
 * before trying again.
 */
using System;
using System.Threading;

namespace Eldelin.Broker.Transport
{
    static class RaatServerRunner
    {
        static void RunThread()
        {
            // Declared outside the loop and passed by ref, so the same variable carries over from
            // one attempt to the next.
            Base.ChildProcess aProcess = null;

            while (true)
            {
                try
                {
                    Base.Log.WriteInfo("[raatserver] [runner] Start or Connect...");
                    string aRelPath = Base.Utils.PathForResource("RAATServer.exe", false);
                    Base.Log.WriteInfo("[raatserver] [runner] Start or Connect... {0}", aRelPath);

                    RAATServer.ConnectOrStartAndWaitForExit(aRelPath, "", status =>
                    {
                        Base.Log.WriteInfo("[raatserver] [runner] Status: {0}", status);
                    }, ref aProcess);
                }
                catch (Exception e)
                {
                    Base.Log.WriteException("[raatserver] [runner]", e);
                }

                // A random extra delay on top of 500 ms spreads out retries, so repeated failures
                // don't spin in a tight loop.
                Thread.Sleep(500 + Utils.Random.Next(2000));
            }
        }

        public static void Go()
        {
            // Because it is a background thread, the endless loop does not keep the application
            // alive at shutdown.
            new Thread(RunThread) { IsBackground = true }.Start();
        }
    }
}
