using System;
using System.IO;

namespace Base;

public static partial class Utils
{
    /// <summary>
    /// Reads a child's output on a pool thread until end of stream, handing each line to printer
    /// (which may be null, to only drain it); read errors end the drain.
    /// </summary>
    public static void DumpProcessStream(TextReader s, Action<string> printer)
    {
        ThreadUtil.QueueUserWorkItem((_) =>
        {
            try
            {
                while (true)
                {
                    string l = s.ReadLine();
                    if (l == null) break;
                    printer?.Invoke(l);
                }
            }
            catch
            {
            }
        }, null, null);
    }
}
