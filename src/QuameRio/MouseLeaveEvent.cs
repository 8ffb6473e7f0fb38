/*
 * Declares an empty mouse-leave event type that has no fields and no base class other than object.
 */
using System.Runtime.CompilerServices;

namespace QuameRio
{
    public class MouseLeaveEvent
    {
    }
}
