namespace QuameRio.WebView.Samples;

using System.Linq;
using Zendazo;
using QuameRio.WebView;

/// <summary>
/// One cart line: a SKU and its quantity. The SKU is the line's key within the cart.
/// </summary>
public sealed record CartLine(
	[property: Key] string sku,
	int qty);

/// <summary>
/// The cart's state: its lines and their derived total.
/// </summary>
public sealed record CartState
{
	/// <summary>
	/// Defaults to empty rather than null, so Total and the cursors can always read Lines.
	/// </summary>
	public EquatableArray<CartLine> Lines { get; init; } = EquatableArray<CartLine>.Empty;

	/// <summary>
	/// Recomputed from Lines on every read and never stored; for example 2 vinyl and 1 cd give 2 ×
	/// 29.99 + 12.99 = 72.97.
	/// </summary>
	[Derived]
	public double Total => Lines.Sum(l => l.qty * CartDemo.Price(l.sku));
}
