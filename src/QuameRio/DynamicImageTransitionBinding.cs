namespace QuameRio
{
	/// <summary>
	/// Hands a widget's bound "opacity" on to its drawing: through its transition when it has one
	/// (which combines it with the pose opacity), else straight onto its nodes.
	/// </summary>
	internal static class DynamicImageTransitionBinding
	{
		internal static void ForwardOpacity(Widget w, double opacity)
		{
			w.SetBoundOpacity(opacity);
		}
	}
}
