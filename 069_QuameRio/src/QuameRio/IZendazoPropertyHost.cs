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
