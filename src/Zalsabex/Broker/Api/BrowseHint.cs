namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// How a browser the library hands out is meant to be shown. The library's own browsers take
    /// it and read none of its values, so it names none yet.
    /// </summary>
    public enum BrowseHint
    {
    }
}
