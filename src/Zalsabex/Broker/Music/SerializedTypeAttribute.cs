using System;

namespace Zalsabex.Broker.Music {
	/// <summary>
	/// Names the class a stored id type is written under and the API namespace it belongs to
	/// (Id.cs marks the Tiny*Id classes with it). No file of the first commit reads it back.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public sealed class SerializedTypeAttribute : Attribute {
		public string ClassType { get; set; }
		public int NamespaceID { get; set; }
	}

	/// <summary>
	/// Namespace ids for SerializedType. The value is this rebuild's choice: no file names it.
	/// </summary>
	public static class ApiContext {
		public const int CoreNamespaceId = 1;
	}
}
