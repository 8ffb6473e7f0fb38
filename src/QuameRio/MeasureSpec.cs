namespace QuameRio
{
	/// <summary>
	/// How a parent constrains a child on one axis while measuring (see Mezz): no limit, at most
	/// the span, or exactly the span.
	/// </summary>
	public enum MeasureSpec
	{
		Unspecified,
		AtMost,
		Exactly
	}
}
