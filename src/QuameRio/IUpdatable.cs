namespace QuameRio
{
	/// <summary>An object whose bound properties are brought up to date once per engine pass; true when something changed.</summary>
	public interface IUpdatable
	{
		bool Update();
	}
}
