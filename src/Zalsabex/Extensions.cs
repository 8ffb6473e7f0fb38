/*
 * Converts the two nullable date wrappers into common DateTime messages, returning null whenever
 * no date is present.
 */
using Zalsabex;
using Eldelin.Msg.Common;

namespace Zalsabex;

public static partial class Extensions {
    public static Eldelin.Msg.Common.DateTime ToMessage(this NullDate date)
    {
        return date == null ? null : new Eldelin.Msg.Common.DateTime(date);
    }

    public static Eldelin.Msg.Common.DateTime ToMessage(this NullDateValue date)
    {
        // Presence is tested through Exists here, not by a null check.
        return date.Exists ? new Eldelin.Msg.Common.DateTime(date) : null;
    }
}
