/*
 * Carries the outcome of one widget action: Ok and Fail build success or failure results, and
 * HttpStatus turns the error kind into an HTTP status code.
 */
namespace Zendazo.Api;

/// <summary>
/// Result of an action execution.
/// </summary>
public class ActionResult
{
    public bool Success { get; set; }
    public ActionError? Error { get; set; }
    public string Message { get; set; }
    public Dictionary<string, object> Context { get; set; }

    public Func<bool> DragEffectProbe { get; set; }

    public static ActionResult Ok() => new() { Success = true };

    /// <summary>
    /// Context stays null unless the caller passes one.
    /// </summary>
    public static ActionResult Fail(ActionError error, string message,
        Dictionary<string, object> context = null) =>
        new()
        {
            Success = false, Error = error, Message = message, Context = context
        };

    /// <summary>
    /// Errors tied to the widget's current state map to 409, rejected actions to 422, bad request
    /// input to 400, and ExecutionError or any unlisted value to 500.
    /// </summary>
    public int HttpStatus => Error switch
    {
        ActionError.StaleTarget => 409,
        ActionError.NotVisible => 409,
        ActionError.ModalBlocking => 409,
        ActionError.Busy => 409,
        ActionError.Disabled => 422,
        ActionError.NoHandler => 422,
        ActionError.MissingParam => 400,
        ActionError.OutOfRange => 400,
        ActionError.UnknownAction => 400,
        ActionError.ExecutionError => 500,
        _ => 500
    };
}
