namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Marks a comparer whose order of an item does not change when the item mutates, so a
    /// query sorted by it can keep each item where it is instead of re-sorting it.
    /// </summary>
    public interface IPositionStableOnMutation
    {
    }
}
