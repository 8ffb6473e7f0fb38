namespace Zendazo
{
	/// <summary>
	/// Whether one web view integration is shared or several may exist.
	/// </summary>
	public enum WebViewIntegrationCardinality
	{
		Multiple,
		Singleton,
		// The names the integrations and the registry use for the same two choices.
		OneOrMore = Multiple,
		SharedConnection = Multiple,
		Single = Singleton,
		One = Singleton
	}
}
