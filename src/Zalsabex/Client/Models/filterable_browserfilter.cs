/*
 * Keeps a list of chosen filter values, each marked Required or Excluded, and raises Changed after
 * each mutating call. Select adds a value as Required once, Invert flips the state of a value, and
 * the require and exclude lists split the entries by state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zendazo.Runtime;

using QuameRio;

namespace Zalsabex.Client.Models;

public class FilterableItem<TItem>
{
	public FilterableItem(TItem item, FilterableItemState state)
	{
		Item	= item;
		State	= state;
	}
	
	public TItem			Item { get; }
	public FilterableItemState	State { get; }
	
	public object			property_item => Item;

	public FilterableItemState			property_state => State;
}

public class Filterable<TItem>
{
	private bool		_caninvert;
	private List<FilterableItem<TItem>>		_items = new();
	
	public Filterable(bool caninvert = false)
	{
		_caninvert = caninvert;
	}

	public bool CanInvert => _caninvert;

	/// <summary>
	/// Duplicates are ignored without raising Changed; matching uses Equals, so two instances that
	/// compare equal count as the same value.
	/// </summary>
	public void Select(TItem item)
	{
		if (_items.Any(x => x.Item.Equals(item)))
			return;
		
		_items.Add(new FilterableItem<TItem>(item,FilterableItemState.Required));
		OnChanged();
	}
	
	/// <summary>
	/// Raises Changed even when nothing matched and the list is left unchanged.
	/// </summary>
	public void Deselect(TItem item)
	{
		_items.RemoveAll(x => x.Item.Equals(item));
		
		OnChanged();
	}
	
	/// <summary>
	/// Rebuilds the list, replacing a matching entry with a new one in the opposite state; a value
	/// that is not selected stays unselected. FilterableItem has no setters, so the entry is
	/// replaced instead of edited.
	/// </summary>
	public void Invert(TItem item)
	{
		_items
			= _items
				.Select(x => x.Item.Equals(item) ? new FilterableItem<TItem>(item, x.State == FilterableItemState.Required ? FilterableItemState.Excluded : FilterableItemState.Required) : x)
				.ToList();
		
		OnChanged();
	}
	
	public bool IsSelected(TItem item) => _items.Any(x => x.Item.Equals(item));
	public bool IsRequired(TItem item) => _items.Any(x => x.Item.Equals(item) && x.State == FilterableItemState.Required);
	public bool IsExcluded(TItem item) => _items.Any(x => x.Item.Equals(item) && x.State == FilterableItemState.Excluded);
	
	public List<TItem>	ToRequireList() => _items.Where(x => x.State == FilterableItemState.Required).Select(x => x.Item).ToList();
	public List<TItem>	ToExcludeList() => _items.Where(x => x.State == FilterableItemState.Excluded).Select(x => x.Item).ToList();
	
	public ListDataSource<FilterableItem<TItem>>	Items => _items.ToListDataSource();
	
	public void Clear()
	{
		_items.Clear();
		OnChanged();
	}
	
	public event Action<Filterable<TItem>>		Changed;
	private void OnChanged()
	{
		Changed?.Invoke(this);
	}
}
