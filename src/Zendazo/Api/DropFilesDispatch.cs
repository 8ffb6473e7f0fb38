using System;

namespace Zendazo.Api
{
    public static class DropFilesDispatch
    {
        /// <summary>
        /// The target-less arm of the file-drop action, as a pure seam that is
        /// testable without a display. A misaddressed id, an empty payload and
        /// an absent handler are all rejected before the handler runs.
        /// </summary>
        /// <param name="handler">The FileDrop handler, or null when none is wired.</param>
        public static ActionResult Dispatch(ActionRequest request, Func<string[], DropOutcome> handler)
        {
            // A supplied id is an error and is not silently ignored, so the caller finds out that
            // the drop is not targeted.
            if (!string.IsNullOrEmpty(request.WidgetPath))
            {
                return ActionResult.Fail(ActionError.MissingParam,
                    "dropfiles is window-global and takes no target: omit 'id'");
            }

            var paths = request.DropPaths;
            // An empty array is rejected like null, so the handler always receives at least one
            // path.
            if (paths == null || paths.Length == 0)
            {
                return ActionResult.Fail(ActionError.MissingParam,
                    "Dropfiles action requires a validated 'paths' payload");
            }

            if (handler == null)
            {
                return ActionResult.Fail(ActionError.NoHandler, "File drop is not wired on this client");
            }

            try
            {
                var outcome = handler(paths);
                if (!outcome.Accepted)
                {
                    // A declined drop is reported as Disabled rather than as a failure, and the
                    // handler's reason is passed through unchanged.
                    return ActionResult.Fail(ActionError.Disabled,
                        "Drop was not accepted: " + outcome.DeclineReason);
                }
                return ActionResult.Ok();
            }
            catch (Exception ex)
            {
                // Any handler exception becomes an ExecutionError result, so a failing handler
                // never escapes into the action wire.
                return ActionResult.Fail(ActionError.ExecutionError, $"Drop handler failed: {ex.Message}");
            }
        }
    }
}
