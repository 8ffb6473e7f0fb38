namespace Zalsabex.Broker;

/// <summary>
/// Empty marker type, used as the THREAD type argument of shared objects.
/// </summary>
public class MediaThread
{
}
