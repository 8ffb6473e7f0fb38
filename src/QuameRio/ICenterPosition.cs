namespace QuameRio
{
	/// <summary>
	/// A data source that wants to know which item is in the middle of a grid's view; the grid
	/// sets the index whenever it changes.
	/// </summary>
	public interface ICenterPosition
	{
		int CenterPosition { set; }
	}
}
