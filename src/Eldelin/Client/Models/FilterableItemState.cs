/*
 * Two states for a filterable item: required or excluded.
 */
namespace Eldelin.Client.Models
{
    public enum FilterableItemState
    {
        Required,
        Excluded
    }
}
