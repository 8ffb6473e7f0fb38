using System;

namespace QuameRio
{
	/// <summary>
	/// The properties a panel hangs on a child (Widget.ChildProperties). They hold equations, so
	/// they are disposed when replaced and when the child is disposed.
	/// </summary>
	public interface IWidgetChildPropertiesLifetime : IDisposable
	{
	}
}
