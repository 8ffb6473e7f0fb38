namespace QuameRio
{
	/// <summary>Raised when a scrollable widget's visible or total item count changes.</summary>
	public delegate void ScrollableItemCountChangedHandler();
}
