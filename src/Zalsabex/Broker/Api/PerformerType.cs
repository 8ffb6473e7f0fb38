namespace Zalsabex.Broker.Api
{
	public enum PerformerType
	{
		/// <summary>
		/// First member, so a default PerformerType is Unknown.
		/// </summary>
		Unknown,
		Individual,	// A performer who is an individual, like Glenn Gould.
		Group,		// A performer who is a group or band, like The Boston Symphony Orchestra or Nirvana.
	}
}
