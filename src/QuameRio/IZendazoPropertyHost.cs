namespace QuameRio
{
	/// <summary>
	/// Owner of Zendazo properties: a property calls Dirty when its value is set or its equation
	/// changes, and the host then cleans its properties on its next update.
	/// </summary>
	public interface IZendazoPropertyHost
	{
		void Dirty();
	}
}

namespace QuameRio
{
	/// <summary>
	/// A host that ignores Dirty: a property set against it changes without dirtying its widget.
	/// </summary>
	public sealed class NullZendazoPropertyHost : IZendazoPropertyHost
	{
		public static readonly NullZendazoPropertyHost Instance = new NullZendazoPropertyHost();

		public void Dirty()
		{
		}
	}
}
