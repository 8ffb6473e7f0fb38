namespace QuameRio
{
	/// <summary>How the device is turned from its natural orientation; desktop windows are never turned.</summary>
	public enum DeviceOrientation
	{
		Rotate_0,
	}
}
