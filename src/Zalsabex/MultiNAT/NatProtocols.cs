namespace Zalsabex.MultiNAT
{
	/// <summary>
	/// Enum representing supported NAT protocols
	/// </summary>
	[System.Flags]
	public enum NatProtocols
	{
		/// <summary>
		/// No protocols
		/// </summary>
		None    = 0,
		/// <summary>
		/// NAT-PMP
		/// </summary>
		NatPmp  = 1,
		/// <summary>
		/// PCP
		/// </summary>
		Pcp     = 2,
	}
}
