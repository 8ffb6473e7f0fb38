namespace Zendazo.Api;

/// <summary>
/// Request to perform an action on a widget.
/// </summary>
public class ActionRequest
{
    public string WidgetPath { get; set; }
    /// <summary>
    /// Defaults to a click when the caller names no action.
    /// </summary>
    public string ActionType { get; set; } = "click";
    public Dictionary<string, string> Params { get; set; } = new();
    public string[] DropPaths { get; set; }
}
