using QuameRio;

namespace Zendazo
{
	/// <summary>
	/// The script global "droo": makes the drawing surfaces and gradients scripts draw with, in
	/// the load context the loader gives it.
	/// </summary>
	public class Droo : ScriptObject
	{
		readonly LoadContext _loadcontext;

		public Droo(LoadContext loadcontext)
		{
			_loadcontext = loadcontext;
		}

		public DrooSurface method_surface(double w, double h) => new DrooSurface(_loadcontext, (float)w, (float)h);

		public DrooGradient method_linear_gradient(double x1, double y1, double x2, double y2)
			=> new DrooGradient(_loadcontext, x1, y1, x2, y2);

		public DrooGradient method_radial_gradient(double x1, double y1, double r1, double x2, double y2, double r2)
			=> new DrooGradient(_loadcontext, x1, y1, r1, x2, y2, r2);
	}
}
