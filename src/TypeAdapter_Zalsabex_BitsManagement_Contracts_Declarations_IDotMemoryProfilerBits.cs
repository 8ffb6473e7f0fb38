/*
 * Exposes Interval and InitialSnapshotSeconds of an IDotMemoryProfilerBits receiver as Value
 * results. Each getter casts, reads and calls MakeDynamic independently, keeping no state.
 */
using Zendazo.Runtime;
using Zalsabex.BitsManagement.Contracts.Declarations;

public static class TypeAdapter_Zalsabex_BitsManagement_Contracts_Declarations_IDotMemoryProfilerBits
{
    public static Value property_get_Interval(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDotMemoryProfilerBits)@this).Interval);
    public static Value property_get_InitialSnapshotSeconds(Binding lbinding, object @this) => lbinding.MakeDynamic(((IDotMemoryProfilerBits)@this).InitialSnapshotSeconds);
}
