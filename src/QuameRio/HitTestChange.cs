namespace QuameRio
{
	/// <summary>
	/// What <c>HitTestParticipation.Reconcile</c> did to a widget's hit-test claim: nothing, took it,
	/// or gave it up.
	/// </summary>
	internal enum HitTestChange
	{
		None,
		Acquired,
		Released
	}
}
