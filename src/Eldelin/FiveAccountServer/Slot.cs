/*
 * Reads a slot's count and nested machine from JSON, passing Machine.FromJSON to GetObject to
 * convert the inner object.
 */
using Zalsabex.JSONExtensions;

namespace Eldelin.FiveAccountServer;

public sealed class Slot
{
    public int Count { get; set; }
    public Machine Machine { get; set; }

    public static Slot FromJSON(object jobj)
    {
        return new Slot
        {
            Count = jobj.GetInt("count"),
            Machine = jobj.GetObject("machine", Machine.FromJSON)
        };
    }
}
