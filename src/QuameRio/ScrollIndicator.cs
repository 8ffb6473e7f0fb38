namespace QuameRio
{
	/// <summary>When a scroll panel shows its scrollbar handle: never, always, or on hover (and while scrolling on touch devices).</summary>
	public enum ScrollIndicator
	{
		Never,
		Always,
		Hover,
	}
}
