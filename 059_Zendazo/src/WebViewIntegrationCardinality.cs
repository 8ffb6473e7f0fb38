namespace Zendazo
{
	/// <summary>
	/// Whether one web view integration is shared or several may exist.
	/// </summary>
	public enum WebViewIntegrationCardinality
	{
		Multiple,
		Singleton
	}
}
