namespace Base
{
	/// <summary>The kind of device the UI runs on, which picks its layouts and touch behaviour.</summary>
	public enum DeviceClass
	{
		Desktop,
		Phone,
		MobilePhone,
		TabletLike,
	}
}
