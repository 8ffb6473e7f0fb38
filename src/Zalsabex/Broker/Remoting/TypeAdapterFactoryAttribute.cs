using System;

namespace Zalsabex.Broker.Remoting
{
	/// <summary>
	/// Names the wire type a generated adapter serves, and for a generic one the hash of its type
	/// arguments (the Edit* adapters in src/EldelinApiRemoting carry it).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class TypeAdapterFactoryAttribute : Attribute
	{
		public TypeAdapterFactoryAttribute(string typeName) : this(typeName, null) { }

		public TypeAdapterFactoryAttribute(string typeName, string hash)
		{
			TypeName = typeName;
			Hash     = hash;
		}

		public string TypeName { get; private set; }
		public string Hash     { get; private set; }
	}
}
