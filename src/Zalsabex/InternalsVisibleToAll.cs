namespace Zalsabex
{
	/// <summary>
	/// Names of the assemblies that AssemblyInfo.cs lets see this one's internals.
	/// </summary>
	public static class InternalsVisibleToAll
	{
		public const string Zalsabex_Broker_Storage = "Zalsabex.Broker.Storage";
		public const string Zalsabex_Broker_Music = "Zalsabex.Broker.Music";
	}
}
