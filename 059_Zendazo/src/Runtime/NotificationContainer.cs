namespace Zendazo.Runtime
{
    /// <summary>
    /// The notifications a script object hands to the formulas that read it; a ScriptObject holds
    /// one once it is watched. Nothing reads it yet.
    /// </summary>
    public class NotificationContainer
    {
    }
}
