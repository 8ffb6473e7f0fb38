namespace QuameRio
{
	/// <summary>
	/// How a dynamic image fills its box (the widget's integer "scalemode"). Crop is a flag added
	/// to a base mode: it trims 1.5% off every edge first. The numbers are this rebuild's choice;
	/// no file of the first commit gives them.
	/// </summary>
	public enum ImageScaleMode : uint
	{
		Stretch = 0,
		MaintainAspectRatio = 1,
		MaintainAspectRatioFill = 2,
		Auto = 3,
		PerformerImage = 4,
		PerformerImageSmart = 5,
		CustomCrop = 6,
		Crop = 0x100,
	}
}
