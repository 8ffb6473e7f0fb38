using QuameRio;

namespace Zendazo
{
	/// <summary>
	/// The script global "droo", holding the load context the loader gives it.
	/// </summary>
	public class Droo : ScriptObject
	{
		readonly LoadContext _loadcontext;

		public Droo(LoadContext loadcontext)
		{
			_loadcontext = loadcontext;
		}
	}
}
