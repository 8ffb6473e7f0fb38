/*
 * Edits a cart state inside a StateTxn through ref-struct cursors that reach the root, its lines,
 * and a single line by SKU. Every cursor holds the same transaction and replaces its Root with a
 * new record built by `with`. As a result, edits made in order within one Mutate each see the root
 * left by the edit before them.
 */
using System;
using Zendazo;

namespace QuameRio.WebView.Samples;

/// <summary>Edit cursor over the cart's root, used inside <c>CartConnection.Mutate</c>.</summary>
public readonly ref struct CartStateCursor
{
	private readonly StateTxn<CartState> __t;
	internal CartStateCursor(StateTxn<CartState> t) => __t = t;
	public CartState_LinesCursor Lines => new CartState_LinesCursor(__t);
}

/// <summary>Edit cursor over the cart's lines; lines are keyed by their SKU.</summary>
public readonly ref struct CartState_LinesCursor
{
	private readonly StateTxn<CartState> __t;
	internal CartState_LinesCursor(StateTxn<CartState> t) => __t = t;

	public void Update(Func<EquatableArray<CartLine>, EquatableArray<CartLine>> op) => __t.Root = __t.Root with { Lines = op(__t.Root.Lines) };

	public void Clear() => __t.Root = __t.Root with { Lines = EquatableArray<CartLine>.Empty };

	public void Add(CartLine item) => __t.Root = __t.Root with { Lines = __t.Root.Lines.Add(item) };

	/// <summary>
	/// Only the first line whose sku equals key is touched. When none matches, ifNew is appended as
	/// given and update is not called, so ifNew's own sku is not checked against key.
	/// </summary>
	public void Upsert(string key, Func<CartLine, CartLine> update, CartLine ifNew)
	{
		var lines = __t.Root.Lines;
		var i = lines.FindIndex(e => e.sku.Equals(key));
		__t.Root = __t.Root with { Lines = i >= 0 ? lines.SetItem(i, update(lines[i])) : lines.Add(ifNew) };
	}

	public CartState_Lines_ItemCursor this[string key] => new CartState_Lines_ItemCursor(__t, key);
}

/// <summary>Edit cursor over the one cart line with a given SKU.</summary>
public readonly ref struct CartState_Lines_ItemCursor
{
	private readonly StateTxn<CartState> __t;
	private readonly string __key;

	internal CartState_Lines_ItemCursor(StateTxn<CartState> t, string key)
	{
		__t = t;
		__key = key;
	}

	public void Update(Func<CartLine, CartLine> op)
	{
		var key = __key;
		var lines = __t.Root.Lines;
		var i = lines.FindIndex(e => e.sku.Equals(key));
		// When no line has this SKU the edit does nothing, unlike Set, which appends the value
		// instead.
		if (i >= 0)
			__t.Root = __t.Root with { Lines = lines.SetItem(i, op(lines[i])) };
	}

	public void Set(CartLine value)
	{
		var key = __key;
		var lines = __t.Root.Lines;
		var i = lines.FindIndex(e => e.sku.Equals(key));
		__t.Root = __t.Root with { Lines = i >= 0 ? lines.SetItem(i, value) : lines.Add(value) };
	}

	public void Remove()
	{
		var key = __key;
		var lines = __t.Root.Lines;
		var i = lines.FindIndex(e => e.sku.Equals(key));
		// Removing a SKU that is not in the cart leaves the root unchanged.
		if (i >= 0)
			__t.Root = __t.Root with { Lines = lines.RemoveAt(i) };
	}
}
