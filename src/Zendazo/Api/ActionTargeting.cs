namespace Zendazo.Api
{
    /// <summary>
    /// Target classification and pre-snapshot validation for the HTTP action
    /// wire. Every rejection that can be decided before a target is
    /// snapshotted is decided here: window-global actions never hold a widget
    /// target, and a pointer action whose widget cannot be the recipient is
    /// refused before the widget is read.
    ///
    /// Pure functions over (actionType, hitTestable): no Widget, no Window,
    /// no engine, so they are testable without a display.
    /// </summary>
    public static class ActionTargeting
    {
        /// <summary>
        /// Targetless = window-global: the action has no recipient widget, so
        /// an 'id' passed alongside is not resolved.
        /// navigate acts on the whole window; dropfiles drives its own
        /// spatial search internally. Everything else resolves a target first.
        /// </summary>
        public static bool IsTargetless(ActionRequest request)
        {
            switch (request.ActionType)
            {
                case "navigate":
                case "dropfiles":
                    return true;
                case "keypress":
                    // keypress is dual-mode. A widget path targets that
                    // widget; without one it stays window-global.
                    return string.IsNullOrEmpty(request.WidgetPath);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only for an action that takes a widget target and arrived
        /// without one.
        /// </summary>
        public static bool IsMissingItsTarget(ActionRequest request)
            => string.IsNullOrEmpty(request.WidgetPath) && !IsTargetless(request);

        /// <summary>
        /// The rejection for a pointer action whose resolved target cannot be
        /// its recipient, or null to let the snapshot proceed.
        ///
        /// Only hit-testable:false is decided here; sensitivity and the
        /// per-widget switches stay the snapshot's job.
        /// </summary>
        public static ActionResult HitTestRefusal(string actionType, bool hitTestable, string widgetPath)
        {
            // Non-pointer actions such as keypress pass through even on a widget that is not
            // hit-testable.
            if (hitTestable || !IsPointer(actionType))
            {
                return null;
            }

            return ActionResult.Fail(
                ActionError.Disabled,
                $"Widget '{widgetPath}' ignores presses (hittest is false)");
        }

        /// <summary>
        /// Any new pointer action must be added here, or a non-hit-testable widget will not refuse
        /// it.
        /// </summary>
        private static bool IsPointer(string actionType) => actionType switch
        {
            "click" or "hover" or "press"
                or "wheel" or "fling" or "rightclick"
                or "long_press" or "unhover" or "release"
                or "drag" => true,
            _ => false,
        };
    }
}
