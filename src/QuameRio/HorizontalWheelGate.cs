using System;

namespace QuameRio;

/// <summary>
/// Which wheel events belong to a wheel-active gesture: a forced horizontal event, or an
/// unforced one whose horizontal delta is larger than its vertical delta at that moment. The
/// gesture's closing event is also admitted while the gesture is active.
/// </summary>
public static class HorizontalWheelGate
{
    /// <param name="active">Whether the gesture is wheel-active; set to <paramref name="inProgress"/>
    /// when an event is admitted, cleared when an unhandled event ends the gesture.</param>
    /// <returns>True when this event belongs to a wheel-active gesture. False leaves the gesture
    /// to the next handler.</returns>
    public static bool Admit(bool handles, bool forcedHorizontal, bool forcedVertical, double horizontal, double vertical, bool inProgress, bool ending, ref bool active)
    {
        // An unhandled event still ends the gesture when it is the closing one, so a later gesture
        // starts inactive.
        if (!handles)
        {
            if (ending) active = false;
            return false;
        }
        // Forced vertical never passes on axis; a tie between deltas counts as vertical.
        if (!forcedHorizontal && !(!forcedVertical && Math.Abs(horizontal) > Math.Abs(vertical))
           // The closing event of an active gesture passes whatever its own axis.
           && !(ending && active)) return false;
        // A closing event admitted with inProgress false clears the gesture here.
        active = inProgress;
        return true;
    }
}
