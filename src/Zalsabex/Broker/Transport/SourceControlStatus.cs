/*
 * Selection states of a controlled source; Selected is 0, the default value.
 */
namespace Zalsabex.Broker.Transport
{
    public enum SourceControlStatus
    {
        Selected,
        Deselected,
        Standby,
        Indeterminate
    }
}
