namespace Zendazo.Api
{
    /// <summary>The stages of the automation API's life that its hooks are told about.</summary>
    public enum ApiLifecycle
    {
        Init,
        Suspend,
        Restart,
        Shutdown,
    }
}
