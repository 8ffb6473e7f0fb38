/*
 * Copies a stream's lines to a callback in the background, so the caller does not block.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public static class ProcessStreams
{
    public static void DumpProcessStream(Stream s, Action<string> printer)
    {
        // The reader owns the stream and disposes it when the loop ends. Each line is passed on
        // with "\n" added back, and any read error simply stops the copying without being
        // reported.
        ThreadUtil.QueueUserWorkItem(_ =>
        {
            try
            {
                using var reader = new StreamReader(s);
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                        break;
                    printer(line + "\n");
                }
            }
            catch
            {
            }
        }, (string?)null, (string?)null);
    }
}
