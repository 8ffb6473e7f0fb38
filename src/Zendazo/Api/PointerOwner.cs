using System;
using System.Threading;

namespace Zendazo.Api
{
    /// <summary>
    /// Single ownership of the engine's one synthetic pointer across a request's await points —
    /// a paced drag holds it while the gesture completes in the frame pump. A second drag, or
    /// any other pointer action, refuses instead of interleaving press/moves/release into
    /// a drag that is mid-path.
    /// </summary>
    internal sealed class PointerOwner
    {
        /// <summary>
        /// 0 free, 1 held; only CompareExchange takes it, so two callers can't both acquire.
        /// </summary>
        private int _held;

        /// <summary>True while some action holds the pointer across an await — handlers must not dispatch backend pointer operations while this is true.</summary>
        public bool IsHeld => Volatile.Read(ref _held) != 0;

        /// <summary>Takes the pointer, or refuses when another action already holds it.</summary>
        public bool TryAcquire()
        {
            return Interlocked.CompareExchange(ref _held, 1, 0) == 0;
        }

        /// <summary>Gives the pointer back — the owning action's finally, whatever its outcome.</summary>
        public void Release()
        {
            // Unconditional: a caller that never acquired would free another holder's pointer.
            Volatile.Write(ref _held, 0);
        }

        /// <summary>
        /// Every action that dispatches a backend pointer operation.
        /// </summary>
        public static bool IsPointerAction(string actionType)
        {
            switch (actionType)
            {
                // "drag" is included, so an unpaced drag is refused while a paced drag holds the
                // pointer.
                case "click":
                case "hover":
                case "press":
                case "wheel":
                case "fling":
                case "rightclick":
                case "long_press":
                case "unhover":
                case "release":
                case "drag":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Preflight — Busy when a paced drag holds the pointer. Zone-less pointer actions take this directly.</summary>
        /// <param name="actionType">The pointer action about to run.</param>
        /// <returns>Null when idle or not a pointer action, or a Busy outcome when the pointer is held.</returns>
        public ActionResult RefuseIfHeld(string actionType)
        {
            // Non-pointer actions always pass, even while the pointer is held.
            return IsHeld && IsPointerAction(actionType) ? Busy("A paced drag") : null;
        }

        /// <summary>The single Busy vocabulary — named rejection text and the Busy error code, so a caller and its callees always agree.</summary>
        /// <param name="what">What held the pointer, as the request will read it.</param>
        /// <returns>A Busy outcome telling the caller what to wait for and retry.</returns>
        public static ActionResult Busy(string what)
        {
            return ActionResult.Fail(ActionError.Busy,
                what + " is in progress and holds the pointer. Wait for it to answer, then retry.");
        }

        /// <summary>
        /// Hover is only trustworthy when the widget is actually <em>hovered</em>, or floated
        /// with a tooltip or enter action.
        /// </summary>
        /// <param name="widgetName">The hovered widget, in error text.</param>
        /// <param name="hovered">The widget is hovered.</param>
        /// <param name="floated">The widget is floated — a tooltip opened for it.</param>
        /// <param name="hasToolTip">The widget has a tooltip.</param>
        /// <param name="hasEnterAction">The widget has an enter action.</param>
        /// <returns>Null when the hover can proceed, or a fail outcome naming the widget.</returns>
        public static ActionResult RefuseIfHoverMissedTarget(string widgetName, bool hovered, bool floated,
            bool hasToolTip, bool hasEnterAction)
        {
            // A floated widget without tooltip or enter action fails, since floating alone does
            // not prove the hover landed.
            return hovered || (floated && (hasToolTip || hasEnterAction)) ? null :
                ActionResult.Fail(ActionError.ExecutionError,
                    "'" + widgetName + "' is neither hovered nor floated with a tooltip or enter action.");
        }
    }
}
