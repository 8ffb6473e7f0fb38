namespace QuameRio.WebView.Samples;

/// <summary>
/// The cart's pure rules: catalog prices and adding an item to a cart state.
/// </summary>
public static class CartDemo
{
	/// <summary>Toy catalog prices — an unknown SKU falls back to a default price.</summary>
	public static double Price(string sku) => sku switch
	{
		"vinyl" => 29.99,
		"cd" => 12.99,
		"hi-res" => 17.50,
		_ => 9.99,
	};

	/// <summary>
	/// The cart rule: adding an item already in the cart accumulates its quantity; otherwise the
	/// new line is appended.
	/// </summary>
	public static CartState AddItem(CartState s, string sku, int qty)
	{
		// The first line with a matching SKU wins; a SKU absent from the cart gives -1 and a new
		// line is appended, so an unknown SKU still gets a line priced at the default.
		var i = s.Lines.FindIndex(l => l.sku == sku);
		return i < 0
			? s with { Lines = s.Lines.Add(new(sku, qty)) }
			: s with { Lines = s.Lines.SetItem(i, s.Lines[i] with { qty = s.Lines[i].qty + qty }) };
	}
}
