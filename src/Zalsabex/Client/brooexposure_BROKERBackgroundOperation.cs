/*
 * Maps background operation progress fields to exposed names, and adds flags that tell whether
 * each item count holds a value.
 */
using System.Diagnostics.CodeAnalysis;
using Base;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client {
[ExposeProperty("key_name", "KeyName")]
[ExposeProperty("completed_items", "CompletedItems")]
[ExposeProperty("total_items", "TotalItems")]
[ExposeProperty("can_display_item_counts", "CanDisplayItemCounts")]
[Extension(typeof(Zalsabex.Broker.Api.BackgroundOperation))]
public static class brooexposure_BROKERBackgroundOperation {
	/// <summary>
	/// False when CompletedItems is null, which lets a binding tell a missing count from zero.
	/// </summary>
	public static bool property_get_has_completed_items(Zalsabex.Broker.Api.BackgroundOperation bo) { return bo.CompletedItems != null; }
	public static bool property_get_has_total_items(Zalsabex.Broker.Api.BackgroundOperation bo) { return bo.TotalItems != null; }
} // static class

} // namespace
