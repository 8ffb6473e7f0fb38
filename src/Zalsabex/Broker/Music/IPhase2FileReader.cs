namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Reads one local file for the phase 2 census.
	/// </summary>
	internal interface IPhase2FileReader
	{
		Phase2ExtractResult Read(string path, long fileBytes, string format, string trackdesc);
	}
}
