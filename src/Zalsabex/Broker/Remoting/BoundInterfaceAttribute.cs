using System;

namespace Zalsabex.Broker.Remoting
{
	/// <summary>
	/// Names, at assembly level, the remoting adapter generated for an API interface.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class BoundInterfaceAttribute : Attribute
	{
		public BoundInterfaceAttribute(Type adapterType, Type interfaceType)
		{
			AdapterType   = adapterType;
			InterfaceType = interfaceType;
		}

		public Type AdapterType   { get; private set; }
		public Type InterfaceType { get; private set; }
	}
}
