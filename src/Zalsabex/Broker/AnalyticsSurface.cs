namespace Zalsabex.Broker;

/// <summary>
/// Where an analytics event or context comes from: an app connected to the broker, or the broker
/// itself. Sent lower-cased as the event's "surface".
/// </summary>
public enum AnalyticsSurface
{
    App,
    Core,
}
