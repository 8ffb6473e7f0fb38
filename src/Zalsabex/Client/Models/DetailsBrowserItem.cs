/*
 * Wraps one broker browser item as a client model that tracks its owning browser, row index and
 * selection. It follows the broker item's Changed event and raises its own typed Changed event on
 * updates and selection changes. Reading a lazy value asks the browser to load the row while the
 * item is not loaded.
 */
using System;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models;

public abstract class DetailsBrowserItem<TSelf,
				       TBrokerItem
				      > : IDetailsBrowserItem
where TSelf : DetailsBrowserItem<TSelf, TBrokerItem>
where TBrokerItem : class, BrowserItem
{
	protected IDetailsBrowser			_browser;
	protected int					_index;
	protected TBrokerItem				_item;
	protected bool					_isselected = false;

	protected virtual void OnUpdated() {}
	
	internal void SetBrowser(IDetailsBrowser browser, int index)
	{
		_browser	= browser;
		_index		= index;
	}

	/// <summary>
	/// Moves the subscription only when a different instance arrives, so an item is never
	/// subscribed twice; notifications still fire for the same instance.
	/// </summary>
	internal void Update(TBrokerItem item)
	{
		if (_item != item)
		{
			if (_item != null)
				_item.Changed -= ev_changed;
			
			_item = item;
			
			if (_item != null)
				_item.Changed += ev_changed;
		}
		
		OnUpdated();
		OnChanged();
	}
	
	private void TryLoad()
	{
		if (_browser != null && !_item.IsLoaded)
			_browser.LazyLoad(_index);
	}
	
	/// <summary>
	/// Returns v unchanged after the load request, so a property can wrap its field read in one
	/// call.
	/// </summary>
	protected TValue LazyLoad<TValue>(TValue v)
	{
		TryLoad();
		return v;
	}
	

	public void SetSelected(bool isselected)
	{
		if (isselected == _isselected)
			return;
		
		_isselected = isselected;
		OnChanged();
	}
	
	public IDetailsBrowser		Browser => _browser;
	
	public int			Index => _index;	
	public BrowserItemLoadState	LoadState => _item.LoadState;	
	public bool			IsSelected => _isselected;	
	
	public bool IsUnloaded	=> LoadState == BrowserItemLoadState.Unloaded;
	public bool IsLoading	=> LoadState == BrowserItemLoadState.Loading;
	public bool IsLoaded	=> LoadState == BrowserItemLoadState.Loaded;
	public bool IsFailed	=> LoadState == BrowserItemLoadState.Failed;

	private void ev_changed(BrowserItem item)
	{
		Update((TBrokerItem)item);
	}
	
	public void Discard()
	{
		if (_item != null)
			_item.Changed -= ev_changed;
	}
	
	internal TBrokerItem BrokerItem => _item;	
	
	public event Action<TSelf>		Changed;
	
	private void OnChanged()
	{
		Changed?.Invoke((TSelf)this);
	}
}
